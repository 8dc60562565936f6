// Stand-in for the calibration-file library's compensator: steps the converter attenuators by the asked
// power and the port, and takes the path responses and LO targets from the channel's calibration table at
// the asked frequency.
namespace E7770CalFileLibrary.Compensation
{
    using System;
    using E7770CalFileLibrary.Interface;
    using Keysight.UXM.Platform.CIU;

    public abstract class E7770CompensatorConfig
    {
        protected E7770CompensatorConfig(CalFileLibrary calFiles, uint frequencyMHz, Connector port, double power, double ifLevel)
        {
            this.CalFiles = calFiles;
            this.FrequencyMHz = frequencyMHz;
            this.Port = port;
            this.Power = power;
            this.IfLevel = ifLevel;
        }

        public CalFileLibrary CalFiles { get; }

        public uint FrequencyMHz { get; }

        public Connector Port { get; }

        /// <summary>
        /// Gets the RF power in dBm: the output asked of the up-converter, the input expected by the down-converter.
        /// </summary>
        public double Power { get; }

        /// <summary>
        /// Gets the IF level in dBm the settings aim at: the IF drive of the up-converter, the IF output of the down-converter.
        /// </summary>
        public double IfLevel { get; }

        public abstract bool UpConversion { get; }
    }

    public abstract class E7770CompensatorResult
    {
        private const double NominalGain = 15;
        private const double AmplifierGain = 15;
        private const double RearPortLoss = 0.5;
        private const double FrontPortLoss = 1.0;

        protected E7770CompensatorResult(E7770CompensatorConfig config)
        {
            // Columns: UC gain, DC gain, LO power, LO detector target, cable target, loopback gain.
            double[] cal = config.CalFiles.Interpolate(config.FrequencyMHz);
            double portLoss = config.Port == Connector.DUTIF_1 ? FrontPortLoss : config.Port == Connector.DUTIF_2 ? RearPortLoss : 0;
            this.hwSettings = new HwSettings { LOPower = cal[2], LODetTarget = cal[3] };
            if (config.UpConversion)
            {
                bool amp = config.Power >= -5;
                double att = Attenuation(config.IfLevel + NominalGain + (amp ? AmplifierGain : 0) - portLoss - config.Power);
                double ampOut = config.IfLevel + cal[0] + AmplifierGain - att;
                double attOut = config.IfLevel + cal[0] - att;
                var (att1, att2, att3) = Split(att);
                this.hwSettings.UcHwSettings = new UCHwSettings
                {
                    UCPath = amp ? ConnectionOption.DUTIFRearAmpPath : ConnectionOption.DUTIFRearAttPath,
                    VATT1UC_dB = att1,
                    VATT2UC_dB = att2,
                    VATT2UC_DAC = Dac(att2),
                    VATT3UC_dB = att3,
                    VATT3UC_DAC = Dac(att3),
                    UCAmpPathResponse = ampOut - RearPortLoss,
                    UCAmpPathResponse_FrontPanel = ampOut - FrontPortLoss,
                    UCAttenPathResponse = attOut - RearPortLoss,
                    UCAttenPathResponse_FrontPanel = attOut - FrontPortLoss,
                };
                this.CableAlignmentPathGain = cal[0] - portLoss;
            }
            else
            {
                double att = Attenuation(config.Power + NominalGain - portLoss - config.IfLevel);
                double ifOut = config.Power + cal[1] - att;
                var (att1, att2, att3) = Split(att);
                this.hwSettings.DcHwSettings = new DCHwSettings
                {
                    VATT1DC_dB = att1,
                    VATT1DC_DAC = Dac(att1),
                    VATT2DC_dB = att2,
                    VATT2DC_DAC = Dac(att2),
                    VATT3DC_dB = att3,
                    VATT3DC_DAC = Dac(att3),
                    VATT4DC_dB = Attenuation(cal[2] + 10),
                    DCAttenPathResponse = ifOut - RearPortLoss,
                    DCAttenPathResponse_FrontPanel = ifOut - FrontPortLoss,
                };
                this.CableAlignmentPathGain = cal[5] - portLoss;
            }

            this.CableAlignmentRefPower = config.Power + this.CableAlignmentPathGain;
            this.CableAlignmentTarget = cal[4];
        }

        public HwSettings hwSettings { get; }

        public double CableAlignmentRefPower { get; }

        public double CableAlignmentTarget { get; }

        public double CableAlignmentPathGain { get; }

        /// <summary>
        /// The attenuator steps are 0.5 dB, from 0 to 31.5 dB.
        /// </summary>
        private static double Attenuation(double dB) => Math.Clamp(Math.Round(dB * 2) / 2, 0, 31.5);

        private static (double, double, double) Split(double att)
        {
            double first = Math.Min(att, 20);
            double second = (att - first) / 2;
            return (first, second, att - first - second);
        }

        private static double Dac(double dB) => Math.Round(16383 * Math.Pow(10, -dB / 20));
    }
}
