// Stand-in for the calibration-file library: reads the factory calibration table a channel's
// calibration memory holds, records which set is loaded from flash and queues its messages.
namespace E7770CalFileLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Keysight.InstrumentServices.Common.Domain;
    using Keysight.UXM.Platform.CIU;

    public class CalFileLibrary
    {
        public static string LibraryVersion => "1.0 (stand-in)";

        public CalFileFormatVersion FormatVersion { get; private set; }

        public MessageLog InternalMessageLog { get; } = new MessageLog();

        internal CIUChannelCalibration Calibration { get; private set; }

        public void Initialize(LibraryType type, ICIUChannelCalibration calibration, bool verbose)
        {
            this.Calibration = (CIUChannelCalibration)calibration;
            this.InternalMessageLog.Add($"Initialized for {type} data");
        }

        public void DetectAndApplyCalFileFormat(LibraryType type, ICIUChannelCalibration calibration, bool verbose)
        {
            var data = (CIUChannelCalibration)calibration;
            this.FormatVersion = data.Location == FileSystemLocation.Flash ? data.Format : CalFileFormatVersion.Unknown;
        }

        public bool IsCalibrationValid(double version, out string message)
        {
            int points = this.Calibration.Table.Count;
            message = points > 0 ? $"{points} calibration points on flash" : "no calibration data on flash";
            return points > 0;
        }

        public void LoadCalibrationFromFlash(Channel channel, string serial)
        {
            this.Calibration.LoadedSet = serial;
            this.InternalMessageLog.Add($"Loaded calibration set {serial} for channel {channel}");
        }

        /// <summary>
        /// Interpolates the calibration table at a frequency; the columns after the frequency come back.
        /// </summary>
        internal double[] Interpolate(uint frequencyMHz)
        {
            var table = this.Calibration.Table;
            int upper = table.ToList().FindIndex(r => r[0] >= frequencyMHz);
            if (upper < 0 || (upper == 0 && table[0][0] > frequencyMHz))
            {
                throw new ArgumentOutOfRangeException(nameof(frequencyMHz), $"The channel calibration holds no data at {frequencyMHz} MHz.");
            }

            double[] high = table[upper];
            double[] low = upper == 0 ? high : table[upper - 1];
            double share = high[0] == low[0] ? 0 : (frequencyMHz - low[0]) / (high[0] - low[0]);
            this.InternalMessageLog.Add($"Compensating at {frequencyMHz} MHz between {low[0]} and {high[0]} MHz");
            return low.Zip(high, (l, h) => l + share * (h - l)).Skip(1).ToArray();
        }
    }

    public class MessageLog
    {
        private readonly Queue<string> messages = new Queue<string>();

        public IEnumerable<string> ClearQueue()
        {
            var drained = this.messages.ToArray();
            this.messages.Clear();
            return drained;
        }

        internal void Add(string message) => this.messages.Enqueue(message);
    }

    public enum LibraryType
    {
        Measurement,
        ChannelCard
    }

    public enum CalFileFormatVersion
    {
        Unknown,
        V2,
        V3
    }

    public enum FileSystemLocation
    {
        Flash
    }
}
