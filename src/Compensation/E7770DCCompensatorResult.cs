namespace Keysight.InstrumentServices.CiuDriverWrapper.E7770Compensation
{
    using E7770CalFileLibrary.Compensation;
    using Keysight.UXM.Platform.CIU;

    /// <summary>
    /// Down-converter settings for a compensation request, with the RF level they expect.
    /// </summary>
    public class E7770DCCompensatorResult : E7770CompensatorResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="E7770DCCompensatorResult"/> class.
        /// </summary>
        /// <param name="config">The compensation request.</param>
        public E7770DCCompensatorResult(E7770DCCompensatorConfig config)
            : base(config)
        {
            var settings = this.hwSettings.DcHwSettings;
            var response = config.Port == Connector.DUTIF_1 ? settings.DCAttenPathResponse_FrontPanel : settings.DCAttenPathResponse;

            // The settings give response.val at the expected input; the RF level that gives the
            // aimed IF level differs from it by what the IF level differs from that output.
            this.RfPower = config.Power + config.IfLevel - response.val;
        }

        /// <summary>
        /// Gets the RF input level in dBm the settings expect.
        /// </summary>
        public double RfPower { get; }
    }
}
