namespace Keysight.InstrumentServices.CiuDriverWrapper.Calibration
{
    using Common.Domain;
    using CiuDriverWrapper.E7770Compensation;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Keysight.UXM.Platform.CIU;
    using Keysight.Uxm.Platform.Logging;
    using CiuDriverWrapper.Utility;
    using E7770CalFileLibrary.Compensation;
    using E7770CalFileLibrary;
    using E7770CalFileLibrary.Interface;
    using Channel = InstrumentServices.Common.Domain.Channel;
    using Direction = InstrumentServices.Common.Domain.Direction;
    using Connector = Keysight.UXM.Platform.CIU.Connector;

    public partial class CalibrationManager
    {
        #region members
        /// <summary>
        /// Trace source for calibration manager logging
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("CalibrationManager");

        /// <summary>
        /// Contains the calibration data for the down-link bypass path.
        /// </summary>
        private static SortedDictionary<double, double> _downlinkBypassCalData;

        /// <summary>
        /// Contains the calibration data for the up-link bypass path.
        /// </summary>
        private static SortedDictionary<double, double> _uplinkBypassCalData;

        /// <summary>
        /// Contains the calibration data for the DUT IF rear path with attenuator.
        /// </summary>
        private static SortedDictionary<double, double> _upDutIFRearAttCalData;

        /// <summary>
        /// Contains the calibration data for the DUT IF rear path with amplifier.
        /// </summary>
        private static SortedDictionary<double, double> _upDutIFRearAmpCalData;

        /// <summary>
        /// Contains the calibration data for the DUT IF rear path receive.
        /// </summary>
        private static SortedDictionary<double, double> _downDutIFRearCalData;

        /// <summary>
        /// Contains the calibration data for the DUT IF front path with attenuator.
        /// </summary>
        private static SortedDictionary<double, double> _upDutIFFrontAttCalData;

        /// <summary>
        /// Contains the calibration data for the DUT IF front path with amplifier.
        /// </summary>
        private static SortedDictionary<double, double> _upDutIFFrontAmpCalData;

        /// <summary>
        /// Contains the calibration data for the DUT IF front path receive.
        /// </summary>
        private static SortedDictionary<double, double> _downDutIFFrontCalData;

        /// <summary>
        /// Contains the calibration data for the loopback path.
        /// </summary>
        private static SortedDictionary<double, double> _loopbackCalData;

        /// <summary>
        /// Manual calibration usage per channel card.
        /// </summary>
        private Dictionary<uint, bool> _useManualCal;

        /// <summary>
        /// Calibration library mode.
        /// </summary>
        private LibraryType calLibMode;
        #endregion

        #region constructors
        public CalibrationManager() : this(LibraryType.Measurement) {}

        public CalibrationManager(LibraryType calLibMode)
        {
            this.calLibMode = calLibMode;
            _useManualCal = new Dictionary<uint, bool>();
        }

        /// <summary>
        /// Builds the built-in default gain tables once for all instances. The loopback table is
        /// left empty, so every loopback lookup throws as not calibrated.
        /// </summary>
        static CalibrationManager()
        {
            // create the default calibration table
            _downlinkBypassCalData = new SortedDictionary<double, double>();
            _uplinkBypassCalData = new SortedDictionary<double, double>();
            _upDutIFRearAttCalData = new SortedDictionary<double, double>();
            _upDutIFRearAmpCalData = new SortedDictionary<double, double>();
            _downDutIFRearCalData = new SortedDictionary<double, double>();
            _upDutIFFrontAttCalData = new SortedDictionary<double, double>();
            _upDutIFFrontAmpCalData = new SortedDictionary<double, double>();
            _downDutIFFrontCalData = new SortedDictionary<double, double>();
            _loopbackCalData = new SortedDictionary<double, double>();

            // Each default frequency array is indexed in step with its gain arrays, which must be
            // at least as long. Duplicate frequencies make Add throw, and that fails the type
            // initializer.
            for (int i = 0; i < DefaultCalData.GeneratorFrequencies.Count(); i++)
            {
                _downlinkBypassCalData.Add(DefaultCalData.GeneratorFrequencies[i], DefaultCalData.GainDownlinkBypass[i]);
                _uplinkBypassCalData.Add(DefaultCalData.GeneratorFrequencies[i], DefaultCalData.GainUplinkBypass[i]);
            }

            for (int i = 0; i < DefaultCalData.DutIFFrequencies.Count(); i++)
            {
                _upDutIFRearAttCalData.Add(DefaultCalData.DutIFFrequencies[i], DefaultCalData.GainUpConvertDutRearAtt[i]);
                _upDutIFRearAmpCalData.Add(DefaultCalData.DutIFFrequencies[i], DefaultCalData.GainUpConvertDutRearAmp[i]);
                // The down-convert default gains are stored in reverse frequency order. They are
                // read from the end so that each gain pairs with the ascending frequency key.
                _downDutIFRearCalData.Add(DefaultCalData.DutIFFrequencies[i], DefaultCalData.GainDownConvertDutRear[DefaultCalData.DutIFFrequencies.Length - 1 - i]);
                // The front-panel up-convert tables are filled from the rear-panel default arrays,
                // so front and rear give the same default gain.
                _upDutIFFrontAttCalData.Add(DefaultCalData.DutIFFrequencies[i], DefaultCalData.GainUpConvertDutRearAtt[i]);
                _upDutIFFrontAmpCalData.Add(DefaultCalData.DutIFFrequencies[i], DefaultCalData.GainUpConvertDutRearAmp[i]);
                _downDutIFFrontCalData.Add(DefaultCalData.DutIFFrequencies[i], DefaultCalData.GainDownConvertDutFront[DefaultCalData.DutIFFrequencies.Length - 1 - i]);
            }
        }
        #endregion

        #region Properties
        private double LOFreq { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the calibration gain using the provided path at the specified frequency.
        /// </summary>
        /// <param name="frequency">The frequency in Hz.</param>
        /// <param name="path">The path to use for retrieving the gain.</param>
        /// <returns>The gain in dB.</returns>
        public double GetCalibrationGain(double frequency, CiuPath path)
        {
            Logger.Debug($"Getting gain at {frequency} Hz for {path} ...");
            if (path.Has(ConnectionOption.CIUBypass))
            {
                // In bypass, only a generator input uses the downlink table. Every other input
                // uses the uplink table.
                return path.In != Connector.Generator ? GetGainFromCalData(_uplinkBypassCalData, frequency) : GetGainFromCalData(_downlinkBypassCalData, frequency);
            }

            if (path.Has(ConnectionOption.CIULoopback))
            {
                return GetGainFromCalData(_loopbackCalData, frequency);
            }

            // Front panel versus rear selects the table family. Within each family, a
            // non-generator input means down-conversion, and the amplifier option picks the amp
            // table over the attenuator table.
            return path.Has(ConnectionOption.FrontPanel)
                ? path.In != Connector.Generator
                    ? GetGainFromCalData(_downDutIFFrontCalData, frequency)
                    : path.Has(ConnectionOption.DUTIFRearAmpPath)
                        ? GetGainFromCalData(_upDutIFFrontAmpCalData, frequency)
                        : GetGainFromCalData(_upDutIFFrontAttCalData, frequency)
                : path.In != Connector.Generator ? GetGainFromCalData(_downDutIFRearCalData, frequency) : path.Has(ConnectionOption.DUTIFRearAmpPath) ? GetGainFromCalData(_upDutIFRearAmpCalData, frequency) : GetGainFromCalData(_upDutIFRearAttCalData, frequency);
        }

        /// <summary>
        /// Downloads channel specific calibration data to CIU channel card.
        /// </summary>
        /// <param name="channelCard">Target CIU channel card</param>
        public void UpdateCalibrationFiles(ICIUChannelCard channelCard)
        {
            if (channelCard == null)
            {
                throw new ArgumentNullException(nameof(channelCard));
            }
            Logger.Debug("Using CalFileLibrary version {0}", CalFileLibrary.LibraryVersion);

            //enumerate all available channels
            foreach (Channel channel in Enum.GetValues(typeof(Channel)))
            {
                var calRepository = channelCard.GetCalibrationRepository(channel);
                Logger.Debug($"Loading calibration files for channel card [{channelCard.BoardId}] (SN: {channelCard.Serial}) for the channel {channel} ...");
                //check user wants to load calibration data or use defaults
                if (!UseManualCalibrationData(channelCard.BoardId))
                    calRepository.LoadCalibration(channelCard, channel);
                CalFileFormatVersion format = calRepository.FormatVersion;
                Logger.Debug($"Channel card [{channelCard.BoardId}] has data in format [{format.ToString()}]");
            }
        }
        /// <summary>
        /// Retrieves a calibrated output power only ECI settings for the given target power
        /// </summary>
        /// <param name="frequency">Current test frequency</param>
        /// <param name="power">Current target power</param>
        /// <param name="channel">Current channel object</param>
        /// <param name="path">Current test path</param>
        /// <returns>Output power ECI</returns>
        public double AdjustUpConverterPath(double frequency, double power, ICIUDUTIFChannel channel, CiuPath path)
        {
            if (path.Has(ConnectionOption.CIUBypass)) { throw new InvalidOperationException("CIU is configured in bypass mode, hardware settings are not available."); }
            if (path.Has(ConnectionOption.CIULoopback)) { throw new InvalidOperationException("CIU is configured in loopback mode, hardware settings are not available."); }
            // The up-converter is driven only from the generator input. Bypass and loopback are
            // rejected first because they have no converter hardware settings.
            if (path.In != Connector.Generator) { throw new ArgumentOutOfRangeException(nameof(path), $"Invalid CIU input port: {path.In}."); }

            if (UseManualCalibrationData(channel.ParentChannelCard.BoardId))
            {
                ConfigureOscillatorPath(channel.ParentChannelCard, channel, null);
                ConfigureUpConverterPath(channel, frequency, power, path);
                // In manual mode the return value is the power needed before the path gain.
                // Example: a 0 dBm target with 10 dB gain returns -10.
                return power - GetCalibrationGain(frequency, path);
            }

            // If the result is not an up-converter result, the as-cast gives null and the next
            // line throws.
            var ucResult = GetPathResult(channel, path, frequency, power, Direction.Up) as E7770UCCompensatorResult;
            //ensure Up-Converter RF path is updated before configuring any settings
            if (!path.Has(ucResult.hwSettings.UcHwSettings.UCPath.val))
            {
                UpdatePathSettings(channel, path, ucResult.hwSettings.UcHwSettings.UCPath.val);
            }
            double actualOutPowerAtConnector = GetOutputPower(path, ucResult.hwSettings.UcHwSettings);

            //calculate IF offset
            double ifOffset = power - actualOutPowerAtConnector;

            Logger.Debug($"IF power: {ucResult.IfPower} dBm, Calibrated output power: {actualOutPowerAtConnector} dBm, IF offset: {ifOffset} dBm, UC path: {ucResult.hwSettings.UcHwSettings.UCPath.val}");

            //Oscillator path configuration
            ConfigureOscillatorPath(channel.ParentChannelCard, channel, ucResult);

            //Instrument configuration
            ConfigureUpConverterPath(channel, ucResult);

            //send power adjustment back to user
            return ucResult.IfPower + ifOffset;
        }

        /// <summary>
        /// Retrieves a calibrated detector power only ECI settings for the given target power
        /// </summary>
        /// <param name="frequency">Current test frequency</param>
        /// <param name="eip">Current target power</param>
        /// <param name="channel">Current channel object</param>
        /// <param name="path">Current test path</param>
        /// <returns>Detector power ECI</returns>
        public double AdjustDownConverterPath(double frequency, double eip, ICIUDUTIFChannel channel, CiuPath path)
        {
            //default bypass or loopback mode doesn't have hardware settings
            if (path.Has(ConnectionOption.CIUBypass)) { throw new InvalidOperationException("CIU is configured in bypass mode, hardware settings are not available."); }
            if (path.Has(ConnectionOption.CIULoopback)) { throw new InvalidOperationException("CIU is configured in loopback mode, hardware settings are not available."); }
            if (path.In != Connector.DUTIF_1 && path.In != Connector.DUTIF_2) { throw new ArgumentOutOfRangeException(nameof(path.In), $"Invalid CIU input port: {path.In}."); }

            double relativePathResponse;
            if (UseManualCalibrationData(channel.ParentChannelCard.BoardId))
            {
                ConfigureOscillatorPath(channel.ParentChannelCard, channel, null);
                ConfigureDownConverterPath(channel, frequency);
                relativePathResponse = GetCalibrationGain(frequency, path);
            }
            else
            {
                var dcResult = GetPathResult(channel, path, frequency, eip, Direction.Down) as E7770DCCompensatorResult;
                //retrieve configuration settings
                var pathResponse = path.In == Connector.DUTIF_1 ? dcResult.hwSettings.DcHwSettings.DCAttenPathResponse_FrontPanel.val : dcResult.hwSettings.DcHwSettings.DCAttenPathResponse.val;
                Logger.Debug($"RF power: {dcResult.RfPower} dBm, DC path response: {pathResponse}");

                //Oscillator path configuration
                ConfigureOscillatorPath(channel.ParentChannelCard, channel, dcResult);

                //Instrument configuration
                ConfigureDownConverterPath(channel, dcResult);
                // The return is the path response relative to the expected input power. Manual
                // mode instead returns the absolute table gain.
                relativePathResponse = pathResponse - eip;
            }

            return relativePathResponse;
        }
        public E7770CompensatorResult GetInternalCableAlignData(ICIUDUTIFChannel channel, CiuPath path, double frequency)
        {
            E7770CompensatorResult calDataESS;
            if (path.Has(ConnectionOption.CIULoopback))
            {
                // Loopback uses the down-converter compensator and every other path uses the
                // up-converter. The frequency is truncated to whole MHz, for example 3.5e9 Hz
                // becomes 3500.
                var config = new E7770DCCompensatorConfig(channel, calLibMode, (uint)(frequency / 1.0E06), path.In, -30, -20);

                calDataESS = new E7770DCCompensatorResult(config);
            }
            else
            {
                var config = new E7770UCCompensatorConfig(channel, calLibMode, (uint)(frequency / 1.0E06), path.In, -30);

                calDataESS = new E7770UCCompensatorResult(config);
            }
            return calDataESS;
        }
        /// <summary>
        /// Sets whether manual calibration data is used for the given channel card
        /// </summary>
        /// <param name="channelCard">Channel card id</param>
        /// <param name="useManualCal">True to use manual calibration data</param>
        public void UpdateManualCalibrationUsage(uint channelCard, bool useManualCal)
        {
            // The first call registers the card. Later calls overwrite it, so there are never
            // duplicate keys.
            if (!_useManualCal.ContainsKey(channelCard))
            {
                _useManualCal.Add(channelCard, useManualCal);
                return;
            }

            _useManualCal[channelCard] = useManualCal;
        }
        public bool UseManualCalibrationData(uint channelCard)
        {
            // A card must be registered before any calibration call uses it. No default is
            // assumed.
            if (!_useManualCal.ContainsKey(channelCard))
            {
                throw new KeyNotFoundException($"Channel card {channelCard} cannot be found.");
            }

            return _useManualCal[channelCard];
        }

        /// <summary>
        /// Updates CIU ComponentConnectionSettings for Output Power Control with ECI,
        /// if not already in up converter mode
        /// </summary>
        /// <param name="channel">Target channel</param>
        private static void UpdatePathSettings(ICIUDUTIFChannel channel, CiuPath path, ConnectionOption UCPath)
        {
            // This toggles between the rear amp and rear att options. It only adds UCPath when
            // neither is present. The path object is changed in place, so the caller's path
            // reflects the new option.
            if (path.Has(ConnectionOption.DUTIFRearAmpPath)) { path.Replace(ConnectionOption.DUTIFRearAmpPath, ConnectionOption.DUTIFRearAttPath); }
            else if (path.Has(ConnectionOption.DUTIFRearAttPath)) { path.Replace(ConnectionOption.DUTIFRearAttPath, ConnectionOption.DUTIFRearAmpPath); }
            else
            {
                path.Add(UCPath);
            }
            Logger.Debug($"Changing Up-Converter RF path to {UCPath} ...");
            channel.ChangeRFPathOptions(true, UCPath);
        }
        private static double GetOutputPower(CiuPath path, UCHwSettings hwSettings)
        {
            // The response is chosen by output connector and path option. Any other combination
            // falls through to the front-panel amp response.
            if (path.Out == Connector.DUTOUTRear && path.Has(ConnectionOption.DUTIFRearAttPath))
            {
                return hwSettings.UCAttenPathResponse.val;
            }

            if (path.Out == Connector.DUTIF_1 && path.Has(ConnectionOption.DUTIFRearAttPath))
            {
                return hwSettings.UCAttenPathResponse_FrontPanel.val;
            }

            return path.Out == Connector.DUTOUTRear && path.Has(ConnectionOption.DUTIFRearAmpPath) ? hwSettings.UCAmpPathResponse.val : hwSettings.UCAmpPathResponse_FrontPanel.val;
        }
        private E7770CompensatorResult GetPathResult(ICIUDUTIFChannel channel, CiuPath path, double frequency, double power, Direction direction)
        {
            E7770CompensatorConfig config;
            E7770CompensatorResult result;
            if (direction == Direction.Up)
            {
                //create config and result
                config = new E7770UCCompensatorConfig(channel, calLibMode, (uint)(frequency / 1.0E06), path.Out, power);

                result = new E7770UCCompensatorResult(config as E7770UCCompensatorConfig);
            }
            else
            {
                //create config and result
                config = new E7770DCCompensatorConfig(channel, calLibMode, (uint)(frequency / 1.0E06), path.In, power, -20);

                result = new E7770DCCompensatorResult(config as E7770DCCompensatorConfig);
            }

            // Draining the calibration library's message queue keeps its messages in this log and
            // stops them from carrying over to the next call.
            foreach (string message in config.CalFiles.InternalMessageLog.ClearQueue())
            {
                Logger.Debug(message);
            }
            return result;
        }
        #region GetCalibrationGain

        /// <summary>
        /// Gets the calibration gain from the referenced calibration data set using a linear interpolation algorithm.
        /// </summary>
        /// <param name="calDataDic">The calibration data set to be used.</param>
        /// <param name="frequency">The frequency in Hz.</param>
        /// <returns>The gain in dB.</returns>
        private static double GetGainFromCalData(IDictionary<double, double> calDataDic, double frequency)
        {
            // Picks the last key at or below the frequency. An exact match counts through the
            // epsilon test, so a point sitting on a calibration key never needs an upper
            // neighbour.
            var lowerCalData = calDataDic.LastOrDefault(d => d.Key < frequency || Math.Abs(d.Key - frequency) < double.Epsilon);
            // Picks the first key strictly above the frequency. Because the dictionary is sorted,
            // this is the neighbour right after lowerCalData.
            var upperCalData = calDataDic.FirstOrDefault(d => d.Key > frequency);

            Logger.Debug($"Lower calibration data: {lowerCalData.Key} MHz <> {lowerCalData.Value} dB");
            Logger.Debug($"Upper calibration data: {upperCalData.Key} MHz <> {upperCalData.Value} dB");

            // An empty table or a frequency below the lowest key leaves the default pair (0, 0),
            // which is treated as not calibrated. A real entry with key 0 and gain 0 would be
            // rejected the same way.
            if (lowerCalData.Equals(default(KeyValuePair<double, double>)))
            {
                throw new ArgumentOutOfRangeException(nameof(frequency), $"The frequency point {frequency} Hz is not calibrated.");
            }

            // An exact hit returns the stored gain. This also covers the highest key, which has no
            // upper neighbour.
            if (Math.Abs(lowerCalData.Key - frequency) < double.Epsilon)
            {
                return lowerCalData.Value;
            }

            // A frequency above the highest key has no upper neighbour and is rejected rather than
            // extrapolated.
            if (upperCalData.Equals(default(KeyValuePair<double, double>)))
            {
                throw new ArgumentOutOfRangeException(nameof(frequency), $"The frequency point {frequency} Hz is not calibrated.");
            }

            // Linear interpolation between the two neighbours. Example: keys 1000 and 2000 with
            // gains 4 and 6 give 5 at 1500. The two keys differ, so the divisor is never zero.
            return lowerCalData.Value + (frequency - lowerCalData.Key) * (upperCalData.Value - lowerCalData.Value) / (upperCalData.Key - lowerCalData.Key);
        }
        #endregion
        /// <summary>
        /// Configures CIU for LO path calibration if
        /// current LO frequency differs from the last configured LO frequency
        /// </summary>
        /// <param name="card">Target card</param>
        /// <param name="channel">Target channel</param>
        private void ConfigureOscillatorPath(ICIUChannelCard card, ICIUDUTIFChannel channel, E7770CompensatorResult compResult)
        {
            // LOFreq remembers the last configured LO frequency. Repeat calls at the same
            // frequency skip LO attenuation and measurement entirely. The first call always runs
            // because LOFreq starts at 0, unless the LO card reports 0.
            if (card.LOCard.FrequencyMHz == LOFreq) { return; }
            // With no compensation result, fixed attenuations are used. The second value drops to
            // 3.5 dB except at 10300 MHz. A null result on a card that is not in manual mode falls
            // through to the else branch and dereferences compResult.
            if (compResult == null && UseManualCalibrationData(card.BoardId))
            {
                card.ApplyLOAttenuation(15.5, (card.LOCard.FrequencyMHz == 10300 ? 15.5 : 3.5));
            }
            else
            {
                // Both LO attenuators start at 15.5 dB, so the detector loop below begins from a
                // high-attenuation setting and works downward.
                card.ApplyLOAttenuation(15.5, 15.5);
                Logger.Debug($"LO Power {compResult.hwSettings.LOPower.val}");
                ConfigureLoAttenuators(card, CiuDriverExtensions.GetLoDetectorLevel(card), compResult.hwSettings.LODetTarget.val);
            }
            MeasureLoSignal(card, channel);
            // Stored only once every step succeeded, so a failed configuration is retried.
            LOFreq = card.LOCard.FrequencyMHz;
        }

        /// <summary>
        /// Configures input for LO Detector target based on
        /// user input (LO detector target). This is conducted
        /// by adjusting the LO path attenuators
        /// </summary>
        /// <param name="card">Target initialized CIU card</param>
        /// <param name="loDetCurrent">Current LO detector level</param>
        /// <param name="loDetTarget">LO detector target level (V)</param>
        private static void ConfigureLoAttenuators(ICIUChannelCard card, double loDetCurrent, double loDetTarget)
        {
            Logger.Debug($"LO DETector target level: {loDetTarget - (loDetTarget * 0.1)} to {loDetTarget + (loDetTarget * 0.1)} V, LO DETector current level: {loDetCurrent} V");
            var conversionSuccess = true;
            // The loop runs until the detector reads within ±10% of the target or no attenuator
            // step is left. Example: a target of 2.0 V gives an accepted window of 1.8 to 2.2 V.
            // The non-short-circuit & evaluates both sides, which is harmless here.
            while ((loDetCurrent < loDetTarget - (loDetTarget * 0.1) || loDetCurrent > loDetTarget + (loDetTarget * 0.1)) & conversionSuccess)
            {
                double vatt1LoPath, vatt2LoPath;
                // The loop re-reads the actual attenuations on every pass rather than tracking
                // them locally, so each step builds on what the card reports.
                card.QueryLOAttenuation(out vatt1LoPath, out vatt2LoPath);
                if (loDetCurrent < loDetTarget - (loDetTarget * 0.1))
                {
                    // If the level is too low, attenuation is removed in 1 dB steps, VATT2 first
                    // and then VATT1. When both sit at 0.5 dB, the last step sets both to 0. Any
                    // other value below 1.5 ends the loop as unreachable.
                    if (vatt2LoPath >= 1.5) { vatt2LoPath--; }
                    else if (vatt1LoPath >= 1.5) { vatt1LoPath--; }
                    else if (Math.Abs(vatt1LoPath - 0.5) < double.Epsilon && Math.Abs(vatt2LoPath - 0.5) < double.Epsilon) { vatt1LoPath = 0; vatt2LoPath = 0; }
                    else { conversionSuccess = false; }
                }
                // This is an independent if, not an else. Only one branch can match in a pass
                // because the two window limits do not overlap for a positive target.
                if (loDetCurrent > loDetTarget + (loDetTarget * 0.1))
                {
                    // If the level is too high, attenuation is added in 1 dB steps up to 15.5 dB,
                    // VATT2 first.
                    if (vatt2LoPath <= 14.5) { vatt2LoPath++; }
                    else if (vatt1LoPath <= 14.5) { vatt1LoPath++; }
                    else { conversionSuccess = false; }
                }
                // The detector is re-read only after a change is applied. On failure the warning
                // is logged once, and the loop exits because conversionSuccess is false.
                if (conversionSuccess)
                {
                    card.ApplyLOAttenuation(vatt1LoPath, vatt2LoPath);
                    card.QueryADC(ChannelCardADC.LoDetector, out loDetCurrent);
                    Logger.Debug(
                        $"VATT1: {vatt1LoPath} dB, VATT2: {vatt2LoPath} dB, LO DETector target level: {loDetTarget} V, LO DETector current level: {loDetCurrent} V");
                }
                else { Logger.Warning($"LO target level: {loDetTarget} V cannot be achieved (VATT1: {vatt1LoPath} dB, VATT2: {vatt2LoPath} dB"); }
            }
        }

        /// <summary>
        /// Configures the settings for the up-converter, track settings for
        /// any changes made to the driver attenuation configuration and the
        /// UC final gain control DAC.
        /// </summary>
        /// <param name="channel">Target channel</param>
        /// <param name="ucResult">ECI settings</param>
        private void ConfigureUpConverterPath(ICIUDUTIFChannel channel, E7770CompensatorResult ucResult)
        {
            Logger.Debug($"Configuring {UpDownPowerGainControl.UpConverterAtt} with <{ucResult.hwSettings.UcHwSettings.VATT1UC_dB.val}> {AttenuationQuantity.dB}");
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterAtt, ucResult.hwSettings.UcHwSettings.VATT1UC_dB.val);
            Logger.Debug($"Configuring {UpDownPowerGainControl.UpConverterAmp} with <{ucResult.hwSettings.UcHwSettings.VATT2UC_DAC.val}> {AttenuationQuantity.Raw} ({ucResult.hwSettings.UcHwSettings.VATT2UC_dB.val} dB)");
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterAmp, ucResult.hwSettings.UcHwSettings.VATT2UC_DAC.val);
            Logger.Debug($"Configuring {UpDownPowerGainControl.UpConverterOutput} with <{ucResult.hwSettings.UcHwSettings.VATT3UC_DAC.val}> {AttenuationQuantity.Raw} ({ucResult.hwSettings.UcHwSettings.VATT3UC_dB.val} dB)");
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterOutput, ucResult.hwSettings.UcHwSettings.VATT3UC_DAC.val);
        }

        /// <summary>
        /// Configures the up-converter RF path and its attenuators with
        /// default settings when manual calibration data is used.
        /// </summary>
        /// <param name="channel">Target channel</param>
        /// <param name="frequency">Target frequency</param>
        /// <param name="power">Target power</param>
        /// <param name="path">Current test path</param>
        private void ConfigureUpConverterPath(ICIUDUTIFChannel channel, double frequency, double power, CiuPath path)
        {
            // In manual mode the RF path is chosen only by the target power. The amplifier path is
            // used at -5 dBm and above, the attenuator path below that.
            var UCPath = power >= -5 ? ConnectionOption.DUTIFRearAmpPath : ConnectionOption.DUTIFRearAttPath;
            //ensure Up-Converter RF path is updated before configuring any settings
            if (!path.Has(UCPath))
            {
                UpdatePathSettings(channel, path, UCPath);
            }

            Logger.Debug("Configuring up-converter RF path attenuators ...");
            // These are fixed default settings for manual calibration. The first attenuator
            // changes at the same 8.8 GHz split that the down-converter defaults use.
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterAtt, frequency < 8.8E+09 ? 22 : 16, AttenuationQuantity.dB);
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterAmp, 9830, AttenuationQuantity.DAC);
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterOutput, 9830, AttenuationQuantity.DAC);
        }

        /// <summary>
        /// Configures the settings for the down-converter.  This method tracks
        /// any changes made to the driver attenuation configuration and the
        /// DC final gain control DAC.
        /// </summary>
        /// <param name="channel">Target channel</param>
        /// <param name="dcResult">ECI settings</param>
        private void ConfigureDownConverterPath(ICIUDUTIFChannel channel, E7770CompensatorResult dcResult)
        {
            Logger.Debug($"Configuring {UpDownPowerGainControl.DownConverterInput} with <{dcResult.hwSettings.DcHwSettings.VATT1DC_DAC.val}> {AttenuationQuantity.Raw} ({dcResult.hwSettings.DcHwSettings.VATT1DC_dB.val} dB)");
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterInput, dcResult.hwSettings.DcHwSettings.VATT1DC_DAC.val);
            Logger.Debug($"Configuring {UpDownPowerGainControl.DownConverterInputAmp} with <{dcResult.hwSettings.DcHwSettings.VATT2DC_DAC.val}> {AttenuationQuantity.Raw} ({dcResult.hwSettings.DcHwSettings.VATT2DC_dB.val} dB)");
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterInputAmp, dcResult.hwSettings.DcHwSettings.VATT2DC_DAC.val);
            Logger.Debug($"Configuring {UpDownPowerGainControl.DownConverterLoopback} with <{dcResult.hwSettings.DcHwSettings.VATT3DC_DAC.val}> {AttenuationQuantity.Raw} ({dcResult.hwSettings.DcHwSettings.VATT3DC_dB.val} dB)");
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterLoopback, dcResult.hwSettings.DcHwSettings.VATT3DC_DAC.val);
            Logger.Debug($"Configuring {UpDownPowerGainControl.DownConverterLOFreq} with <{dcResult.hwSettings.DcHwSettings.VATT4DC_dB.val}> {AttenuationQuantity.dB}");
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterLOFreq, dcResult.hwSettings.DcHwSettings.VATT4DC_dB.val);
        }

        /// <summary>
        /// Configures the down-converter attenuators with default settings
        /// when manual calibration data is used.
        /// </summary>
        /// <param name="channel">Target channel</param>
        /// <param name="frequency">Target frequency</param>
        private void ConfigureDownConverterPath(ICIUDUTIFChannel channel, double frequency)
        {
            Logger.Debug("Configuring down-converter RF path attenuators ...");
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterInput, 10813, AttenuationQuantity.DAC);
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterInputAmp, 0, AttenuationQuantity.DAC);
            // The loopback control is 0 below 8.8 GHz and a fixed DAC value above it. This matches
            // the frequency split used for the up-converter defaults.
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterLoopback, frequency < 8.8E+09 ? 0 : 14909, AttenuationQuantity.DAC);
            channel.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterLOFreq, 23, AttenuationQuantity.dB);
        }
        #endregion
    }
}
