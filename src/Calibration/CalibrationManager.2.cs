/*
 * Logs diagnostic readings of the LO signal path for one channel card and one DUT IF channel. It
 * reads the card's two LO input attenuator settings, then four ABUS ADC detector levels across the
 * up- and down-converters, and writes each to the debug log without returning or checking any
 * value.
 */
using System;
using Iris.cal_lib.helper_functions;
using System.Diagnostics;
using Keysight.Uxm.Platform.Logging;
using Keysight.UXM.Platform.CIU;


namespace Keysight.InstrumentServices.CiuDriverWrapper.Calibration
{
    public partial class CalibrationManager
    {
        void MeasureLoSignal(ICIUChannelCard card, ICIUDUTIFChannel channel)
        {
            // Both arguments are checked before any logging, because the first log message reads
            // card.BoardId and channel.Id.
            if (card == null)
                throw new ArgumentNullException("card", "CIU channel card instance is null.");

            if (channel == null)
                throw (new ArgumentNullException("channel", "CIU DUT IF channel instance is null."));

            Logger.Debug(string.Format("Measuring LO signal levels in channel card [{0}] channel {1} ...", card.BoardId, channel.Id));

            double att1_Att, att2_Att;
            card.QueryLOAttenuation(out att1_Att, out att2_Att);
            Logger.Debug($"LO signal input attenuators: VATT1 <{att1_Att}> dB, VATT2 <{att2_Att}> dB");

            // One variable is reused for all four detector reads, so each value is logged before
            // the next query overwrites it.
            double level;

            // Measure level after initial amplifier of Up-Converter
            channel.QueryABUSADC(ABUSMeasurements.LO_UP_DET1, out level);
            Logger.Debug($"LO signal Up-Converter level after initial amplifier: {level}");

            // Measure level after mixing and amplification of Up-Converter
            channel.QueryABUSADC(ABUSMeasurements.LO_UP_DET2, out level);
            Logger.Debug($"LO signal Up-Converter level after mixing and amplification: {level}");

            // Measure level after initial amplifier of Down-Converter
            channel.QueryABUSADC(ABUSMeasurements.LO_DN_DET1, out level);
            Logger.Debug($"LO signal Down-Converter level after initial amplifier: {level}");

            // Measure level after mixing and amplification of Down-Converter
            channel.QueryABUSADC(ABUSMeasurements.LO_DN_DET2, out level);
            Logger.Debug($"LO signal Down-Converter level after mixing and amplification: {level}");
        }
    }
}
