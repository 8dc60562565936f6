// Stand-in for the vendor CIU driver library: its exceptions and event arguments.
namespace Keysight.UXM.Platform.CIU
{
    using System;

    public class CIUException : Exception
    {
        public CIUException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A supply voltage measured below what the unit expects.
    /// </summary>
    public class CIUVoltageException : CIUException
    {
        public CIUVoltageException(string measurement, double detectedVoltage, double expectedVoltage)
            : base($"{measurement}: detected {detectedVoltage} V, expected {expectedVoltage} V.")
        {
            this.Measurement = measurement;
            this.DetectedVoltage = detectedVoltage;
            this.ExpectedVoltage = expectedVoltage;
        }

        public string Measurement { get; }

        public double DetectedVoltage { get; }

        public double ExpectedVoltage { get; }
    }

    public class CIUFWMismatchException : CIUException
    {
        public CIUFWMismatchException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A failure of the instrument connection.
    /// </summary>
    public class VisaException : Exception
    {
        public VisaException(string message)
            : base(message)
        {
        }
    }

    public class CIUHotSwapEventArgs : EventArgs
    {
        public CIUHotSwapEventArgs(bool swapped)
        {
            this.Swapped = swapped;
        }

        public bool Swapped { get; }
    }

    public class LOClockStatusArgs : EventArgs
    {
        public LOClockStatusArgs(bool locked)
        {
            this.Locked = locked;
        }

        public bool Locked { get; }
    }
}
