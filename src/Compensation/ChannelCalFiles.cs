namespace Keysight.InstrumentServices.CiuDriverWrapper.E7770Compensation
{
    using E7770CalFileLibrary;
    using Keysight.UXM.Platform.CIU;

    /// <summary>
    /// Builds the calibration library a compensator works on.
    /// </summary>
    internal static class ChannelCalFiles
    {
        /// <summary>
        /// Creates a calibration library initialized on the calibration data of a channel.
        /// </summary>
        /// <param name="channel">The DUT IF channel.</param>
        /// <param name="mode">The calibration library mode.</param>
        /// <returns>The initialized library.</returns>
        public static CalFileLibrary Create(ICIUDUTIFChannel channel, LibraryType mode)
        {
            channel.GetCalibrationData(out ICIUChannelCalibration calibration);
            var calFiles = new CalFileLibrary();
            calFiles.Initialize(mode, calibration, false);
            return calFiles;
        }
    }
}
