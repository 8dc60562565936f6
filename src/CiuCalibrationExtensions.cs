namespace Keysight.InstrumentServices.CiuDriverWrapper
{
	using System.Diagnostics;
    using System.Linq;
    using E7770CalFileLibrary;
    using Keysight.InstrumentServices.Common.Domain;
    using Keysight.UXM.Platform.CIU;
    using Keysight.Uxm.Platform.Logging;

	internal static class CiuCalibrationExtensions
	{
		private static TraceSource Logger = TraceManager.Create("CalibrationManager");

		public static ICIUChannelCalibration GetCalibrationData(this ICIUChannelCard channelCard, Channel channel)
		{
			// First throws InvalidOperationException when the card has no DUT IF channel with this
			// id.
			channelCard.Channels.OfType<ICIUDUTIFChannel>().First(c => c.Id == channel).GetCalibrationData(out ICIUChannelCalibration channelCalData);
			return channelCalData;
		}

		public static CalFileLibrary GetCalibrationRepository(this ICIUChannelCard channelCard, Channel channel)
		{
			return GetCalibrationRepository(GetCalibrationData(channelCard, channel));
		}

		public static CalFileLibrary GetCalibrationRepository(this ICIUChannelCalibration channelCardCalibration)
		{
			CalFileLibrary calLib = new CalFileLibrary();
			calLib.Initialize(LibraryType.ChannelCard, channelCardCalibration, false);
			// Location is set to flash after initialization and before format detection, so
			// detection runs against flash.
			channelCardCalibration.SetLocation(FileSystemLocation.Flash);
			calLib.DetectAndApplyCalFileFormat(LibraryType.ChannelCard, channelCardCalibration, false);
			return calLib;
		}

		public static void LoadCalibration(this CalFileLibrary repository, ICIUChannelCard channelCard, Channel channel)
		{
			// Always load from Medusa flash for channel card specific data and uses the serial as parameter and not card ID.
			repository.LoadCalibrationFromFlash(channel, channelCard.GetSerial(repository));
		}

		private static string GetSerial(this ICIUChannelCard channelCard, CalFileLibrary calLib)
		{
			// Trimmed so that padded values still match the "0" and "1" cases.
			string serial = channelCard.Serial.Trim();
			switch (serial)
			{
				case "0":  // Filename uses V2, while RomSN returns 0 for all Type 2 cards
					serial = "V2";
					break;

				case "1":  // Filename uses V2.1, while RomSN returns 1 for all Type 2.1 cards
					serial = "V2.1";
					break;

				default:
					{
						// Check that the calibration data is available. If not, fall back to default files for the channel card
						bool cal_files_available = calLib.IsCalibrationValid(1.0, out string message);

						Logger.Debug("Checking calibration: " + message);
						if (!cal_files_available)
						{
							Logger.Debug("Calibration data is not valid. Using Default files for channel card V3 ...");
							serial = "V3";
						}
					}

					break;
			}

			return serial;
		}
	}
}
