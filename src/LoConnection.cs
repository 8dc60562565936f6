/*
 * Sets the LO card of a channel card to a frequency given in Hz, then waits for the card's clock
 * to lock. Configure returns early when the card already reports that frequency; otherwise it
 * picks the DDS path or the generic path by the card's runtime type. The DDS path checks the
 * whole-MHz range, reads a calibration table that is loaded once per process from DdsConfig.txt,
 * and applies that table's attenuator values to the channel card. The generic path uses OP2 only
 * for exactly 13500 MHz and otherwise OP1 within its range.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.CiuDriverWrapper.Calibration;
using Keysight.InstrumentServices.Common;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.UXM.Platform.CIU;
using Keysight.Uxm.Platform.Logging;

namespace Keysight.InstrumentServices.CiuDriverWrapper
{
	/// <summary>
	/// Generic connection/configuration interface to a LO card instrument channel.
	/// </summary>
	public class LoConnection : ILoConnection
	{
		protected static readonly TraceSource Logger = TraceManager.Create("CiuDriver");

		/// <summary>
		/// Assigned only by the static constructor and shared by every instance; if Load throws,
		/// the class cannot be used at all.
		/// </summary>
		private static readonly DdsCalibration calibration;
		private readonly ICIULoCard loCard;
		private readonly ICIUChannelCard channelCard;

		static LoConnection()
		{
			calibration = DdsCalibration.Load("DdsConfig.txt");
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="LoConnection"/> class.
		/// </summary>
		/// <param name="c">The connected <see cref="ICIUChannelCard"/>.</param>
		public LoConnection(ICIUChannelCard c)
		{
			this.channelCard = c ?? throw new ArgumentNullException(nameof(c));
			this.loCard = this.channelCard.LOCard;
		}

		/// <summary>
		/// Configures the specified LO frequency.
		/// </summary>
		/// <param name="frequency">The LO frequency to be configured.</param>
		public void Configure(double frequency)
		{
			// Exact double comparison in Hz; when it matches, both the reconfiguration and the
			// clock wait are skipped.
			if (this.loCard.FrequencyHz == frequency)
			{
				Logger.Debug($"LO frequency already configured correctly to {this.loCard.FrequencyMHz} MHz");
				return;
            }

            Logger.Info($"Configuring {this.loCard.Data}, SN: {this.loCard.Serial}, FW: {this.loCard.FWRevision}");

			if (this.loCard is ICIUDDSLOSource ddsCard)
			{
				this.Configure(ddsCard, frequency);
			}
			else
			{
				Configure(this.loCard, frequency);
			}

			// Blocks the caller until the clock locks, which can take about 30 seconds before the
			// wait throws.
			SynchronyzeClocksAsync(this.loCard).Wait();
			Logger.Info($"The {this.loCard.Data} has been configured with oscillator {this.loCard.SelectedLO} at {this.loCard.FrequencyMHz} MHz");
		}

		private void Configure(ICIUDDSLOSource card, double frequency)
		{
			// The cast truncates toward zero, e.g. 5999.9e6 Hz becomes 5999 MHz, so the range
			// check works in whole MHz.
			uint frequencyMHz = (uint)(frequency / 1e6);
			if (!Range<uint>.IsIn(frequencyMHz, card.GetLOMinimumFrequencyMHz(LoOscillator.DDS), card.GetLOMaximumFrequencyMHz(LoOscillator.DDS)))
			{
				throw new ArgumentOutOfRangeException("loFrequency", $"The LO card oscillator frequency {frequencyMHz} MHz is not inside the valid range.");
			}

			// Fetched before the status branch because its Attenuator3 and Attenuator4 are applied
			// to the channel card in both cases.
			var config = calibration.GetConfiguration(frequency);
			// An uncalibrated card gets the full Hz value, a power taken from settings, and NaN
			// attenuators.
			if (card.CalibrationStatus == DDSCalibrationStatus.DDSCalibrationInvalidFactoryCalRequired)
			{
				// Not calibrated
				card.Configure(LoOscillator.DDS, (ulong)frequency, GetDdsOutputPower(card.Data.Id), double.NaN, double.NaN);
			}
			else
			{
				// Take factory calibration
				card.Configure(frequencyMHz, config);
			}

			this.channelCard.ConfigureLOAttenuators(config.Attenuator3, config.Attenuator4);
		}

		private static void Configure(ICIULoCard card, double frequency)
		{
			// LO card generic
			uint frequencyMHz = (uint)(frequency / 1e6);
			// Tested before the OP1 range, so 13500 MHz goes to OP2 even if it also lies inside
			// the OP1 range.
			if (frequencyMHz == 13500)
			{
				// 13500 MHz is only applicable for VERE variants which is OP2 option
				card.Configure(LoOscillator.OP2, frequencyMHz);
			}
			else if (Range<uint>.IsIn(frequencyMHz, card.GetLOMinimumFrequencyMHz(LoOscillator.OP1), card.GetLOMaximumFrequencyMHz(LoOscillator.OP1)))
			{
				card.Configure(LoOscillator.OP1, frequencyMHz);
			}
			else
			{
				throw new ArgumentOutOfRangeException("loFrequency", $"The LO card oscillator frequency {frequencyMHz} MHz is not inside the valid range [{card.GetLOMinimumFrequencyMHz(LoOscillator.OP1)}..{card.GetLOMaximumFrequencyMHz(LoOscillator.OP1)}].");
			}
		}

		private static async Task SynchronyzeClocksAsync(ICIULoCard card)
		{
			// Wait until LO card clock is locked
			int retries = 0;
			// There are at most 30 one-second delays; if the 31st check still finds the clock
			// unlocked, the method throws.
			while (!card.ClockLocked)
			{
				if (retries == 30)
				{
					throw new CIUException($"The {card.Data} clock is not correctly locked.");
				}

				Logger.Debug($"Waiting for {card.Data} synchronization ...");
				await Task.Delay(TimeSpan.FromSeconds(1));
				retries++;
			}
		}

		private static double GetDdsOutputPower(int card)
		{
			// The key is built from the card id, e.g. DdsCardOutputPower_2; the value falls back
			// to -5.0 when that key is not found.
			if (!AppSettings.TryGet($"DdsCardOutputPower_{card}", out double outputPower))
			{
				// Default output power
				outputPower = -5.0;
			}

			return outputPower;
		}
	}
}
