namespace Keysight.InstrumentServices.CiuDriverWrapper.E7770Compensation
{
    using E7770CalFileLibrary;
    using E7770CalFileLibrary.Compensation;
    using Keysight.UXM.Platform.CIU;

    /// <summary>
    /// Down-converter compensation request of one channel: the input power expected at a port and frequency.
    /// </summary>
    public class E7770DCCompensatorConfig : E7770CompensatorConfig
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="E7770DCCompensatorConfig"/> class.
        /// </summary>
        /// <param name="channel">The DUT IF channel whose calibration data is used.</param>
        /// <param name="mode">The calibration library mode.</param>
        /// <param name="frequencyMHz">The RF frequency in MHz.</param>
        /// <param name="port">The input port.</param>
        /// <param name="power">The input power expected in dBm.</param>
        /// <param name="ifLevel">The IF output level in dBm the settings aim at.</param>
        public E7770DCCompensatorConfig(ICIUDUTIFChannel channel, LibraryType mode, uint frequencyMHz, Connector port, double power, double ifLevel)
            : base(ChannelCalFiles.Create(channel, mode), frequencyMHz, port, power, ifLevel)
        {
        }

        /// <inheritdoc/>
        public override bool UpConversion => false;
    }
}
