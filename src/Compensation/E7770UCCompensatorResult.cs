namespace Keysight.InstrumentServices.CiuDriverWrapper.E7770Compensation
{
    using E7770CalFileLibrary.Compensation;
    using Keysight.UXM.Platform.CIU;

    /// <summary>
    /// Up-converter settings for a compensation request, with the IF drive they need.
    /// </summary>
    public class E7770UCCompensatorResult : E7770CompensatorResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="E7770UCCompensatorResult"/> class.
        /// </summary>
        /// <param name="config">The compensation request.</param>
        public E7770UCCompensatorResult(E7770UCCompensatorConfig config)
            : base(config)
        {
            var settings = this.hwSettings.UcHwSettings;
            bool front = config.Port == Connector.DUTIF_1;
            var response = settings.UCPath.val == ConnectionOption.DUTIFRearAmpPath
                ? (front ? settings.UCAmpPathResponse_FrontPanel : settings.UCAmpPathResponse)
                : (front ? settings.UCAttenPathResponse_FrontPanel : settings.UCAttenPathResponse);

            // The settings give response.val at the reference IF drive; the drive differs from it by
            // what the asked power differs from that output.
            this.IfPower = config.IfLevel + config.Power - response.val;
        }

        /// <summary>
        /// Gets the IF drive in dBm the settings need for the asked output power.
        /// </summary>
        public double IfPower { get; }
    }
}
