/*
 * Covers how the component configures DUT IF channels on a simulated unit, how it derives the
 * input frequency, how CiuPath edits and compares its options, and how the driver factory serves
 * only one client name. Each test opens its own unit and disposes it through using. All three test
 * classes share the xUnit "Unit" collection, which runs them one at a time. This matters because
 * state is reached through static members, such as CIUDriver.FirmwareMismatch and
 * CiuComponent.Factory.
 */
using System;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.UXM.Platform.CIU;
using Xunit;
using CiuConnector = Keysight.UXM.Platform.CIU.Connector;

namespace Keysight.InstrumentServices.CiuDriverWrapper.Tests
{
    [Collection("Unit")]
    public class ConfigureTests
    {
        [Fact]
        public void Configure_SetsUpTheConverterPathsOfTheChannel()
        {
            // Card 2 is used further down through CIU_2B_IF, so the unit is opened with dutIfCard2
            // set.
            using var component = SimulatedUnit.Open(dutIfCard2: true);

            component.Configure(SimulatedUnit.Port("CIU_1A_IF"), Direction.UpConversion, 8e9, 0, 0);

            var front = component.DutIf(1, Channel.A);
            // Configuring the IF port powers only the DUT IF channel, so both RRH channels of card
            // 1 must stay without power.
            Assert.False(component.Rrh(1, Channel.A).PowerApplied || component.Rrh(1, Channel.B).PowerApplied);
            Assert.True(front.PowerApplied && front.RFPathsEnabled);
            // Channel A up-converts from RfIn into DUTIF_1. The options are checked in order:
            // Lowpass2_8GHz, then Preselector1_8GHzlE.
            Assert.Equal((CiuConnector.RfIn, CiuConnector.DUTIF_1), (front.UpPath.In, front.UpPath.Out));
            Assert.Equal(new[] { ConnectionOption.Lowpass2_8GHz, ConnectionOption.Preselector1_8GHzlE }, front.UpPath.Options);
            Assert.Equal((CiuConnector.DUTIF_1, CiuConnector.RfOut), (front.DownPath.In, front.DownPath.Out));
            Assert.Equal(ChannelCardTrigger.TriggerSel0, front.DuplexTrigger);
            // The channel card's BNC triggers must be enabled with the offset set.
            Assert.True(component.Card(1).BncTriggersEnabled && component.Card(1).BncTriggerOffset);
            // The 8 GHz target puts the LO at 10300 MHz. GetInputFrequency later gives 10300 −
            // 8000 = 2300 MHz from the same plan.
            Assert.Equal(10300u, component.Card(1).LOCard.FrequencyMHz);

            // 10 GHz asks the 13500 MHz LO: the plain LO card of card 2 moves to OP2.
            component.Configure(SimulatedUnit.Port("CIU_2B_IF"), Direction.UpConversion, 10e9, 0, 0, 1, "head");

            // Channel B of card 2 uses the rear connector DUTIF_2 on both its up and down paths.
            var rear = component.DutIf(2, Channel.B);
            Assert.Equal((13500u, LoOscillator.OP2), (component.Card(2).LOCard.FrequencyMHz, component.Card(2).LOCard.SelectedLO));
            Assert.Equal((CiuConnector.RfIn, CiuConnector.DUTIF_2), (rear.UpPath.In, rear.UpPath.Out));
            Assert.Contains(ConnectionOption.UpConvertTdd, rear.UpPath.Options);
            Assert.Equal((CiuConnector.DUTIF_2, CiuConnector.RfOut), (rear.DownPath.In, rear.DownPath.Out));
            Assert.Equal(new[] { ConnectionOption.Bypass2_8GHz, ConnectionOption.UpConvertTdd }, rear.DownPath.Options);
            // Setting up the TDD element on a fresh channel also drives test trigger TriggerSel0
            // of the card high.
            Assert.True(component.Card(2).TestTriggers[ChannelCardTrigger.TriggerSel0]);

            // The powered channel only changes its options, without the TDD element.
            component.Configure(SimulatedUnit.Port("CIU_2B_IF"), Direction.DownConversion, 10e9, -20, 0);

            // Only the down path loses UpConvertTdd. The up path built by the first call keeps it.
            Assert.Equal(new[] { ConnectionOption.Bypass2_8GHz }, rear.DownPath.Options);
            Assert.Contains(ConnectionOption.UpConvertTdd, rear.UpPath.Options);
            // Once TDD is gone, TriggerSel0 is driven low again.
            Assert.False(component.Card(2).TestTriggers[ChannelCardTrigger.TriggerSel0]);
        }

        [Fact]
        public void GetInputFrequency_IsTheLoMinusTheTargetForIfConnectors()
        {
            using var component = SimulatedUnit.Open();
            var ifPort = SimulatedUnit.Port("CIU_1A_IF");
            var txPort = SimulatedUnit.Port("CIU_1A_TX");

            // For an IF connector the input frequency is the LO minus the target. At 8 GHz this is
            // 10300 − 8000 MHz = 2.3 GHz. At 10 GHz it is 13500 − 10000 MHz = 3.5 GHz. The port
            // was never configured for 10 GHz, so the LO comes from the frequency plan, not from
            // the hardware.
            Assert.Equal(2.3e9, component.GetInputFrequency(ifPort, Direction.UpConversion, 8e9), 3);
            Assert.Equal(3.5e9, component.GetInputFrequency(ifPort, Direction.UpConversion, 10e9), 3);
            // A TX connector has no conversion, so the target comes back unchanged.
            Assert.Equal(8e9, component.GetInputFrequency(txPort, Direction.UpConversion, 8e9));
            // Only the IF connector reports an inverted spectrum for the same target.
            Assert.True(component.IsSpectrumInverted(ifPort, Direction.UpConversion, 8e9));
            Assert.False(component.IsSpectrumInverted(txPort, Direction.UpConversion, 8e9));
        }

        [Fact]
        public void Configure_RefusesAMissingIfBoardAndAnUnknownConnector()
        {
            using var component = SimulatedUnit.Open();
            var channel = component.DutIf(1, Channel.B);
            // The simulated channel lets the test remove its IF daughter board.
            channel.IFDaughterBoardFitted = false;

            // The missing board must be refused with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => component.Configure(SimulatedUnit.Port("CIU_1B_IF"), Direction.UpConversion, 8e9, 0, 0));
            // The refusal comes before the channel is powered up.
            Assert.False(channel.PowerApplied);
            // A port name the component cannot resolve to a card and channel gives
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => component.Configure(SimulatedUnit.Port("CIU_IF"), Direction.UpConversion, 8e9, 0, 0));
        }

        [Fact]
        public void CiuPath_EditsItsOptionsAndComparesWithoutOrderOrLoFrequency()
        {
            var channel = new CiuChannel(1, Channel.A);
            var path = new CiuPath(channel, 10300, CiuConnector.RfIn, CiuConnector.DUTIF_1, ConnectionOption.Lowpass2_8GHz);

            path.Add(ConnectionOption.Preselector1_8GHzlE);
            // Adding an option that is already present leaves the list as it was.
            path.Add(ConnectionOption.Preselector1_8GHzlE);
            Assert.Equal(new[] { ConnectionOption.Lowpass2_8GHz, ConnectionOption.Preselector1_8GHzlE }, path.Options);
            path.Replace(ConnectionOption.Lowpass2_8GHz, ConnectionOption.Bypass2_8GHz);
            Assert.True(path.Has(ConnectionOption.Bypass2_8GHz) && !path.Has(ConnectionOption.Lowpass2_8GHz));

            // Removing an option from the clone leaves the original's options untouched.
            var clone = path.Clone();
            clone.Remove(ConnectionOption.Bypass2_8GHz);
            Assert.Equal(new[] { ConnectionOption.Bypass2_8GHz, ConnectionOption.Preselector1_8GHzlE }, path.Options);
            Assert.NotEqual(path, clone);

            var reordered = new CiuPath(channel, 13500, CiuConnector.RfIn, CiuConnector.DUTIF_1, ConnectionOption.Preselector1_8GHzlE, ConnectionOption.Bypass2_8GHz);
            // Equality ignores the order of the options and the LO frequency (10300 against
            // 13500). Equal paths must also give equal hash codes.
            Assert.Equal(path, reordered);
            Assert.Equal(path.GetHashCode(), reordered.GetHashCode());
            // A different channel makes the paths unequal, even when connectors and options match.
            Assert.NotEqual(path, new CiuPath(new CiuChannel(1, Channel.B), 10300, CiuConnector.RfIn, CiuConnector.DUTIF_1, path.Options));
        }

        [Fact]
        public void GetInstance_RefusesASecondClient()
        {
            // A new factory is used, so the names here do not go through the shared
            // CiuComponent.Factory.
            var factory = new CiuDriverFactory();

            Assert.Same(factory.GetInstance("first"), factory.GetInstance("first"));
            // The first name given keeps the factory. Any other name throws
            // InvalidProgramException.
            Assert.Throws<InvalidProgramException>(() => factory.GetInstance("second"));
        }
    }
}
