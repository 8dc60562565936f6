namespace Keysight.InstrumentServices.CiuDriverWrapper.E7770Compensation
{
    using E7770CalFileLibrary;
    using E7770CalFileLibrary.Compensation;
    using Keysight.UXM.Platform.CIU;

    /// <summary>
    /// Up-converter compensation request of one channel: the output power asked at a port and frequency.
    /// </summary>
    public class E7770UCCompensatorConfig : E7770CompensatorConfig
    {
        /// <summary>
        /// The IF drive level in dBm the up-converter settings are computed for.
        /// </summary>
        private const double IfDriveLevel = -10;

        /// <summary>
        /// Initializes a new instance of the <see cref="E7770UCCompensatorConfig"/> class.
        /// </summary>
        /// <param name="channel">The DUT IF channel whose calibration data is used.</param>
        /// <param name="mode">The calibration library mode.</param>
        /// <param name="frequencyMHz">The RF frequency in MHz.</param>
        /// <param name="port">The output port.</param>
        /// <param name="power">The output power asked in dBm.</param>
        public E7770UCCompensatorConfig(ICIUDUTIFChannel channel, LibraryType mode, uint frequencyMHz, Connector port, double power)
            : base(ChannelCalFiles.Create(channel, mode), frequencyMHz, port, power, IfDriveLevel)
        {
        }

        /// <inheritdoc/>
        public override bool UpConversion => true;
    }
}
