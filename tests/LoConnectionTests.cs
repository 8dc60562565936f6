/*
 * Covers how the LO connection of a channel card tunes its LO. A calibrated DDS card takes power
 * and ATT1/ATT2 from a calibration table, interpolated by frequency. ATT3/ATT4 from the same table
 * go to the channel card's LO attenuation. An uncalibrated DDS card takes its power from an app
 * setting, with −5 dBm otherwise. A plain LO card picks the oscillator whose range holds the
 * frequency. Other tests check that a repeated frequency sends nothing and how DdsCalibration
 * parses its file.
 */
using System;
using System.Configuration;
using System.IO;
using Keysight.InstrumentServices.CiuDriverWrapper.Calibration;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.UXM.Platform.CIU;
using Xunit;

namespace Keysight.InstrumentServices.CiuDriverWrapper.Tests
{
    [Collection("Unit")]
    public class LoConnectionTests
    {
        [Fact]
        public void Configure_TunesTheCalibratedDdsCardFromTheTable()
        {
            using var component = SimulatedUnit.Open();
            var dds = (CIUDDSLOSource)component.Card(1).LOCard;
            var lo = component.GetLoConnection(new ChannelCardId(1));

            // Row 11000 MHz: power 7, ATT1 5, ATT2 4, ATT3 10, ATT4 3.
            lo.Configure(11000e6);
            // On an exact row, values pass through unrounded. Power 7, ATT1 5 and ATT2 4 go to the
            // DDS card, and ATT3 10 and ATT4 3 go to the channel card.
            Assert.Equal((11000e6, 7.0, 5.0, 4.0, true), (dds.FrequencyHz, dds.Power, dds.Attenuator1, dds.Attenuator2, dds.ClockLocked));
            Assert.Equal((10.0, 3.0), component.LoAttenuation(1));

            // Just past halfway to row 11500 MHz: ATT1 5.5014 and ATT4 3.5014 round to 6 and 4.
            lo.Configure(11250.7e6);
            // The DDS is sent whole megahertz (11250.7 MHz becomes 11250e6), but interpolation
            // uses the requested value: (11250.7 − 11000) / 500 = 0.5014.
            Assert.Equal((11250e6, 7.0, 6.0, 4.0), (dds.FrequencyHz, dds.Power, dds.Attenuator1, dds.Attenuator2));
            Assert.Equal((10.0, 4.0), component.LoAttenuation(1));

            // 74% of the way from row 10000 MHz to row 10300 MHz: ATT3 8.74 rounds to the nearest 9.
            lo.Configure(10222e6);
            // At the same fraction (222 / 300 = 0.74), ATT4 lands on 2.
            Assert.Equal((9.0, 2.0), component.LoAttenuation(1));

            // 9000 MHz lies below the DDS range of this simulated card, which starts at 10000 MHz.
            Assert.Throws<ArgumentOutOfRangeException>(() => lo.Configure(9000e6));
        }

        [Fact]
        public void Configure_TunesAnUncalibratedDdsCardWithTheConfiguredPower()
        {
            using var component = SimulatedUnit.Open();
            var dds = (CIUDDSLOSource)component.Card(1).LOCard;
            // Marking the DDS calibration invalid sends tuning down the uncalibrated path.
            dds.CalibrationStatus = DDSCalibrationStatus.DDSCalibrationInvalidFactoryCalRequired;
            var lo = component.GetLoConnection(new ChannelCardId(1));

            lo.Configure(11000.5e6);
            // The frequency is sent without truncating the half megahertz. With no setting present
            // the power is −5 dBm, and both DDS attenuators are left NaN.
            Assert.Equal((11000.5e6, -5.0), (dds.FrequencyHz, dds.Power));
            Assert.True(double.IsNaN(dds.Attenuator1) && double.IsNaN(dds.Attenuator2));
            // The channel card's LO attenuation still matches the 11000 MHz row of the table.
            Assert.Equal((10.0, 3.0), component.LoAttenuation(1));

            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key ends in the channel card number, 1.
            config.AppSettings.Settings.Add("DdsCardOutputPower_1", "2.5");
            config.Save();
            // RefreshSection makes ConfigurationManager reread the saved file instead of its
            // cached section.
            ConfigurationManager.RefreshSection("appSettings");
            try
            {
                lo.Configure(12000e6);
                Assert.Equal(2.5, dds.Power);
                config.AppSettings.Settings["DdsCardOutputPower_1"].Value = "loud";
                config.Save();
                ConfigurationManager.RefreshSection("appSettings");
                lo.Configure(12500e6);
                // A value that does not parse as a number falls back to −5 dBm.
                Assert.Equal(-5.0, dds.Power);
            }
            finally
            {
                // The change was saved to the configuration file on disk, so it is removed again
                // even when an assertion fails. This keeps the default for other tests.
                config.AppSettings.Settings.Remove("DdsCardOutputPower_1");
                config.Save();
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        [Fact]
        public void Configure_PicksTheOscillatorOfThePlainLoCard()
        {
            using var component = SimulatedUnit.Open();
            var card = component.Card(2).LOCard;
            var lo = component.GetLoConnection(new ChannelCardId(2));

            // 13500 MHz fits only OP2, whose range on this card is 13500..13500.
            lo.Configure(13500e6);
            Assert.Equal((13500u, LoOscillator.OP2), (card.FrequencyMHz, card.SelectedLO));
            // 9500 MHz lies in OP1's range, 9000..11000.
            lo.Configure(9500e6);
            Assert.Equal((9500u, LoOscillator.OP1, true), (card.FrequencyMHz, card.SelectedLO, card.ClockLocked));

            var outside = Assert.Throws<ArgumentOutOfRangeException>(() => lo.Configure(12000e6));
            // 12000 MHz fits no oscillator, and the message shows OP1's range.
            Assert.Contains("[9000..11000]", outside.Message);
        }

        [Fact]
        public void Configure_SendsNothingForTheFrequencyAlreadySet()
        {
            using var component = SimulatedUnit.Open();
            var dds = (CIUDDSLOSource)component.Card(1).LOCard;
            dds.CalibrationStatus = DDSCalibrationStatus.DDSCalibrationInvalidFactoryCalRequired;

            // Open already tuned card 1 to 10300 MHz, so asking for the same frequency sends
            // nothing.
            component.GetLoConnection(new ChannelCardId(1)).Configure(10300e6);

            // Open tuned it with the table's power; the uncalibrated path would have sent -5.
            Assert.Equal(6.5, dds.Power);
            // The attenuation is still the 10300 MHz row's (5, 0) from Open.
            Assert.Equal((5.0, 0.0), component.LoAttenuation(1));
        }

        [Fact]
        public void DdsTable_SkipsMalformedRowsAndRefusesWhatItLacks()
        {
            File.WriteAllLines(SimulatedUnit.DdsFolder + "DdsTest.txt", new[]
            {
                "FrequencyHz,Power,ATT1,ATT2,ATT3,ATT4",
                "1000,1,2,3,4,5",
                "1500,9,9,9",
                "2000,3,4,5,6,7",
            });

            // The file is deleted right after Load, so the rows checked below are held in memory.
            var table = DdsCalibration.Load("DdsTest.txt");
            File.Delete(SimulatedUnit.DdsFolder + "DdsTest.txt");

            var row = table.GetConfiguration(2000);
            Assert.Equal((3.0, 4.0, 5.0, 6.0, 7.0), (row.Power, row.Attenuator1, row.Attenuator2, row.Attenuator3, row.Attenuator4));
            // The short row "1500,9,9,9" is skipped. 1500 then interpolates halfway between rows
            // 1000 and 2000: power (1 + 3) / 2 = 2.
            Assert.Equal(2.0, table.GetConfiguration(1500).Power);
            // 2500 lies past the last row and is refused with InvalidOperationException, not
            // ArgumentOutOfRangeException.
            Assert.Throws<InvalidOperationException>(() => table.GetConfiguration(2500));
            Assert.Throws<FileNotFoundException>(() => DdsCalibration.Load("Missing.txt"));
        }
    }
}
