/*
 * Checks switching the RRH heads on all four channels, forwarding of unit events through the
 * component, and the fault reported when a head's supply voltage is too low at power-on. Each test
 * opens its own component through SimulatedUnit.Open and reads channel state back through the Rrh,
 * DutIf and Card helpers.
 */
using System.Collections.Generic;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.UXM.Platform.CIU;
using Xunit;

namespace Keysight.InstrumentServices.CiuDriverWrapper.Tests
{
    [Collection("Unit")]
    public class RrhTests
    {
        [Fact]
        public void PowerOnAndOff_SwitchTheRrhChannels()
        {
            using var component = SimulatedUnit.Open();
            var power = new List<(string, bool)>();
            component.RrhChannelPowerChanged += (s, e) => power.Add((e.HeadName, e.On));
            var rrh = new[] { component.Rrh(1, Channel.A), component.Rrh(1, Channel.B), component.Rrh(2, Channel.A), component.Rrh(2, Channel.B) };

            // All heads are switched off first, and the LO attenuation is set to 12 and 12, so the
            // later checks prove that PowerOn itself restores RF paths, triggers and attenuation.
            component.PowerOff();
            Assert.All(rrh, c => Assert.False(c.PowerApplied || c.RFPathsEnabled));
            component.Card(1).ApplyLOAttenuation(12, 12);

            component.PowerOn();

            Assert.All(rrh, c => Assert.True(c.PowerApplied && c.RFPathsEnabled));
            // PowerOn rewrites card 1's attenuation to 5 and 0, arms amplitude triggers on
            // Wideband1 for head A and Wideband2 for head B, and maps Wideband1 to BNC1.
            Assert.Equal((5.0, 0.0), component.LoAttenuation(1));
            Assert.Equal((true, ChannelCardTrigger.Wideband1, true), rrh[0].AmplitudeTrigger);
            Assert.Equal((true, ChannelCardTrigger.Wideband2, true), rrh[1].AmplitudeTrigger);
            Assert.Equal((BncTrigger.BNC1, false), component.Card(1).BncTriggerMappings[ChannelCardTrigger.Wideband1]);
            // PowerOff and PowerOn each raise a single event for all heads together.
            Assert.Equal(new[] { ("(ALL)", false), ("(ALL)", true) }, power);

            // Powering head 1B after configuring its port for up-conversion must not power the DUT
            // IF or change its path options.
            component.Configure(SimulatedUnit.Port("CIU_1B_IF"), Direction.UpConversion, 8e9, 0, 0);
            component.PowerOnRrh(new CiuChannel(1, Channel.B));

            var dutIf = component.DutIf(1, Channel.B);
            Assert.False(dutIf.PowerApplied);
            Assert.Equal(new[] { ConnectionOption.UpConvertDirect }, dutIf.UpPath.Options);
            Assert.True(rrh[1].PowerApplied && rrh[1].RFPathsEnabled);
        }

        [Fact]
        public void UnitEvents_AreForwarded()
        {
            using var component = SimulatedUnit.Open();
            var events = new List<object>();
            component.TemperatureAlert += (s, e) => events.Add("temperature");
            component.FanAlert += (s, e) => events.Add("fan");
            component.RrhHotSwapped += (s, e) => events.Add((e.Board, e.Channel, e.Swapped));

            // Alerts and a hot swap on card 2 are forwarded in order, and the hot swap carries its
            // board, channel and swapped flag.
            component.Card(2).Unit.RaiseTemperatureAlert();
            component.Card(2).Unit.RaiseFanAlert();
            component.Rrh(2, Channel.B).SwapHead(true);

            Assert.Equal(new object[] { "temperature", "fan", (2, Channel.B, true) }, events);
        }

        [Fact]
        public void PowerOn_SwitchesPathsOffAgainOnALowSupplyVoltage()
        {
            using var component = SimulatedUnit.Open();
            var states = new List<InstrumentStateChangedEventArgs>();
            component.StateChanged += (s, e) => states.Add(e);
            var rrh = component.Rrh(2, Channel.A);
            // A 10.5 V supply on head 2A makes PowerOn leave that head powered but with RF paths
            // off, while 2B stays enabled. One Faulty state is reported, quoting both the measured
            // and the expected voltage in angle brackets.
            rrh.SupplyVoltage = 10.5;
            component.PowerOff();

            component.PowerOn();

            Assert.True(rrh.PowerApplied);
            Assert.False(rrh.RFPathsEnabled);
            Assert.True(component.Rrh(2, Channel.B).RFPathsEnabled);
            var faulty = Assert.Single(states);
            Assert.Equal(InstrumentState.Faulty, faulty.State);
            Assert.Contains("<10.5>", faulty.Message);
            Assert.Contains($"<{CIUChannel.ExpectedVoltage}>", faulty.Message);
        }
    }
}
