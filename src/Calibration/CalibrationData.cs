/*
 * Holds one power value and four attenuator values, fixed by the constructor behind get-only
 * properties; DdsCalibration.GetConfiguration fills them in file column order, interpolated and
 * rounded when the frequency is not listed.
 */
namespace Keysight.InstrumentServices.CiuDriverWrapper.Calibration
{
    public class CalibrationData
    {
        public CalibrationData(double power, double attenuator1, double attenuator2, double attenuator3, double attenuator4)
        {
            this.Power = power;
            this.Attenuator1 = attenuator1;
            this.Attenuator2 = attenuator2;
            this.Attenuator3 = attenuator3;
            this.Attenuator4 = attenuator4;
        }

        public double Power { get; }

        public double Attenuator1 { get; }

        public double Attenuator2 { get; }

        public double Attenuator3 { get; }

        public double Attenuator4 { get; }
    }
}
