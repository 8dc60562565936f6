/*
 * Covers how GetGains derives a channel's gain from its stored path. Card 1 has factory
 * calibration: each expected value is built by running the E7770 compensator directly with the
 * same channel, frequency in MHz, connector and power. Card 2 is read from fixed manual tables.
 * The tests also check that other CIU connectors read the table of the path last stored, and which
 * requests are refused. Finally they check that a low signal or a closed session is reported
 * through StateChanged.
 */
using System;
using System.Collections.Generic;
using Keysight.InstrumentServices.CiuDriverWrapper.E7770Compensation;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.UXM.Platform.CIU;
using E7770CalFileLibrary;
using Xunit;
using CiuConnector = Keysight.UXM.Platform.CIU.Connector;

namespace Keysight.InstrumentServices.CiuDriverWrapper.Tests
{
    [Collection("Unit")]
    public class GainTests
    {
        [Fact]
        public void GetGains_UpConversionFollowsTheCompensatorOrTheDefaultTable()
        {
            using var component = SimulatedUnit.Open();
            var port = SimulatedUnit.Port("CIU_1A_IF");
            component.Configure(port, Direction.UpConversion, 8e9, 0, 0);
            var channel = component.DutIf(1, Channel.A);

            // Configure has just stored the up path at 8 GHz and 0 dBm, and the gain is read for
            // the same values.
            double gain = component.GetGains(port, Direction.UpConversion, 8e9, 0);

            // Factory calibration: the gain is the output response of the settings less their IF drive.
            var result = new E7770UCCompensatorResult(new E7770UCCompensatorConfig(channel, LibraryType.Measurement, 8000, CiuConnector.DUTIF_1, 0));
            var settings = result.hwSettings.UcHwSettings;
            Assert.Equal(settings.UCAmpPathResponse_FrontPanel.val - result.IfPower, gain, 9);
            channel.QueryUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterAtt, out double att, AttenuationQuantity.dB);
            // Besides giving the gain, GetGains must have written the compensator's VATT1UC_dB
            // into the up-converter attenuator.
            Assert.Equal(settings.VATT1UC_dB.val, att);
            double target = result.hwSettings.LODetTarget.val;
            // The LO detector reading on card 1 must land within ±10% of the compensator's
            // LODetTarget.
            Assert.InRange(component.Card(1).GetLoDetectorLevel(), target * 0.9, target * 1.1);
            // Changing either the frequency (9 GHz) or the power (−10 dBm) must change the gain,
            // so neither input is ignored.
            Assert.NotEqual(gain, component.GetGains(port, Direction.UpConversion, 9e9, 0));
            Assert.NotEqual(gain, component.GetGains(port, Direction.UpConversion, 8e9, -10));

            // The stored path now holds the att option alone, so the TX connector reads the att table.
            Assert.Equal(3.0, component.GetGains(SimulatedUnit.Port("CIU_1A_TX"), Direction.UpConversion, 8e9, 0), 9);

            // Manual calibration (card 2): the rear amp table at -5 dBm and above, else the att table.
            var manual = SimulatedUnit.Port("CIU_2A_IF");
            component.Configure(manual, Direction.UpConversion, 10.4e9, 0, 0);
            // At 10.4 GHz and 0 dBm, card 2 reads 16.2 dB from its rear amp table. It also sets
            // the channel card's LO attenuation to (15.5, 3.5).
            Assert.Equal(16.2, component.GetGains(manual, Direction.UpConversion, 10.4e9, 0), 9);
            Assert.Equal((15.5, 3.5), component.LoAttenuation(2));
            // At −10 dBm, below the −5 dBm threshold, the att table gives 1.5 dB and the
            // up-converter attenuator reads 16 dB.
            Assert.Equal(1.5, component.GetGains(manual, Direction.UpConversion, 10.4e9, -10), 9);
            component.DutIf(2, Channel.A).QueryUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterAtt, out att, AttenuationQuantity.dB);
            Assert.Equal(16, att);
        }

        [Fact]
        public void GetGains_DownConversionFollowsTheCompensatorOrTheDefaultTable()
        {
            using var component = SimulatedUnit.Open();
            var port = SimulatedUnit.Port("CIU_1A_IF");
            component.Configure(port, Direction.DownConversion, 8e9, -20, 0);
            // The compensator gets −20 dBm for both of its power arguments, matching the −20 dBm
            // passed to Configure.
            var result = new E7770DCCompensatorResult(new E7770DCCompensatorConfig(component.DutIf(1, Channel.A), LibraryType.Measurement, 8000, CiuConnector.DUTIF_1, -20, -20));

            // With the power at −20 dBm, the expected down-conversion gain is the front-panel
            // atten path response plus 20 dB.
            Assert.Equal(result.hwSettings.DcHwSettings.DCAttenPathResponse_FrontPanel.val + 20, component.GetGains(port, Direction.DownConversion, 8e9, -20), 9);

            var manual = SimulatedUnit.Port("CIU_2A_IF");
            component.Configure(manual, Direction.DownConversion, 10.4e9, -20, 0);
            // The manual table of card 2 gives 8.4 dB at 10.4 GHz and −20 dBm.
            Assert.Equal(8.4, component.GetGains(manual, Direction.DownConversion, 10.4e9, -20), 9);
        }

        [Fact]
        public void GetGains_OtherCiuConnectorsReadTheTableOfTheirStoredPath()
        {
            using var component = SimulatedUnit.Open();
            var tx = SimulatedUnit.Port("CIU_1A_TX");
            var rx = SimulatedUnit.Port("CIU_1A_RX");

            // Even with no Configure call, the TX and RX connectors read a table at 3 GHz: −4.3 dB
            // up and −3.9 dB down.
            Assert.Equal(-4.3, component.GetGains(tx, Direction.UpConversion, 3e9, 0), 9);
            Assert.Equal(-3.9, component.GetGains(rx, Direction.DownConversion, 3e9, 0), 9);

            // Direction.Both stores both paths at once. TX then reads 3.0 dB at 8 GHz, as after an
            // up-only configure. RX reads 8.4 dB at 10.4 GHz, the same value as card 2's manual
            // down table.
            component.Configure(SimulatedUnit.Port("CIU_1A_IF"), Direction.Both, 8e9, 0, 0);
            Assert.Equal(3.0, component.GetGains(tx, Direction.UpConversion, 8e9, 0), 9);
            Assert.Equal(8.4, component.GetGains(rx, Direction.DownConversion, 10.4e9, 0), 9);
        }

        [Fact]
        public void GetGains_RefusesBypassBothAndUncalibratedFrequencies()
        {
            using var component = SimulatedUnit.Open();
            var port = SimulatedUnit.Port("CIU_1A_IF");

            // Before Configure, the IF port's stored path is refused, with "bypass" in the
            // message.
            var bypass = Assert.Throws<InvalidOperationException>(() => component.GetGains(port, Direction.UpConversion, 8e9, 0));
            Assert.Contains("bypass", bypass.Message);
            // Direction.Both is accepted by Configure but refused by GetGains.
            Assert.Throws<NotSupportedException>(() => component.GetGains(port, Direction.Both, 8e9, 0));
            // 20 GHz lies outside the TX table, so it throws instead of extrapolating.
            Assert.Throws<ArgumentOutOfRangeException>(() => component.GetGains(SimulatedUnit.Port("CIU_1A_TX"), Direction.UpConversion, 20e9, 0));
            var manual = SimulatedUnit.Port("CIU_2A_IF");
            component.Configure(manual, Direction.UpConversion, 4e9, 0, 0);
            // Configure accepts 4 GHz on card 2, but GetGains finds no manual table entry there
            // and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => component.GetGains(manual, Direction.UpConversion, 4e9, 0));
        }

        [Fact]
        public void GetGains_ReportsALowSignalAndALostConnection()
        {
            // No using here: the session under the component is closed through the factory at the
            // end of the test.
            var component = SimulatedUnit.Open();
            var states = new List<InstrumentStateChangedEventArgs>();
            component.StateChanged += (s, e) => states.Add(e);
            var port = SimulatedUnit.Port("CIU_1A_IF");
            component.Configure(port, Direction.UpConversion, 8e9, 0, 0);
            // Turning the RF paths off after Configure makes the NormalizedSignalPower reading
            // fail its check.
            component.DutIf(1, Channel.A).ConfigureRFPaths(false);

            double gain = component.GetGains(port, Direction.UpConversion, 8e9, 0);

            // A low signal still gives a gain. It is reported as exactly one Faulty state that
            // names the measurement.
            Assert.False(double.IsNaN(gain));
            Assert.Equal(InstrumentState.Faulty, Assert.Single(states).State);
            Assert.Contains(nameof(ABUSMeasurements.NormalizedSignalPower), states[0].Message);

            // Disposing the factory's instance named after the unit address closes the CIU
            // session. The next driver call then throws VisaException.
            CiuComponent.Factory.GetInstance($"{SimulatedUnit.Address}_RF_Manager").Dispose();
            Assert.Throws<VisaException>(() => component.GetGains(port, Direction.UpConversion, 8e9, 0));
            // The connection loss propagates as VisaException and adds a second state,
            // ImplicitSubsystemFailure.
            Assert.Equal(InstrumentState.ImplicitSubsystemFailure, states[1].State);
        }
    }
}
