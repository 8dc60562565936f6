namespace Keysight.InstrumentServices.CiuDriverWrapper
{
	using System.Diagnostics;
    using Keysight.InstrumentServices.CiuDriverWrapper.Calibration;
    using Keysight.InstrumentServices.Common.Domain;
    using Keysight.UXM.Platform.CIU;
	using Keysight.Uxm.Platform.Logging;

	/// <summary>
	/// Configuration extensions methods of the Generic Si-CIU driver.
	/// </summary>
	public static class CiuDriverExtensions
	{
		private const BncTrigger DefaultBncTrigger = BncTrigger.BNC1;

		private static TraceSource Logger { get; } = TraceManager.Create("CiuDriver");

		/// <summary>
		/// Gets the frequency plan for LO and IF frequency calculation.
		/// </summary>
		/// <param name="channel">The channel to get frequency plan.</param>
		/// <param name="frequency">The RF frequency.</param>
		/// <returns>The current <see cref="IFrequencyPlan"/> of the instrument.</returns>
		public static IFrequencyPlan GetFrequencyPlan(this ICIUDUTIFChannel channel, double frequency)
		{
			// The driver takes whole MHz, so e.g. 1842.5e6 Hz asks for the plan at 1842 MHz.
			channel.GetFrequencyPlanInformation(frequency: (uint)(frequency / 1e6), frequencyPlan: out IFrequencyPlan plan);
			return plan;
		}

		/// <summary>
		/// Sets the relay path of the RF switch path.
		/// </summary>
		/// <param name="channel">The channel to configure.</param>
		/// <param name="path">RF path to configure in relay driver.</param>
		public static void SetRFPath(this ICIUDUTIFChannel channel, CiuPath path)
		{
			channel.SetRFPath(path.In, path.Out, path.Options);
		}

        /// <summary>
        /// Configure the Direct-Digital-Synthesis Oscillator card.
        /// </summary>
        /// <param name="ddsCard">The card to configure.</param>
        /// <param name="loFrequency">The DDS oscillator frequency in whole MHz.</param>
        /// <param name="data">The calibration data of the oscillator frequency.</param>
        public static void Configure(this ICIUDDSLOSource ddsCard, double loFrequency, CalibrationData data)
        {
            // LoConnection passes whole MHz here, so any sub-MHz part is already gone; the 1e6
            // factor turns e.g. 3000 into 3000000000 Hz for the driver.
            ddsCard.Configure(LoOscillator.DDS, (ulong)(loFrequency * 1e6), data.Power, data.Attenuator1, data.Attenuator2);
        }

		/// <summary>
		/// Gets the LO detector level of a channel card.
		/// </summary>
		/// <param name="channelCard">The channel card.</param>
		/// <returns>The LO detector level in dBm.</returns>
		public static double GetLoDetectorLevel(this ICIUChannelCard channelCard)
		{
			channelCard.QueryADC(ChannelCardADC.LoDetector, out double loDetector);
			return loDetector;
		}

		/// <summary>
		/// Configures LO attenuators of a channel card.
		/// </summary>
		/// <param name="channelCard">The channel to configure attenuators.</param>
		/// <param name="att1">LO attenuator1 in dB.</param>
		/// <param name="att2">LO attenuatior2 in dB.</param>
		public static void ConfigureLOAttenuators(this ICIUChannelCard channelCard, double att1, double att2)
		{
			channelCard.QueryLOAttenuation(out double attenuation1, out double attenuation2);
			// Compared exactly against the values read back. Hardware is only written, and the
			// change logged, when either attenuator differs, so repeated calls with equal values
			// cost only the query.
			if (attenuation1 != att1 || attenuation2 != att2)
			{
				// Configure LO attenuators
				channelCard.ApplyLOAttenuation(att1, att2);
				Logger.Info($"LO path attenuators configured to ATT1 <{att1}> dB and ATT2 <{att2}> dB");
			}
		}

		/// <summary>
		/// Configures the external BNC trigger mode input.
		/// </summary>
		/// <param name="management">The management interface.</param>
		/// <param name="direction">The BNC trigger direction.</param>
		public static void ConfigureBncTrigger(this ICIUManagement management, TriggerDirection direction)
		{
			// Always routes through BNC1.
			ConfigureBncTrigger(management, BncTrigger.BNC1, direction);
		}

		/// <summary>
		/// Enables and configures an external BNC trigger direction.
		/// </summary>
		/// <param name="management">The management interface.</param>
		/// <param name="trigger">The BNC selector.</param>
		/// <param name="direction">The BNC trigger direction.</param>
		public static void ConfigureBncTrigger(this ICIUManagement management, BncTrigger trigger , TriggerDirection direction)
		{
			Logger.Debug($"Configuring BNC {trigger} as {direction}");
			// BNC triggers are enabled globally on every call, before the direction of the single
			// selected trigger is set.
			management.EnableBncTriggers(true);
			management.ConfigureBncTrigger(trigger, direction);
		}

		/// <summary>
		/// Configures the IFOut trigger and IFIn trigger.
		/// </summary>
		/// <param name="channel">The channel to configure.</param>
		public static void ConfigureBncTrigger(this ICIUDUTIFChannel channel)
		{
			// The channel id picks the wideband trigger: C1 maps to Wideband1, any other channel
			// to Wideband2.
			channel.ConfigureBncTrigger(ChannelTranslate(channel.Id));
		}

		/// <summary>
		/// Configures the IFOut trigger of the channel form the specify channel card trigger internal wide band BNC trigger.
		/// </summary>
		/// <param name="channel">The channel to configure.</param>
		/// <param name="channelCardTrigger">The channel card trigger to map into the external BNC trigger.</param>
		public static void ConfigureBncTrigger(this ICIUDUTIFChannel channel, ChannelCardTrigger channelCardTrigger)
		{
			channel.ConfigureBncTrigger(trigger: BncTrigger.BNC1, channelCardTrigger: channelCardTrigger);
		}

		/// <summary>
		/// Configures the IFOut trigger and IFIn trigger from the specify channel card trigger.
		/// </summary>
		/// <param name="channel">The channel to configure.</param>
		/// <param name="trigger">The external BNC trigger it connects to the channel card trigger.</param>
		/// <param name="channelCardTrigger">The channel card trigger internal wide band BNC trigger to map into the external BNC trigger.</param>
		public static void ConfigureBncTrigger(this ICIUDUTIFChannel channel, BncTrigger trigger, ChannelCardTrigger channelCardTrigger)
		{
			// Maps the BNC on the parent card with true as third argument, where
			// ConfigureBncTriggers and ConfigureAmplitudeTrigger pass false. It then sets the
			// channel's IF in/out duplex trigger to the same card trigger.
			channel.ParentChannelCard.ConfigureBncTriggerMapping(trigger, channelCardTrigger, true);
			channel.ConfigureIFInOutDuplexTrigger(channelCardTrigger);
		}

		/// <summary>
		/// Configures wide band external BNC triggers.
		/// </summary>
		/// <param name="channelCard">The channel card to configure.</param>
		public static void ConfigureBncTriggers(this ICIUChannelCard channelCard)
		{
			// Both wideband triggers end up mapped to the same BNC, BNC1.
			channelCard.ConfigureBncTriggers(new ChannelCardTrigger[] { ChannelCardTrigger.Wideband1, ChannelCardTrigger.Wideband2 });
		}

		/// <summary>
		/// Configures wide band external BNC triggers.
		/// </summary>
		/// <param name="channelCard">The channel card to configure.</param>
		public static void ConfigureBncTriggers(this ICIUChannelCard channelCard, params ChannelCardTrigger[] channelCardTriggers)
		{
			channelCard.ConfigureBncTriggers(BncTrigger.BNC1, channelCardTriggers);
		}

		/// <summary>
		/// Configures BNC mapping for channel card triggers.
		/// </summary>
		/// <param name="targetChannelCard">The target channel card to configure.</param>
		/// <param name="trigger">The external BNC trigger.</param>
		/// <param name="channelCardTriggers">The channel card wideband triggers.</param>
		public static void ConfigureBncTriggers(this ICIUChannelCard targetChannelCard, BncTrigger trigger, params ChannelCardTrigger[] channelCardTriggers)
		{
			// An empty array maps nothing, but the card's BNC triggers are still enabled below.
			Logger.Debug($"Mapping and enabling BNC {trigger} on channel card trigger [ {string.Join(", ", channelCardTriggers)} ]");
			foreach (var channelCardTrigger in channelCardTriggers)
			{
				targetChannelCard.ConfigureBncTriggerMapping(trigger, channelCardTrigger, false);
			}

			// Enabling happens once, after every mapping is in place.
			targetChannelCard.ConfigureBncTriggers(enable: true, offset: false);
		}

		/// <summary>
		/// Configures amplitude event trigger.
		/// </summary>
		/// <param name="channelCard">The target channel card to configure.</param>
		/// <param name="rrhChannel">The RRH channel.</param>
		public static void ConfigureAmplitudeTrigger(this ICIUChannelCard channelCard, ICIURRHChannel rrhChannel)
		{
			// Uses the same C1/other split as the DUT IF channel overload, applied to the RRH
			// channel id.
			channelCard.ConfigureAmplitudeTrigger(rrhChannel, ChannelTranslate(rrhChannel.Id));
		}

		/// <summary>
		/// Configures BNC mapping for channel card triggers.
		/// </summary>
		/// <param name="channelCard">The target channel card to configure.</param>
		/// <param name="rrhChannel">The RRH channel.</param>
		/// <param name="channelCardTrigger">The channel trigger for amplitude trigger event.</param>
		public static void ConfigureAmplitudeTrigger(this ICIUChannelCard channelCard, ICIURRHChannel rrhChannel, ChannelCardTrigger channelCardTrigger)
		{
			channelCard.ConfigureAmplitudeTrigger(rrhChannel, BncTrigger.BNC1, channelCardTrigger);
		}

		/// <summary>
		/// Configures BNC mapping for channel card triggers.
		/// </summary>
		/// <param name="channelCard">The target channel card to configure.</param>
		/// <param name="rrhChannel">The RRH channel.</param>
		/// <param name="trigger">The external BNC trigger.</param>
		/// <param name="channelCardTrigger">The channel trigger for amplitude trigger event.</param>
		public static void ConfigureAmplitudeTrigger(this ICIUChannelCard channelCard, ICIURRHChannel rrhChannel, BncTrigger trigger, ChannelCardTrigger channelCardTrigger)
		{
			channelCard.ConfigureBncTriggerMapping(trigger, channelCardTrigger, false);
			rrhChannel.EnableAmplitudeTrigger(true, channelCardTrigger, true);
		}

		private static ChannelCardTrigger ChannelTranslate(Channel channel)
		{
			// Only C1 yields Wideband1; every other channel value yields Wideband2.
			return (channel == Channel.C1) ? ChannelCardTrigger.Wideband1 : ChannelCardTrigger.Wideband2;
		}
	}
}
