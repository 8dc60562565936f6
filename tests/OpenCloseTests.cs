/*
 * Checks the component's lifecycle. Open reports Initializing and then Running, reads identity and
 * versions from the unit, tunes both LO cards, and leaves every DUT IF channel bypassed with its
 * RRH head powered. Close switches paths off, stops forwarding unit events and releases the
 * session. Further tests cover a firmware-mismatch reboot, and a configuration naming a card the
 * unit lacks, which ends in Faulty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.UXM.Platform.CIU;
using Xunit;

namespace Keysight.InstrumentServices.CiuDriverWrapper.Tests
{
    [Collection("Unit")]
    public class OpenCloseTests
    {
        [Fact]
        public void Open_ReachesRunningWithTheUnitsDataTunedLosAndEveryChannelInBypass()
        {
            var states = new List<InstrumentState>();
            // The component is built directly rather than through SimulatedUnit.Open, so the
            // StateChanged handler is attached before Open raises any transitions.
            using var component = new CiuComponent(SimulatedUnit.Configuration());
            component.StateChanged += (s, e) => states.Add(e.State);

            component.Open();

            // Exactly two transitions are expected, with no Faulty state in between.
            Assert.Equal(new[] { InstrumentState.Initializing, InstrumentState.Running }, states);
            Assert.True(component.IsConnected);
            Assert.Equal("SIM-CIU-0001", component.Ciu.SerialNumber);
            Assert.Equal(new[] { "CC-1001", "0" }, component.Ciu.ChannelCards.Select(c => c.SerialNumber));
            Assert.All(component.Ciu.ChannelCards, c => Assert.Equal(("3.2", "2.7.1"), (c.HWVersion, c.FWVersion)));
            Assert.Equal(new[] { "LO-DDS-0101", "LO-0202" }, component.Ciu.LoCards.Select(c => c.SerialNumber));
            Assert.Equal(("1.3.0", "2", "B"), (component.Ciu.LoCards[0].FWVersion, component.Ciu.LoCards[0].HWVersion, component.Ciu.LoCards[0].BoardVersion));

            // DdsConfig.txt row 10300 MHz: power 6.5, ATT1 4, ATT2 3; the plain card on OP1.
            var dds = (CIUDDSLOSource)component.Card(1).LOCard;
            Assert.Equal((10300e6, 6.5, 4.0, 3.0, true), (dds.FrequencyHz, dds.Power, dds.Attenuator1, dds.Attenuator2, dds.ClockLocked));
            // The second card's LO is read back as whole MHz rather than Hz.
            var lo = component.Card(2).LOCard;
            Assert.Equal((10300u, LoOscillator.OP1, true), (lo.FrequencyMHz, lo.SelectedLO, lo.ClockLocked));

            // Every card and channel must start with both paths on UpConvertDirect, the DUT IF
            // off, and the RRH head powered with RF enabled.
            foreach (var card in new[] { 1, 2 })
            {
                foreach (var channel in new[] { Channel.A, Channel.B })
                {
                    var dutIf = component.DutIf(card, channel);
                    Assert.Equal(new[] { ConnectionOption.UpConvertDirect }, dutIf.UpPath.Options);
                    Assert.Equal(new[] { ConnectionOption.UpConvertDirect }, dutIf.DownPath.Options);
                    Assert.False(dutIf.PowerApplied);
                    Assert.True(component.Rrh(card, channel).PowerApplied && component.Rrh(card, channel).RFPathsEnabled);
                }

                // BNC triggers are enabled on each card, with Wideband2 routed to BNC1.
                Assert.True(component.Card(card).BncTriggersEnabled);
                Assert.Equal(BncTrigger.BNC1, component.Card(card).BncTriggerMappings[ChannelCardTrigger.Wideband2].Bnc);
            }

            // Card 1 loads the calibration set named after its serial and uses factory data. Card
            // 2 loads no set, and the test pairs this with manual calibration reported as on.
            Assert.False(component.GetManualCalibrationUsage(SimulatedUnit.Port("CIU_1A_IF")));
            Assert.True(component.GetManualCalibrationUsage(SimulatedUnit.Port("CIU_2A_IF")));
            component.DutIf(1, Channel.B).GetCalibrationData(out var card1Calibration);
            component.DutIf(2, Channel.B).GetCalibrationData(out var card2Calibration);
            Assert.Equal("CC-1001", ((CIUChannelCalibration)card1Calibration).LoadedSet);
            Assert.Null(((CIUChannelCalibration)card2Calibration).LoadedSet);
        }

        [Fact]
        public void Close_SwitchesThePathsOffAndReleasesTheUnit()
        {
            // No using here, because the test calls Close itself and then checks the aftermath.
            var component = SimulatedUnit.Open();
            var channels = new ICIUChannel[] { component.Rrh(1, Channel.A), component.Rrh(2, Channel.B), component.DutIf(1, Channel.A) };
            var power = new List<(string, bool)>();
            int alerts = 0;
            component.RrhChannelPowerChanged += (s, e) => power.Add((e.HeadName, e.On));
            component.TemperatureAlert += (s, e) => alerts++;
            // The unit is captured before Close so its alerts can still be raised once the
            // component has let it go.
            var unit = component.Card(1).Unit;

            component.Close();

            Assert.All(channels, c => Assert.False(c.PowerApplied || c.RFPathsEnabled));
            // Close raises one power event for all heads together.
            Assert.Equal(new[] { ("(ALL)", false) }, power);
            // A temperature alert raised after Close must not reach the handler attached earlier.
            unit.RaiseTemperatureAlert();
            Assert.Equal(0, alerts);
            // Channel operations fail with VisaException once the session is released.
            Assert.Throws<VisaException>(() => channels[0].PowerUp());

            // A component that never connected has nothing to switch off or release.
            new CiuComponent(SimulatedUnit.Configuration()).Close();

            // A fresh Open must succeed after Close, which shows the unit was released.
            using var again = SimulatedUnit.Open();
        }

        [Fact]
        public void Open_RebootsTheUnitOnAFirmwareMismatchAndKeepsItsLog()
        {
            // LogDirectory may be null, so it is replaced by an empty string. The saved log folder
            // is removed first, so the later File.Exists check proves Open wrote the log this
            // time.
            string saved = Path.Combine(CIUDriver.LogDirectory ?? string.Empty, "InstrumentServices");
            if (Directory.Exists(saved))
            {
                Directory.Delete(saved, true);
            }

            // Open must reboot on the static mismatch flag, clear it, and leave a log named after
            // the unit's address.
            CIUDriver.FirmwareMismatch = true;
            using var component = SimulatedUnit.Open();

            Assert.False(CIUDriver.FirmwareMismatch);
            Assert.True(File.Exists(Path.Combine(CIUDriver.LogDirectory, "InstrumentServices", $"CIU_{SimulatedUnit.Address}_RF_Manager.log")));
        }

        [Fact]
        public void Open_ReportsAChannelCardTheUnitLacks()
        {
            var states = new List<InstrumentStateChangedEventArgs>();
            // Card id 3 in the configuration has no match on the unit. Open does not throw, but
            // leaves the component disconnected and Faulty with this exact message.
            var component = new CiuComponent(SimulatedUnit.Configuration(card2Id: 3));
            component.StateChanged += (s, e) => states.Add(e);

            component.Open();

            Assert.False(component.IsConnected);
            Assert.Equal(InstrumentState.Faulty, states.Last().State);
            Assert.Equal("Configuring: channel card [3] Error: Hardware Does Not Match Configuration File", states.Last().Message);
        }
    }
}
