/*
 * Checks how loopback on a DUT IF port changes routing, measurement and calibration lookups on a
 * component opened through SimulatedUnit.Open. Each test opens its own component with using, so it
 * is disposed at the end of the test. Expected values are read back from the simulated channels
 * through the DutIf and Rrh helpers, or computed independently from the compensator library.
 */
using System;
using Keysight.InstrumentServices.CiuDriverWrapper.E7770Compensation;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.UXM.Platform.CIU;
using E7770CalFileLibrary;
using Xunit;
using CiuConnector = Keysight.UXM.Platform.CIU.Connector;

namespace Keysight.InstrumentServices.CiuDriverWrapper.Tests
{
    /// <summary>
    /// The Unit collection brings in the fixture that copies DdsConfig.txt before any test runs,
    /// and the assembly disables parallel runs, so tests never share a live unit.
    /// </summary>
    [Collection("Unit")]
    public class LoopbackTests
    {
        [Fact]
        public void SetLoopbackInternalPath_ReplacesTheChannelPathsAndRestoresTheBypass()
        {
            using var component = SimulatedUnit.Open();
            var port = SimulatedUnit.Port("CIU_1A_IF");
            var channel = component.DutIf(1, Channel.A);

            // Enabling loopback on CIU_1A_IF must switch off the RRH heads, including 2B on the
            // other card, and route card 1 channel A's up path straight from RfIn to RfOut with
            // the DUT IF powered.
            component.SetLoopbackInternalPath(port, true);

            Assert.False(component.Rrh(1, Channel.A).PowerApplied || component.Rrh(2, Channel.B).PowerApplied);
            Assert.Equal((CiuConnector.RfIn, CiuConnector.RfOut), (channel.UpPath.In, channel.UpPath.Out));
            Assert.Equal(new[] { ConnectionOption.BypassedPath }, channel.UpPath.Options);
            Assert.True(channel.PowerApplied && channel.RFPathsEnabled);
            // While loopback is active, gain lookups are refused, and the message has to name
            // loopback.
            var loopback = Assert.Throws<InvalidOperationException>(() => component.GetGains(port, Direction.DownConversion, 8e9, 0));
            Assert.Contains("loopback", loopback.Message);

            // Powering head 2B and then enabling loopback a second time must leave 2B on, so a
            // repeated enable does not switch the heads off again.
            component.PowerOnRrh(new CiuChannel(2, Channel.B));
            component.SetLoopbackInternalPath(port, true);
            Assert.True(component.Rrh(2, Channel.B).PowerApplied);

            // Disabling loopback restores the UpConvertDirect option and powers the DUT IF down
            // again.
            component.SetLoopbackInternalPath(port, false);

            Assert.Equal(new[] { ConnectionOption.UpConvertDirect }, channel.UpPath.Options);
            Assert.False(channel.PowerApplied);
        }

        [Fact]
        public void MeasureInputLevel_CompensatesTheDetectorByFrequency()
        {
            using var component = SimulatedUnit.Open();
            var port = SimulatedUnit.Port("CIU_1B_IF");
            var channel = component.DutIf(1, Channel.B);

            // The 900 MHz bypass reading is kept so the loopback reading can be shown to differ
            // from it.
            double bypass = component.MeasureInputLevel(port, 900e6);
            Assert.Equal(10000, channel.LoopbackTempCompensation);
            component.SetLoopbackInternalPath(port, true);
            Assert.NotEqual(bypass, component.MeasureInputLevel(port, 900e6));
            // In loopback the measured level equals the raw LoopbackPowerAdc reading from the
            // channel.
            channel.QueryABUSADC(ABUSMeasurements.LoopbackPowerAdc, out double reading);
            Assert.Equal(reading, component.MeasureInputLevel(port, 900e6));
            // The temperature compensation written to the channel steps with frequency: 10000 at
            // 900 MHz, 8000 at 3.6 GHz and 500 at 5.8 GHz.
            component.MeasureInputLevel(port, 3.6e9);
            Assert.Equal(8000, channel.LoopbackTempCompensation);
            component.MeasureInputLevel(port, 5.8e9);
            Assert.Equal(500, channel.LoopbackTempCompensation);

            // The accepted range ends between 5.8 and 5.9 GHz; without an IF daughter board,
            // measurement is refused outright.
            Assert.Throws<ArgumentOutOfRangeException>(() => component.MeasureInputLevel(port, 5.9e9));
            channel.IFDaughterBoardFitted = false;
            Assert.Throws<InvalidOperationException>(() => component.MeasureInputLevel(port, 900e6));
        }

        [Fact]
        public void CableAlignment_ComesFromTheCompensatorOfTheStoredPath()
        {
            using var component = SimulatedUnit.Open();
            var port = SimulatedUnit.Port("CIU_1A_IF");
            var channel = component.DutIf(1, Channel.A);
            // The expected values come from a compensator built directly with the same channel and
            // 3500, and the component's results at 3.5e9 Hz must match them.
            var up = new E7770UCCompensatorResult(new E7770UCCompensatorConfig(channel, LibraryType.Measurement, 3500, CiuConnector.RfIn, -30));

            Assert.Equal(up.CableAlignmentRefPower, component.GetTargetPowerDetectorCal(port, Direction.UpConversion, 3.5e9));
            Assert.Equal(up.CableAlignmentTarget, component.GetDetectorTargetLevel(port, Direction.UpConversion, 3.5e9));
            // A result at 1.5 GHz must differ, which shows the lookup depends on frequency.
            Assert.NotEqual(up.CableAlignmentRefPower, component.GetTargetPowerDetectorCal(port, Direction.UpConversion, 1.5e9));

            component.SetLoopbackInternalPath(port, true);

            var down = new E7770DCCompensatorResult(new E7770DCCompensatorConfig(channel, LibraryType.Measurement, 3500, CiuConnector.RfIn, -30, -20));
            Assert.Equal(down.CableAlignmentPathGain, component.GetInternalLoopbackPathGain(port, 3.5e9));
            // After loopback, the DC compensator answers even though UpConversion is passed, so
            // the stored path decides, not the argument. The next line checks that the two values
            // differ, so this assertion can actually tell them apart.
            Assert.Equal(down.CableAlignmentRefPower, component.GetTargetPowerDetectorCal(port, Direction.UpConversion, 3.5e9));
            Assert.NotEqual(up.CableAlignmentRefPower, down.CableAlignmentRefPower);
        }

        [Fact]
        public void ManualCalibrationUsage_SwitchesTheGainBetweenFactoryAndDefaultData()
        {
            using var component = SimulatedUnit.Open();
            var port = SimulatedUnit.Port("CIU_1A_IF");
            component.Configure(port, Direction.UpConversion, 10.4e9, 0, 0);
            double factory = component.GetGains(port, Direction.UpConversion, 10.4e9, 0);

            // Switching to manual calibration must change the gain at 10.4 GHz to 16.2 dB,
            // compared to 9 decimal places, and switching back must return the factory value.
            component.SetManualCalibrationUsage(port, true);

            Assert.True(component.GetManualCalibrationUsage(port));
            // CIU_2A_IF reports manual usage as well, which matches card 2 having no loaded
            // calibration set after Open.
            Assert.True(component.GetManualCalibrationUsage(SimulatedUnit.Port("CIU_2A_IF")));
            Assert.Equal(16.2, component.GetGains(port, Direction.UpConversion, 10.4e9, 0), 9);
            component.SetManualCalibrationUsage(port, false);
            Assert.False(component.GetManualCalibrationUsage(port));
            Assert.Equal(factory, component.GetGains(port, Direction.UpConversion, 10.4e9, 0), 9);
        }
    }
}
