namespace Keysight.InstrumentServices.CiuDriverWrapper.Utility
{
    /// <summary>
    /// Default gain tables, used where no calibration data of the unit applies. Frequencies in Hz, gains in dB.
    /// </summary>
    public static class DefaultCalData
    {
        /// <summary>
        /// Frequencies of the bypass tables.
        /// </summary>
        public static readonly double[] GeneratorFrequencies = { 0.5e9, 1e9, 2e9, 3e9, 4e9, 6e9, 8e9, 10e9, 12.8e9 };

        /// <summary>
        /// Gain of the bypass path from the generator input.
        /// </summary>
        public static readonly double[] GainDownlinkBypass = { -3.1, -3.4, -3.9, -4.3, -4.8, -5.6, -6.5, -7.3, -8.4 };

        /// <summary>
        /// Gain of the bypass path towards the analyzer.
        /// </summary>
        public static readonly double[] GainUplinkBypass = { -2.8, -3.0, -3.5, -3.9, -4.4, -5.1, -5.9, -6.8, -7.9 };

        /// <summary>
        /// Frequencies of the DUT IF tables, covering the CIU connectors' 5.6 to 12.8 GHz.
        /// </summary>
        public static readonly double[] DutIFFrequencies = { 5.6e9, 6.4e9, 7.2e9, 8.0e9, 8.8e9, 9.6e9, 10.4e9, 11.2e9, 12.0e9, 12.8e9 };

        /// <summary>
        /// Up-conversion gain of the rear attenuator path.
        /// </summary>
        public static readonly double[] GainUpConvertDutRearAtt = { 4.2, 3.9, 3.5, 3.0, 2.6, 2.1, 1.5, 0.9, 0.2, -0.6 };

        /// <summary>
        /// Up-conversion gain of the rear amplifier path.
        /// </summary>
        public static readonly double[] GainUpConvertDutRearAmp = { 19.5, 19.1, 18.6, 18.0, 17.5, 16.9, 16.2, 15.4, 14.6, 13.7 };

        /// <summary>
        /// Down-conversion gain of the rear path, from 12.8 GHz down to 5.6 GHz.
        /// </summary>
        public static readonly double[] GainDownConvertDutRear = { 6.1, 6.9, 7.6, 8.4, 9.0, 9.7, 10.3, 10.8, 11.4, 11.9 };

        /// <summary>
        /// Down-conversion gain of the front path, from 12.8 GHz down to 5.6 GHz.
        /// </summary>
        public static readonly double[] GainDownConvertDutFront = { 5.3, 6.0, 6.8, 7.5, 8.2, 8.8, 9.4, 10.0, 10.5, 11.1 };
    }
}
