using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.InstrumentServices.Common.StatusReporting.Messages;
using Keysight.InstrumentServices.CiuDriverWrapper.Calibration;
using Keysight.Uxm.Platform.Logging;
using E7770CalFileLibrary.Compensation;
using Keysight.UXM.Platform.CIU;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Connector = Keysight.InstrumentServices.Common.Domain.Connector;
using CiuConnector = Keysight.UXM.Platform.CIU.Connector;
using TestCode = Keysight.Uxm.Platform.Messages.Messages.AssertionEventCode;

namespace Keysight.InstrumentServices.CiuDriverWrapper
{
  /// <summary>
  /// CIU component abstraction targeting native driver.
  /// </summary>
  public class CiuComponent : ICiuComponent
  {
    /// <summary>
    /// Logger instance.
    /// </summary>
    protected static readonly TraceSource Logger = TraceManager.Create("CiuDriver");

    private const string CiuLogFolder = @"C:\ProgramData\Keysight\E7515A\Platform\EPC\Logs";

    private const string MsgOperationFail = "completed with errors";
    private const string MsgOperationOk = "completed successfully";
    private const string MsgOperationStart = "started";
    private const string MsgBlank = " ";
    private const string MsgRemoved = "removed";

    private const string BoardName = "board";
    private const string ChannelName = "channel";
    private const string IntRegex = "0|([1-9][\\d]*)";

    /// <summary>
    /// Takes the board number and channel letter from a connector id; "CIU_12B_TX" gives board 12
    /// and channel B. Board numbers have no leading zeros, and the pattern is not anchored, so it
    /// can match inside a longer id.
    /// </summary>
    private static readonly Regex CiuConnectorRegex = new Regex(string.Format(@"\w*_(?<{0}>{1})(?<{2}>A|B)(_(TX|RX))?", BoardName, IntRegex, ChannelName), RegexOptions.Compiled);

    private readonly Ciu data;
    private ICIUDriver driver;
    private ICIUManagement management;
    private readonly List<CiuPath> ciuPaths;

    private readonly CalibrationManager calibrationManager;
    private readonly DdsCalibration calibration;

    private Dictionary<ChannelCardId, ILoConnection> loConnections;

    private bool disposed;

    /// <summary>
    /// CIU driver factory.
    /// </summary>
    public static CiuDriverFactory Factory { get; } = new CiuDriverFactory();

    static CiuComponent()
    {
      // Logging directory
      CIUDriver.LogDirectory = CiuLogFolder;
      // Rotation keeps at most 5 files of 5 × 1024 × 1024 = 5,242,880 bytes each, about 25 MiB in
      // total. It is set before this class creates any driver instance.
      CIUDriver.LimitLogFile = true;
      CIUDriver.MaximumLogFiles = 5u;
      CIUDriver.MaximumLogFileSizeBytes = 5UL * 1024 * 1024;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CiuComponent"/> class.
    /// </summary>
    /// <param name="ciu">
    /// Component configuration.
    /// </param>
    public CiuComponent(Ciu ciu)
        : this(ciu, new CalibrationManager())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CiuComponent"/> class.
    /// </summary>
    /// <param name="ciu">
    /// Component configuration.
    /// </param>
    /// <param name="calibration">
    /// Calibration manager.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// The <paramref name="ciu"/> or <paramref name="calibration"/> parameter is null or empty.
    /// </exception>
    private CiuComponent(Ciu ciu, CalibrationManager calibration)
    {
      this.data = ciu ?? throw new ArgumentNullException(nameof(ciu));
      this.calibrationManager = calibration ?? throw new ArgumentNullException(nameof(calibration));
      // A relative path, resolved against the process's current directory.
      this.calibration = DdsCalibration.Load(@"DdsConfig.txt");

      this.ciuPaths = new List<CiuPath>();

      // CIU supports ports with attenuation, which can and should be modified when the value exceeds the Range
      this.Connectors = ciu.Connectors.AsReadOnly();
      // AsReadOnly wraps the configuration list without copying it, so these fixed limits
      // overwrite the values on the shared connector objects: frequency 5.6 to 12.8 GHz, TX power
      // -80 to 5, RX power -80 to 20. Only connectors of type Ciu are changed.
      foreach (var c in Connectors.Where(c => c.Type == ConnectorType.Ciu)) {
        c.FrequencyRange = new Range<double>(5.6e9, 12.8e9);
        c.TxPowerRange = new Range<double>(-80, 5);
        c.RxPowerRange = new Range<double>(-80, 20);
      }
    }

    /// <summary>
    /// Gets a value indicating whether the CIU connection is open.
    /// </summary>
    public bool IsConnected { get; private set; }

    /// <summary>
    /// Gets the connectors of the CIU.
    /// </summary>
    public IReadOnlyCollection<Connector> Connectors { get; }

    /// <summary>
    /// Event raised when the state of the instrument changes.
    /// </summary>
    public event InstrumentStateChangedEventHandler StateChanged;

    /// <summary>
    /// Event raised when the temperature goes out of the allowed range.
    /// </summary>
    public event EventHandler TemperatureAlert;

    /// <summary>
    /// Event raised when the fan does not rotate at nominal speed.
    /// </summary>
    public event EventHandler FanAlert;

    /// <summary>
    /// Event raised when a remote head is hot swapped.
    /// </summary>
    public event EventHandler<RemoteRadioHeadHotSwapEventArgs> RrhHotSwapped;

    /// <summary>
    /// Event raised when the power of a remote head channel changes.
    /// </summary>
    public event EventHandler<RemoteRadioChannelPowerChanged> RrhChannelPowerChanged;

    /// <summary>
    /// Gets a value indicating whether the measured signal by an input port is inverted or not.
    /// </summary>
    /// <param name="connector">
    /// Connector reference.
    /// </param>
    /// <param name="direction">
    /// Indicates the signal flow direction..
    /// </param>
    /// <param name="frequency">
    /// Signal carrier or central frequency.
    /// </param>
    /// <returns>
    /// <see langword="true"/> whether the spectrum is inverted; <see langword="false"/> otherwise.
    /// </returns>
    public bool IsSpectrumInverted(Connector connector, Direction direction, double frequency) =>
      connector.IsCiu() && connector.Id.ToString().Contains("IF");

    /// <summary>
    /// Configures input and output instrument ports to modulate and demodulate RF signals.
    /// </summary>
    /// <param name="connector">
    /// Connector information.
    /// </param>
    /// <param name="direction">
    /// Indicates the signal flow direction..
    /// </param>
    /// <param name="frequency">
    /// Signal carrier or central frequency.
    /// </param>
    /// <param name="power">
    /// Expected input or output signal power.
    /// </param>
    /// <param name="papr">
    /// Peak to average signal ratio in dB. Must be zero or positive.
    /// </param>
    /// <exception cref="InvalidOperationException">
    /// The DUT IF path cannot be set because IF daughter board is not fitted.
    /// </exception>
    public void Configure(Connector connector, Direction direction, double frequency, double power, double papr)
    {
      if (connector.IsCiu()) {
        if (connector.Id.ToString().Contains("IF"))
        {
          var channelData = this.FindChannel(connector);
          var channel = this.FindChannel<ICIUDUTIFChannel>(channelData);
          if (!channel.IFDaughterBoardFitted) {
            throw new InvalidOperationException("DUT IF path cannot be set because IF daughter board is not fitted.");
          }

          var cardInstance = this.FindChannelCard(channelData);

          // Radio power is turned off to ensure RF paths are protected
          this.PowerOff(channelData.Card, ChannelType.RRH);

          // Calculate frequency plan info
          var freqPlan = channel.GetFrequencyPlan(frequency);

          // Get upconverter and downconverter paths
          CiuPath txPath;
          CiuPath rxPath;
          this.GetPaths(channelData, freqPlan, out txPath, out rxPath);

          // Update LO frequency if required
          if (cardInstance.LOCard.FrequencyMHz != freqPlan.LOFrequencyMHz) {
            this.GetLoConnection(new ChannelCardId(cardInstance.BoardId)).Configure(freqPlan.LOFrequencyMHz * 1e6);
          }

          // Configure RF paths in the required direction
          var channelInstance = this.FindChannel<ICIUDUTIFChannel>(channelData);
          // An unpowered channel gets a full path setup. A powered one only swaps options in
          // place, minus the TDD element that GetPaths adds for DutIF cards.
          if (!channelInstance.PowerApplied) {
            this.ConfigureRFPaths(channelData, txPath, rxPath);

            // Trigger setup
            channelInstance.ConfigureIFInOutDuplexTrigger(ChannelCardTrigger.TriggerSel0);
            cardInstance.ConfigureBncTriggers(true, true);
          }
          else {
            if (direction == Direction.UpConversion || direction == Direction.Both) {
              channelInstance.ChangeRFPathOptions(true, this.RemoveTddElement(txPath.Options));
            }

            if (direction == Direction.DownConversion || direction == Direction.Both) {
              channelInstance.ChangeRFPathOptions(false, this.RemoveTddElement(rxPath.Options));
            }
          }

          // Bias Tee setup
          if (this.data.ChannelCards.Find(c => c.Id == channelData.Card).DutIF) {
            // Only UpConversion sets the trigger; DownConversion and Both clear it.
            if (direction == Direction.UpConversion) {
              cardInstance.TestTrigger(ChannelCardTrigger.TriggerSel0, true);
            }
            else {
              cardInstance.TestTrigger(ChannelCardTrigger.TriggerSel0, false);
            }
          }
        }
      }
    }

    /// <summary>
    /// Remove the TDD switch from the path.
    /// </summary>
    /// <param name="pathOptions">
    /// Path connection options.
    /// </param>
    /// <returns>
    /// The path connection options without the TDD switch.
    /// </returns>
    private ConnectionOption[] RemoveTddElement(ConnectionOption[] pathOptions)
    {
      var pathOptionsList = pathOptions.ToList();
      // List.Remove drops only the first UpConvertTdd, and GetPaths adds it at most once. A new
      // array is returned and the input is left unchanged.
      pathOptionsList.Remove(ConnectionOption.UpConvertTdd);
      return pathOptionsList.ToArray();
    }

    /// <summary>
    /// Configures input and output instrument ports to modulate and demodulate RF signals.
    /// </summary>
    /// <param name="connector">
    /// Connector information.
    /// </param>
    /// <param name="direction">
    /// Indicates the signal flow direction..
    /// </param>
    /// <param name="frequency">
    /// Signal carrier or central frequency.
    /// </param>
    /// <param name="power">
    /// Expected input or output signal power.
    /// </param>
    /// <param name="papr">
    /// Peak to average signal ratio in dB. Must be zero or positive.
    /// </param>
    /// <param name="headPort">
    /// Head port.
    /// </param>
    /// <param name="connectorPath">
    /// Path of the connector associated with the head.
    /// </param>
    public void Configure(Connector connector, Direction direction, double frequency, double power, double papr, int headPort, string connectorPath)
    {
      this.Configure(connector, direction, frequency, power, papr);
    }

    /// <summary>
    /// Retrieves the external source frequency setting to be used by other components (i.e. PSG, VSA) that
    /// need to know the effective frequency used by the up or down conversion chains prior to reaching target frequency.
    /// </summary>
    /// <param name="connector">
    /// Connector information.
    /// </param>
    /// <param name="direction">
    /// Intended direction.
    /// </param>
    /// <param name="frequency">
    /// Target frequency in hertz.
    /// </param>
    /// <returns>
    /// A double value expression the source frequency in hertz.
    /// </returns>
    public double GetInputFrequency(Connector connector, Direction direction, double frequency)
    {
      if (connector.IsCiu() && connector.Id.ToString().Contains("IF"))
      {
        return this.GetSourceFrequency(this.FindChannel(connector), frequency);
      }

      return frequency;
    }

    /// <summary>
    /// Retrieves the overall gains of the connector to allow other
    /// components calibrate the gain before performing a measurement.
    /// </summary>
    /// <param name="connector">
    /// Connector information.
    /// </param>
    /// <param name="direction">
    /// Intended direction.
    /// </param>
    /// <param name="frequency">
    /// Target frequency in hertz.
    /// </param>
    /// <param name="power">
    /// Target power level
    /// </param>
    /// <returns>
    /// A double value with the total gain.
    /// </returns>
    public double GetGains(Connector connector, Direction direction, double frequency, double power)
    {
      // Resolved before the IF check, so an id the regex rejects throws ArgumentException even on
      // the calibration branch. On the IF branch, Direction.Both throws NotSupportedException.
      var channel = this.FindChannel(connector);
      double result;
      if (connector.IsCiu() && connector.Id.ToString().Contains("IF")) {
        try {
          switch (direction) {
            case Direction.UpConversion:
              result = this.GetTxGains(channel, frequency, power);
              break;
            case Direction.DownConversion:
              result = this.GetRxGains(channel, frequency, power);
              break;
            default:
              throw new NotSupportedException();
          }
        }
        catch (VisaException) {
          // Driver communication errors mark the instrument as failed, then propagate.
          this.OnStateChanged(InstrumentState.ImplicitSubsystemFailure);
          throw;
        }
      }
      else {
        // FindPath returns null when no path has been stored for the channel.
        result = this.calibrationManager.GetCalibrationGain(frequency, this.FindPath(channel, direction));
      }

      return result;
    }

    /// <summary>
    /// Gets a channel card Local Oscillator connection if
    /// the paths were configured to enable and adjust up and down converter paths.
    /// </summary>
    /// <param name="key">
    /// Channel card identifier.
    /// </param>
    /// <returns>
    /// A <see cref="ILoConnection"/> reference.
    /// </returns>
    public ILoConnection GetLoConnection(ChannelCardId key) => this.loConnections[key];

    /// <summary>
    /// Gets the component configuration.
    /// </summary>
    public Ciu Ciu => this.data;

    /// <summary>
    /// Powers on the RRH path of a channel.
    /// </summary>
    /// <param name="ciuChannel">
    /// Channel information.
    /// </param>
    public void PowerOnRrh(CiuChannel ciuChannel)
    {
      // Order: DUT IF off, then bypass (which powers DUT IF briefly and off again), then RRH on.
      this.PowerOff(ciuChannel, ChannelType.DUT_IF);

      this.SetChannelBypass(ciuChannel);
      this.PowerOn(ciuChannel, ChannelType.RRH);
      Logger.Debug("Configuring CIU to control the RRH ...");
    }

    /// <summary>
    /// Powers on the RRH path.
    /// Note that channel cards need to be powered on manually via <see cref="Open"/>. Hardware in this state is assumed to be active.
    /// </summary>
    public void PowerOn()
    {
      foreach (var card in this.data.ChannelCards) {
        this.PowerOn(card.Id, ChannelType.RRH);
      }

      this.OnChannelPowerChanged("(ALL)", true);
    }

    /// <summary>
    /// Powers off the RRH path and switches internal paths back to DUT IF
    /// Note that channel cards need to be powered on manually via <see cref="Open"/>. Hardware in this state is assumed to be active.
    /// </summary>
    public void PowerOff()
    {
      // RRH first, then DUT IF, on every configured card. The notification uses "(ALL)" as the
      // head name.
      this.PowerOff(ChannelType.RRH);

      // Setting back both direct paths
      this.PowerOff(ChannelType.DUT_IF);

      this.OnChannelPowerChanged("(ALL)", false);
    }

    /// <summary>
    /// Opens the CIU connection.
    /// </summary>
    public void Open()
    {
      // This is the code asserted if Open fails. It changes to OperationIncomplete once the first
      // LO card has been initialised.
      var eventCode = TestCode.HardwareInitialized;
      this.OnStateChanged(InstrumentState.Initializing);

      // Bounds only the connect-and-retry phase, 240000 ms; the token goes no further than
      // CreateConnectionCiu.
      var cts = new CancellationTokenSource(240000);
      Logger.Debug($"Connecting to CIU at {this.data.Address} ...");
      string op = "Connecting to CIU";
      try {
        // CIU CONNECTION
        this.CreateConnectionCiu(cts.Token);
        Logger.Info($"Connected to CIU {this.management.Address}, SN: {this.management.Serial}, FW: {this.management.FWRevision}");
        this.data.SerialNumber = this.management.Serial;

        // Clock trigger
        this.management.ConfigureBncTrigger(TriggerDirection.Out);

        // Configuration
        foreach (var card in this.data.ChannelCards) {
          op = $"Configuring: {card}";
          var cardInstance = this.FindChannelCard(card);
          card.SerialNumber = cardInstance.Serial;
          card.HWVersion = $"{cardInstance.HwVersion}.{cardInstance.HwRevision}";
          card.FWVersion = cardInstance.FWRevision;

          var loCard = this.FindLoCard(card.LoSource);
          cardInstance.SetLoOptions(ref loCard);

          // A serial of "0" or "1" turns manual calibration on for that board; any other serial
          // turns it off.
          var isManual = card.SerialNumber == "0" || card.SerialNumber == "1";
          this.calibrationManager.UpdateManualCalibrationUsage(cardInstance.BoardId, isManual);
        }

        // Must follow the SetLoOptions loop. Only driver cards whose LOCard is non-null get an LO
        // connection.
        this.InitializeLoConnections();

        // LOs
        foreach (var loCard in this.data.LoCards) {
          op = $"Configuring: {loCard}";
          EventLogger.SendAssertEventMsg(TestCode.HardwareInitialized, this, loCard.Id, "initialization");
          foreach (var card in this.data.ChannelCards) {
            // Several channel cards can share one LO source. Only the first match tunes it, and an
            // LO with no matching channel card stays untuned.
            if (card.LoSource.Id == loCard.Id && card.LoSource.Channel == loCard.Channel) {
              this.GetLoConnection(new ChannelCardId(card.Id)).Configure(loCard.NominalFrequencyMhz * 1e6);
              break;
            }
          }

          EventLogger.SendDeassertEventMsg(TestCode.HardwareInitialized, this, loCard.Id, "initialization finished");
          eventCode = TestCode.OperationIncomplete;
          var loCardInstance = this.FindLoCard(loCard);

          loCard.SerialNumber = loCardInstance.Serial;
          loCard.FWVersion = loCardInstance.FWRevision;
          if (loCardInstance is ICIUDDSLOSource dds) {
            loCard.HWVersion = dds.HWRevision.ToString();
            loCard.BoardVersion = dds.BoardRevision;
          }
        }

        // Channel cards
        foreach (var card in this.data.ChannelCards) {
          this.ConfigureChannelCard(card);
        }

        // Subscribing comes last, so a failed lookup here still leaves IsConnected false and the
        // state Faulty.
        this.SuscribeEvents();

        // Done
        this.IsConnected = true;
        this.OnStateChanged(InstrumentState.Running);
      }
      catch (InvalidOperationException ex) {
        Logger.Error($"Open Exception generated: {ex}");
        EventLogger.SendDeassertEventMsg(TestCode.Connected, this, MsgOperationFail);
        EventLogger.SendAssertEventMsg(eventCode, this, MsgBlank, "initialization with error");
        this.OnStateChanged(new InstrumentStateChangedEventArgs(InstrumentState.Faulty, op + " Error: Hardware Does Not Match Configuration File"));
      }
      catch (Exception ex) {
        Logger.Error($"Open Exception generated: {ex}");
        EventLogger.SendDeassertEventMsg(TestCode.Connected, this, MsgOperationFail);
        EventLogger.SendAssertEventMsg(eventCode, this, MsgBlank, "initialization with error");
        this.OnStateChanged(new InstrumentStateChangedEventArgs(InstrumentState.Faulty, op + " Error: " + ex.Message));
      }
      finally {
        cts.Dispose();
        cts = null;
      }
    }

    /// <summary>
    /// Closes the CIU connection.
    /// </summary>
    public void Close() => this.Dispose();

    /// <summary>
    /// Dispose all instances created.
    /// </summary>
    public void Dispose() => this.Dispose(true);

    /// <summary>
    /// Returns a <see cref="string"/> that represents the current <see cref="object"/>.
    /// </summary>
    /// <returns>
    /// The <see cref="string"/> that represents the current <see cref="object"/>.
    /// </returns>
    public override string ToString() => $"CIU - {this.data.Address}";

    /// <summary>
    /// Raises the <see cref="StateChanged"/> event.
    /// </summary>
    /// <param name="args">
    /// Event information.
    /// </param>
    protected virtual void OnStateChanged(InstrumentStateChangedEventArgs args)
    {
      Logger.Warning($"{this} has reported new state {args.State}");
      this.StateChanged?.Invoke(this, args);
    }

    /// <summary>
    /// Dispose all instances created.
    /// </summary>
    /// <param name="disposing">
    /// Indicates whether the managed resources shall be dispose.
    /// </param>
    protected virtual void Dispose(bool disposing)
    {
      // The flag is set before cleanup, so a second call does nothing even if the first one threw.
      // RF paths are switched off before the driver is released.
      if (!this.disposed) {
        this.disposed = true;

        // Cleanup RF paths, unless Open never connected
        if (this.management != null) {
          this.PowerOff();
          this.ciuPaths.Clear();

          this.UnsuscribeEvents();
        }

        this.driver?.Dispose();
      }
    }

    private void OnStateChanged(InstrumentState state)
    {
      this.OnStateChanged(new InstrumentStateChangedEventArgs(state));
    }

    private void InitializeLoConnections()
    {
      this.loConnections = new Dictionary<ChannelCardId, ILoConnection>();
      foreach (var card in this.management.ChannelCards.Where(c => c.LOCard != null)) {
        Logger.Debug($"Adding channel card {card.LOCard.Data.Id}, {card.LOCard.Data}");
        // Add throws on a duplicate BoardId.
        this.loConnections.Add(new ChannelCardId(card.BoardId), new LoConnection(card));
      }
    }

    private double GetSourceFrequency(CiuChannel channel, double frequency)
    {
      var channelInstance = this.FindChannel<ICIUDUTIFChannel>(channel);
      var plan = channelInstance.GetFrequencyPlan(frequency);
      // Source frequency is LO minus target: an LO of 10000 MHz and a target of 3.5e9 Hz give
      // 6.5e9 Hz. The result is negative when the target exceeds the LO.
      return plan.LOFrequencyMHz * 1e6 - frequency;
    }

    private CiuChannel FindChannel(Connector connector)
    {
      var match = CiuConnectorRegex.Match(connector.Id.ToString());
      if (!match.Success) {
        throw new ArgumentException($"Target connector ({connector}) is not a valid endpoint for CIU.", nameof(connector));
      }

      // The letter must name a Channel member, and the board must be one of the configured channel
      // cards, because Find returns null otherwise.
      var board = int.Parse(match.Groups[BoardName].Value);
      var channel = (Channel)Enum.Parse(typeof(Channel), match.Groups[ChannelName].Value);

      return this.data.ChannelCards.Find(c => c.Id == board).Channels[channel];
    }

    /// <summary>
    /// Finds the driver channel of the given type for a channel.
    /// </summary>
    /// <typeparam name="T">
    /// Driver channel type.
    /// </typeparam>
    /// <param name="channel">
    /// Channel information.
    /// </param>
    /// <returns>
    /// The driver channel instance.
    /// </returns>
    public T FindChannel<T>(CiuChannel channel) where T : ICIUChannel
      => this.FindChannelCard(channel.Card).Channels.OfType<T>().First(c => c.Id == channel.Channel);

    private ICIUChannelCard FindChannelCard(int card)
      => this.management.ChannelCards.First(c => c.BoardId == card);

    private ICIUChannelCard FindChannelCard(CiuChannel channel)
      => FindChannelCard(channel.Card);

    private ICIUChannelCard FindChannelCard(ChannelCard card)
      => this.management.ChannelCards.First(c => c.BoardId == card.Id);

    private ICIULoCard FindLoCard(LoCard card)
      => this.management.LoCards.First(c => c.Data.Equals(card));

    /// <summary>
    /// UpConversion finds the record whose input is RfIn. Any other direction, Both included, finds
    /// the one whose output is RfOut. The loopback record has both, so it answers either direction.
    /// Returns null when nothing is stored for the channel.
    /// </summary>
    private CiuPath FindPath(CiuChannel channel, Direction direction) => direction == Direction.UpConversion
     ? this.ciuPaths.Find(p => p.Channel.Equals(channel) && p.In.Equals(CiuConnector.RfIn))
     : this.ciuPaths.Find(p => p.Channel.Equals(channel) && p.Out.Equals(CiuConnector.RfOut));

    private void GetPaths(CiuChannel channelData, IFrequencyPlan freqPlan, out CiuPath txPath, out CiuPath rxPath)
    {
      var txOptions = new List<ConnectionOption>(freqPlan.TxPathOptions);

      // Get TX path
      txPath = this.FindPath(channelData, Direction.UpConversion);
      ConsolidateOptions(txPath, txOptions);

      // Get RX path if needed
      if (txPath?.Has(ConnectionOption.BypassedPath) == true) {
        rxPath = null;
      }
      else {
        if (!this.data.ChannelCards.Find(c => c.Id == channelData.Card).DutIF) {
          txPath = Factory.Create(channelData, freqPlan.LOFrequencyMHz, Direction.UpConversion, txOptions);
          rxPath = Factory.Create(channelData, freqPlan.LOFrequencyMHz, Direction.DownConversion, freqPlan.RxPathOptions);
        }
        else {
          // DutIF cards add the TDD switch in both directions and build their paths with
          // CreateDut.
          txOptions.Add(ConnectionOption.UpConvertTdd);
          txPath = Factory.CreateDut(channelData, freqPlan.LOFrequencyMHz, Direction.UpConversion, txOptions);

          var rxOptions = new List<ConnectionOption>(freqPlan.RxPathOptions);
          rxOptions.Add(ConnectionOption.UpConvertTdd);
          rxPath = Factory.CreateDut(channelData, freqPlan.LOFrequencyMHz, Direction.DownConversion, rxOptions);
        }
      }
    }

    /// <summary>
    /// Keeps preselector D only when the current path already has it. A null path, a bypassed path,
    /// or one without a preselector gets E. The option is appended to the plan's TX options.
    /// </summary>
    private static void ConsolidateOptions(CiuPath path, List<ConnectionOption> options)
    {
      if (path != null && !path.Has(ConnectionOption.BypassedPath)) {
        if (path.Has(ConnectionOption.Preselector1_8GHzlD)) {
          options.Add(ConnectionOption.Preselector1_8GHzlD);
        }
        else if (path.Has(ConnectionOption.Preselector1_8GHzlE)) {
          options.Add(ConnectionOption.Preselector1_8GHzlE);
        }
        else {
          options.Add(ConnectionOption.Preselector1_8GHzlE);
        }
      }
      else {
        options.Add(ConnectionOption.Preselector1_8GHzlE);
      }
    }

    private void ConfigureRFPaths(CiuChannel channelData, CiuPath txPath, CiuPath rxPath)
    {
      if (txPath == null) {
        throw new ArgumentNullException("txPath", "Tx path is equal to null.");
      }

      if (rxPath != null && !txPath.Channel.Equals(rxPath.Channel)) {
        throw new ArgumentException($"Tx path channel {txPath.Channel} is not equal to Rx path channel [{rxPath.Channel}].");
      }

      var dutIFChannel = this.FindChannel<ICIUDUTIFChannel>(channelData);
      if (!dutIFChannel.PowerApplied) {
        dutIFChannel.PowerUp();
      }

      // Assuming paths not changed since last config
      var configuredSelection = this.FindPath(channelData, Direction.UpConversion);
      // Only the TX path is compared. An equal TX record skips the hardware update, and a missing
      // record forces one.
      if (configuredSelection == null || !configuredSelection.Equals(txPath)) {
        this.ConfigurePaths(dutIFChannel, txPath, rxPath);
      }
    }

    private void ConfigurePaths(ICIUDUTIFChannel dutIFChannel, CiuPath txPath, CiuPath rxPath)
    {
      // RF paths are always turned off as configuration may involve an option change
      dutIFChannel.ConfigureRFPaths(false);

      // 50ms (specs) + ~100ms (characterization)
      Thread.Sleep(150);

      // The channel's stored records are dropped before the new ones are set, so ciuPaths holds at
      // most one TX and one RX record per channel. The new records stay even if switching on fails
      // below.
      this.RemovePath(dutIFChannel);
      if (txPath != null) {
        this.ConfigurePath(dutIFChannel, txPath);
      }

      if (rxPath != null) {
        this.ConfigurePath(dutIFChannel, rxPath);
      }

      // Turning paths ON
      try {
        dutIFChannel.ConfigureRFPaths(true);

        // The BNC trigger is armed only for converted paths on DutIF cards; direct and loopback
        // paths skip it.
        if (txPath != null &&
            !txPath.Has(ConnectionOption.UpConvertDirect) &&
            !txPath.Has(ConnectionOption.BypassedPath)) {
          if (this.data.ChannelCards.Find(c => c.Id == dutIFChannel.ParentChannelCard.BoardId).DutIF) {
            dutIFChannel.ConfigureBncTrigger();
          }
        }
      }
      catch (CIUVoltageException ex) {
        // Failure, turning paths OFF
        dutIFChannel.ConfigureRFPaths(false);
        // A low voltage is reported as Faulty and asserted, not rethrown, so the caller carries on
        // with the paths switched off.
        var message = $"Channel {dutIFChannel.Id} :: Detected value <{ex.DetectedVoltage}> is below expected <{ex.ExpectedVoltage}> in {ex.Measurement}.";
        this.OnStateChanged(new InstrumentStateChangedEventArgs(InstrumentState.Faulty, message));
        EventLogger.SendAssertEventMsg(TestCode.OperationIncomplete, this, dutIFChannel.ParentChannelCard.BoardId, message);
        Logger.Error(message);
      }
    }

    private void ConfigurePath(ICIUDUTIFChannel channel, CiuPath path)
    {
      channel.SetRFPath(path);
      this.ciuPaths.Add(path);
    }

    private void RemovePath(ICIUDUTIFChannel channel)
    {
      // Matches on board and channel only, so both the TX and RX records of the channel are
      // removed.
      this.ciuPaths.RemoveAll(p => p.Channel.Card == channel.ParentChannelCard.BoardId && p.Channel.Channel == channel.Id);
    }

    /// <summary>
    /// Calculates the gain for up converter path
    /// </summary>
    public double GetTxGains(CiuChannel channel, double frequency, double power)
    {
      // Works on a clone, so the calibration manager's changes reach the stored path only through
      // UpdatePathOptions, which keeps exclusive filter pairs consistent. Configure must have
      // stored an up path first.
      var selection = this.FindPath(channel, Direction.UpConversion).Clone();

      var card = this.FindChannelCard(channel.Card);
      var cardInstance = this.FindChannel<ICIUDUTIFChannel>(channel);

      var gain = this.calibrationManager.AdjustUpConverterPath(frequency, power, cardInstance, selection);
      if (!selection.Equals(this.FindPath(channel, Direction.UpConversion))) {
        this.UpdatePathOptions(this.FindPath(channel, Direction.UpConversion), selection.Options);
      }

      this.MeasureUpConversionSignal(card, cardInstance);

      // Power minus the adjusted value: power -10 with 25 from the calibration manager gives -35.
      // The RX side returns its value as is.
      return power - gain;
    }

    /// <summary>
    /// Calculates the gain for down converter path
    /// </summary>
    public double GetRxGains(CiuChannel channel, double frequency, double power)
    {
      var selection = this.FindPath(channel, Direction.DownConversion);

      var card = this.FindChannelCard(channel.Card);
      var cardInstance = this.FindChannel<ICIUDUTIFChannel>(channel);

      var gain = this.calibrationManager.AdjustDownConverterPath(frequency, power, cardInstance, selection);

      this.MeasureDownConversionSignal(card, cardInstance);

      return gain;
    }

    private void UpdatePathOptions(CiuPath path, ConnectionOption[] options)
    {
      if (path == null) {
        throw new ArgumentNullException(nameof(path), "CIU RF path information is equal to null.");
      }

      if (options == null) {
        throw new ArgumentNullException(nameof(options), "Path connection options information is equal to null.");
      }

      // Options are only ever added, and those already present stay. Adding one member of an
      // exclusive pair first removes its partner. The pairs are preselector D/E, 26.5 GHz
      // lowpass/bypass, 2.8 GHz lowpass/bypass and the rear amp/att paths.
      foreach (var option in options) {
        if (!path.Has(option)) {
          // Ensuring Psensor configuration is not cached
          if (option == ConnectionOption.Preselector1_8GHzlD) {
            path.Remove(ConnectionOption.Preselector1_8GHzlE);
          }
          else if (option == ConnectionOption.Preselector1_8GHzlE) {
            path.Remove(ConnectionOption.Preselector1_8GHzlD);
          }
          else if (option == ConnectionOption.Lowpass26_5GHz) {
            path.Remove(ConnectionOption.Bypass26_5GHz);
          }
          else if (option == ConnectionOption.Bypass26_5GHz) {
            path.Remove(ConnectionOption.Lowpass26_5GHz);
          }
          else if (option == ConnectionOption.Lowpass2_8GHz) {
            path.Remove(ConnectionOption.Bypass2_8GHz);
          }
          else if (option == ConnectionOption.Bypass2_8GHz) {
            path.Remove(ConnectionOption.Lowpass2_8GHz);
          }
          else if (option == ConnectionOption.DUTIFRearAmpPath) {
            path.Remove(ConnectionOption.DUTIFRearAttPath);
          }
          else if (option == ConnectionOption.DUTIFRearAttPath) {
            path.Remove(ConnectionOption.DUTIFRearAmpPath);
          }

          path.Add(option);
        }
      }

      Logger.Debug($"RF path info updated: {path}");
    }

    private void PowerOn(int card, ChannelType type)
    {
      foreach (var channel in
        this.data.ChannelCards.Find(c => c.Id == card).Channels) {
        this.PowerOn(channel, type);
      }
    }
    private void PowerOn(CiuChannel channel, ChannelType channelType)
    {
      var cardInstance = this.FindChannelCard(channel);

      // Ensuring the target path is supported and the source path is turned off
      var targetChannelType = ChannelInterfaceType.RfPathIF;
      var currentChannelType = ChannelType.RRH;
      if (channelType == ChannelType.RRH) {
        targetChannelType = ChannelInterfaceType.RemoteRadio;
        currentChannelType = ChannelType.DUT_IF;
      }

      this.PowerOff(channel.Card, currentChannelType);

      // Channel supports only two interface types: DUTIF and RRH
      var selectedChannels = cardInstance.Channels.Where(c => c.Type == targetChannelType && c.Id == channel.Channel);
      foreach (var ch in selectedChannels) {
        // Perform power up is required and configure path if needed
        if (!ch.PowerApplied) {
          Logger.Debug($"Powering up {channel} {channelType}");
          ch.PowerUp();

          if (targetChannelType == ChannelInterfaceType.RemoteRadio) {
            // Set trigger LO Source Attenuator values before switching to PSG + RRH
            cardInstance.ConfigureLOAttenuators(5, 0);

            Logger.Debug($"Configuring RRH duplex trigger for {channel} ...");
            cardInstance.ConfigureAmplitudeTrigger(ch as ICIURRHChannel);
          }
        }

        // RF paths are enabled even on a channel that was already powered.
        if (!ch.RFPathsEnabled) {
          try {
            Logger.Debug($"Enabling RF paths for {channel.Card} {channelType}");
            ch.ConfigureRFPaths(true);
          }
          catch (CIUVoltageException ex) {
            // Failure, turning paths OFF
            ch.ConfigureRFPaths(false);
            var message = $"Channel {ch.Id} :: Detected value <{ex.DetectedVoltage}> is below expected <{ex.ExpectedVoltage}> in {ex.Measurement}.";
            this.OnStateChanged(new InstrumentStateChangedEventArgs(InstrumentState.Faulty, message));
            EventLogger.SendAssertEventMsg(TestCode.OperationIncomplete, this, ch.ParentChannelCard.BoardId, message);
            Logger.Error(message);
          }
        }
      }
    }

    private void PowerOff(ChannelType type)
    {
      foreach (var card in this.data.ChannelCards) {
        this.PowerOff(card.Id, type);
      }
    }

    private void PowerOff(int card, ChannelType type)
    {
      foreach (var channel in
          this.data.ChannelCards.Find(c => c.Id == card).Channels) {
        this.PowerOff(channel, type);
      }
    }

    /// <summary>
    /// Turns off RF paths, power: RRH or DUTIF paths.
    /// <param name="channel">Channel information</param>
    /// <param name="channelType">Channel type. Either DUTIF or RRH</param>
    /// </summary>
    private void PowerOff(CiuChannel channel, ChannelType channelType)
    {
      // Ensuring the target path is supported and the source path is turned off
      var targetChannelType = channelType == ChannelType.RRH
        ? ChannelInterfaceType.RemoteRadio
        : ChannelInterfaceType.RfPathIF;

      // Channel supports only two interface types: DUTIF and RRH
      var selectedChannels = this.FindChannelCard(channel).Channels.Where(c => c.Type == targetChannelType && c.Id == channel.Channel);
      foreach (var ch in selectedChannels) {
        if (ch.RFPathsEnabled) {
          Logger.Debug($"Disabling RF paths for channel card [{channel.Card}] {channelType} channel {channel.Channel}");
          ch.ConfigureRFPaths(false);
          // Allows 150 ms for the paths to settle before power-down, the same delay ConfigurePaths
          // uses.
          Thread.Sleep(150);
        }

        if (ch.PowerApplied) {
          Logger.Debug($"Powering down channel card [{channel.Card}] {channelType} channel {channel.Channel}");
          ch.PowerDown();
        }
      }
    }

    /// <summary>
    /// Sets all channel cards to direct RF path
    /// </summary>
    private void SetBypass()
    {
      foreach (var card in this.data.ChannelCards) {
        if (this.FindChannelCard(card.Id) != null) {
          foreach (var channel in card.Channels) {
            this.SetChannelBypass(channel);
          }
        }
      }
    }

    /// <summary>
    /// Sets a channel card direct RF path.
    /// </summary>
    /// <param name="channel">
    /// Channel information.
    /// </param>
    private void SetChannelBypass(CiuChannel channel)
    {
      var txPath = this.FindPath(channel, Direction.UpConversion);
      // A stored up path with UpConvertDirect means the bypass is in place, so the hardware is not
      // touched again.
      if (txPath != null && txPath.Has(ConnectionOption.UpConvertDirect)) {
        Logger.Debug($"{channel} already set to bypass ...");
        return;
      }

      Logger.Debug($"Setting {channel} to bypass ...");

      var cardInstance = this.FindChannel<ICIUDUTIFChannel>(channel);
      // The 8 GHz plan only supplies the LO frequency recorded in the path records.
      var freqPlan = cardInstance.GetFrequencyPlan(8e9);

      var pathTx = Factory.Create(channel, freqPlan.LOFrequencyMHz, Direction.UpConversion, new[] { ConnectionOption.UpConvertDirect });
      var pathRx = Factory.Create(channel, freqPlan.LOFrequencyMHz, Direction.DownConversion, new[] { ConnectionOption.UpConvertDirect });

      this.ConfigureRFPaths(channel, pathTx, pathRx);

      // These writes run while ConfigureRFPaths above still has the channel powered, before the
      // PowerOff below.
      if (cardInstance.IFDaughterBoardFitted) {
        // Up Converter
        // Re init just to prevent undesired payload
        cardInstance.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterPostAtten, 31.75, AttenuationQuantity.Internal);
        cardInstance.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterAtten2, 0, AttenuationQuantity.External);
        cardInstance.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterAtten1, 0, AttenuationQuantity.External);

        // Down Converter
        // Re init just to prevent undesired payload
        cardInstance.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterAtten2, 0, AttenuationQuantity.External);
        cardInstance.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterAtten1, 0, AttenuationQuantity.External);
        cardInstance.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterAtten0, 0, AttenuationQuantity.External);
        cardInstance.ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterPostAtten, 31.75, AttenuationQuantity.Internal);
      }

      // The bypass records stay in ciuPaths while the DUT IF channel is left unpowered, so the
      // next Configure does a full path setup.
      this.PowerOff(channel, ChannelType.DUT_IF);
    }

    private void ConfigureChannelCard(ChannelCard card)
    {
      // Card must be powered on before configuring the RRH
      var cardInstance = this.FindChannelCard(card);
      Logger.Debug($"Configuring channel card [{cardInstance.BoardId}], SN: {cardInstance.Serial}, FW: {cardInstance.FWRevision}, HW: {cardInstance.HwVersion};{cardInstance.HwRevision}, FPGA: {cardInstance.FpgaVersion}");

      // Tailored for E7770 needs
      EventLogger.SendAssertEventMsg(TestCode.OperationIncomplete, this, cardInstance.BoardId, "initialization");

      // Order: BNC triggers, then bypass on every channel (which leaves DUT IF off), then RRH
      // power, then calibration files.
      cardInstance.ConfigureBncTriggers();
      foreach (var channel in card.Channels) {
        this.SetChannelBypass(channel);
      }

      EventLogger.SendDeassertEventMsg(TestCode.OperationIncomplete, this, cardInstance.BoardId, "initialization finished");

      // Turn RRH channel on (don't modify DUTIF_TO_RRH_SUPPLY)
      this.PowerOn(card.Id, ChannelType.RRH);

      // Calibration files update
      this.calibrationManager.UpdateCalibrationFiles(cardInstance);
    }

    private void CreateConnectionCiu(CancellationToken cancellationToken)
    {
      var rebootOnFirstError = true;
      var connected = false;
      // The loop ends only on success or when the token expires. The first failure triggers a
      // reboot and a retry. Every later failure reports ImplicitSubsystemFailure and retries at
      // once, so Open's 240000 ms token is the only bound. Cancellation is checked only between
      // attempts.
      while (!connected) {
        if (cancellationToken.IsCancellationRequested) {
          EventLogger.SendAssertEventMsg(TestCode.Connected, this, MsgOperationFail);
          cancellationToken.ThrowIfCancellationRequested();
        }

        try {
          Logger.Debug("Connecting to CIU driver ...");
          this.driver = Factory.GetInstance($"{this.data.Address}_RF_Manager");
          this.management = this.driver.CreateInstance(this.data.Address);
          EventLogger.SendDeassertEventMsg(TestCode.DevNotFound, this, "Unable to connect. Verify instrument is Power ON");
          Logger.Debug($"Enumerating hardware components for CIU at {this.data.Address} ...");
          this.management.EnumerateHardware();
          this.CheckCiuHardware();
          EventLogger.SendAssertEventMsg(TestCode.Connected, this, MsgOperationOk);
          connected = true;
        }
        catch (Exception ex) {
          // Reboot disposes and nulls driver and management, so the next attempt rebuilds both.
          if (rebootOnFirstError) {
            rebootOnFirstError = false;
            if (ex is CIUFWMismatchException) {
              Logger.Warning(ex.Message);
              this.Reboot();
            }

            Logger.Warning(ex.Message);
            this.Reboot();
          }
          else {
            var message = $"Error opening CIU due to lack of communication with the hardware:{ex}";
            this.OnStateChanged(new InstrumentStateChangedEventArgs(InstrumentState.ImplicitSubsystemFailure, message));
            Logger.Warning(message);
            this.CleanupCiuInstance();
          }
        }
      }
    }

    private void CheckCiuHardware()
    {
      // Comparing found against configured
      bool availableChannels = this.management.ChannelCards != null && this.management.ChannelCards.Length > 0;
      bool configuredChannels = this.data.ChannelCards.Count > 0;
      bool availableLos = this.management.LoCards != null && this.management.LoCards.Length > 0;
      bool configuredLos = this.data.LoCards.Count > 0;

      // Missing cards are only reported here, never thrown, so the connection still counts as
      // made. A later card lookup in Open then fails and ends initialisation.
      if (configuredChannels && !availableChannels) {
        this.NotifyFaulty(
          $"The CIU has not any available channel card whereas the system configuration requires {this.data.ChannelCards.Count} channel card(s).");
      }

      if (configuredLos && !availableLos) {
        this.NotifyFaulty(
          $"The CIU has not any available LO card whereas the system configuration requires {this.data.LoCards.Count} LO card(s).");
      }
    }

    private void NotifyFaulty(string message)
    {
      Logger.Error(message);
      EventLogger.SendAssertEventMsg(TestCode.DevNotFound, this, message);
      this.OnStateChanged(new InstrumentStateChangedEventArgs(InstrumentState.Faulty, message));
    }

    private void Reboot()
    {
      EventLogger.SendAssertEventMsg(TestCode.ImplicitSubsystemFailure, this, MsgOperationStart);
      try {
        if (this.management != null) {
          Logger.Info("CIU manager is rebooting the unit ...");
          // Prefers the management session and falls back to the driver by address. With neither
          // available, only a warning is logged.
          this.management.ForceUnitReboot(false, 65535);
        }
        else if (this.driver != null) {
          Logger.Info("CIU driver is rebooting the unit ...");
          this.driver.ForceUnitReboot(this.data.Address, 65535);
        }
        else {
          Logger.Warning("CIU reboot cannot be performed due to lack of communication with the hardware");
        }

        EventLogger.SendDeassertEventMsg(TestCode.ImplicitSubsystemFailure, this, MsgOperationOk);
      }
      catch (Exception e) {
        Logger.Error(e.ToString());
        EventLogger.SendDeassertEventMsg(TestCode.ImplicitSubsystemFailure, this, MsgOperationFail);
      }
      finally {
        // Runs even when the reboot failed, so the next attempt starts without old sessions and
        // the driver logs are copied aside first.
        this.CleanupCiuInstance();
        this.SavePreviousCiuLog($"CIU_{this.data.Address}_RF_Manager*");
      }
    }

    private void SavePreviousCiuLog(string file)
    {
      var logPath = string.Empty;
      foreach (var currentFile in Directory.GetFiles(CiuLogFolder, file)) {
        if (string.IsNullOrEmpty(logPath)) {
          // Setup only once
          logPath = Path.Combine(Path.GetDirectoryName(currentFile), "InstrumentServices");
          if (!Directory.Exists(logPath)) {
            Directory.CreateDirectory(logPath);
          }
        }

        var savedFile = Path.Combine(logPath, Path.GetFileName(currentFile));
        File.Copy(currentFile, savedFile, true);
      }

      if (Directory.Exists(logPath)) {
        // Keeps the 10 newest copies by last write time and deletes the rest. Copies with the same
        // name are overwritten above.
        var files = new DirectoryInfo(logPath).GetFiles(file).OrderByDescending(x => x.LastWriteTime).Skip(10);
        foreach (var oldFile in files) {
          oldFile.Delete();
        }
      }
    }

    private void CleanupCiuInstance()
    {
      try {
        // Closing sessions.
        this.management?.Dispose();

        if (this.driver != null) {
          if (this.management != null) {
            this.driver.RemoveInstance(this.management);
          }

          this.driver.Dispose();
        }
      }
      catch (Exception e) {
        Logger.Error(e.ToString());
      }
      finally {
        // Nulled even when disposal throws, so a later attempt never reuses a half-closed session.
        this.driver = null;
        this.management = null;
      }
    }

    /// <summary>
    /// Must mirror UnsuscribeEvents. Every configured channel needs an RRH channel in the driver,
    /// or First throws.
    /// </summary>
    private void SuscribeEvents()
    {
      foreach (var card in this.data.LoCards) {
        this.FindLoCard(card).ClockStatusChanged += this.LOCard_ClockStatusChanged;
      }

      foreach (var card in this.data.ChannelCards) {
        this.FindChannelCard(card).ClockStatusChanged += this.ChannelCard_ClockStatusChanged;
        foreach (var channel in card.Channels) {
          this.FindChannel<ICIURRHChannel>(channel).HotSwap += this.RemoteRadioHead_HotSwapped;
        }
      }

      this.management.TemperatureAlert += this.CiuManager_TemperatureAlert;
      this.management.FanAlert += this.CiuManager_FanAlert;
    }

    private void UnsuscribeEvents()
    {
      foreach (var card in this.data.LoCards) {
        this.FindLoCard(card).ClockStatusChanged -= this.LOCard_ClockStatusChanged;
      }

      foreach (var card in this.data.ChannelCards) {
        this.FindChannelCard(card).ClockStatusChanged -= this.ChannelCard_ClockStatusChanged;
        foreach (var channel in card.Channels) {
          this.FindChannel<ICIURRHChannel>(channel).HotSwap -= this.RemoteRadioHead_HotSwapped;
        }
      }

      this.management.TemperatureAlert -= this.CiuManager_TemperatureAlert;
      this.management.FanAlert -= this.CiuManager_FanAlert;
    }

    private void LOCard_ClockStatusChanged(object sender, LOClockStatusArgs e)
    {
    }

    private void ChannelCard_ClockStatusChanged(object sender, EventArgs e)
    {
    }

    private void RemoteRadioHead_HotSwapped(object sender, CIUHotSwapEventArgs e)
    {
      var channel = sender as ICIUChannel;
      // Forwards the sending driver channel's board id, channel id and swap flag.
      this.RrhHotSwapped?.Invoke(this, new RemoteRadioHeadHotSwapEventArgs(channel.ParentChannelCard.BoardId, channel.Id, e.Swapped));
    }

    private void CiuManager_TemperatureAlert(object sender, EventArgs e)
    {
      this.TemperatureAlert?.Invoke(this, EventArgs.Empty);
    }

    private void CiuManager_FanAlert(object sender, EventArgs e)
    {
      this.FanAlert?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Event notification for channel power changed events.
    /// </summary>
    protected void OnChannelPowerChanged(string headName, bool state) => this.OnChannelPowerChanged(new RemoteRadioChannelPowerChanged(headName, state));

    /// <summary>
    /// Event notification for channel power changed events.
    /// </summary>
    protected virtual void OnChannelPowerChanged(RemoteRadioChannelPowerChanged args)
    {
      if (args.On) {
        Logger.Debug("Remote Radio Head " + args.HeadName + " powered on event fired ...");
      }
      else {
        Logger.Debug("Remote Radio Head " + args.HeadName + " powered off event fired ...");
      }

      this.RrhChannelPowerChanged?.Invoke(this, args);
    }

    private void MeasureUpConversionSignal(ICIUChannelCard card, ICIUDUTIFChannel channel)
    {
      if (card == null) {
        throw new ArgumentNullException(nameof(card), "CIU channel card instance is null.");
      }

      if (channel == null) {
        throw new ArgumentNullException(ChannelName, "CIU DUT IF channel instance is null.");
      }

      // Check the IF connector floating voltage and read the FPGA abus detected power
      double value;
      channel.QueryABUSADC(ABUSMeasurements.NormalizedSignalPower, out value);
      Logger.Debug($"Channel {channel.Id} :: {ABUSMeasurements.NormalizedSignalPower} <{value}> {AttenuationQuantity.External}");

      // A reading below 3.26 is reported as Faulty and asserted but not thrown, so the gain is
      // still returned to the caller.
      if (value < 3.26) {
        var message = $"Channel {channel.Id} :: Incorrect value <{value:F3}> {AttenuationQuantity.External} in {ABUSMeasurements.NormalizedSignalPower}.";
        this.OnStateChanged(new InstrumentStateChangedEventArgs(InstrumentState.Faulty, message));
        EventLogger.SendAssertEventMsg(TestCode.OperationIncomplete, this, channel.ParentChannelCard.BoardId, message);
        Logger.Error(message);
      }

      // Read attenuator value while verifying there isn't off-scale detected voltage
      channel.QueryUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterPostAtten, out value, AttenuationQuantity.Detected);
      Logger.Debug($"{UpDownPowerGainControl.UpConverterPostAtten} <{value}> {AttenuationQuantity.Internal}");

      // IF downconv power post switch without Gain-Flatness
      channel.QueryABUSADC(ABUSMeasurements.PhaseNoiseIfLow, out value);
      Logger.Debug($"IF signal level prior up conversion ({ABUSMeasurements.PhaseNoiseIfLow}) {value} Volts");

      // Read attenuator values
      channel.QueryUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterAtten2, out value, AttenuationQuantity.Detected);
      Logger.Debug($"{UpDownPowerGainControl.UpConverterAtten2} <{value}> {AttenuationQuantity.External}");

      channel.QueryUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.UpConverterAtten1, out value, AttenuationQuantity.Detected);
      Logger.Debug($"{UpDownPowerGainControl.UpConverterAtten1} <{value}> {AttenuationQuantity.External}");
    }

    private void MeasureDownConversionSignal(ICIUChannelCard card, ICIUDUTIFChannel channel)
    {
      if (card == null) {
        throw new ArgumentNullException(nameof(card), "CIU channel card instance is null.");
      }

      if (channel == null) {
        throw new ArgumentNullException(ChannelName, "CIU DUT IF channel instance is null.");
      }

      Logger.Debug($"Measuring IF signal for Down-Converter path in channel card [{card.BoardId}] channel {channel.Id} ...");

      // Read attenuator value while verifying there isn't off-scale detected voltage
      double value;
      channel.QueryUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterAtten2, out value, AttenuationQuantity.Detected);
      Logger.Debug($"{UpDownPowerGainControl.DownConverterAtten2} <{value}> {AttenuationQuantity.External}");

      channel.QueryUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterAtten1, out value, AttenuationQuantity.Detected);
      Logger.Debug($"{UpDownPowerGainControl.DownConverterAtten1} <{value}> {AttenuationQuantity.External}");

      // Read attenuator value while verifying there isn't off-scale detected voltage
      channel.QueryUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterAtten0, out value, AttenuationQuantity.Detected);
      Logger.Debug($"{UpDownPowerGainControl.DownConverterAtten0} <{value}> {AttenuationQuantity.External}");

      // IF downconv power pre-switch without Gain-Flatness - log only
      channel.QueryABUSADC(ABUSMeasurements.IfDetectorLow, out value);
      Logger.Debug($"IF signal level prior down conversion ({ABUSMeasurements.IfDetectorLow}) {value} Volts");

      // Read attenuator value while verifying there isn't off-scale detected voltage
      channel.QueryUpDownConverterPowerGainAdjustment(UpDownPowerGainControl.DownConverterPostAtten, out value, AttenuationQuantity.Detected);
      Logger.Debug($"{UpDownPowerGainControl.DownConverterPostAtten} <{value}> {AttenuationQuantity.Internal}");
    }

    #region ICiuComponent Implementation

    /// <summary>
    /// Get the Power detector target measurement from calibration
    /// </summary>
    /// <param name="connector">Connector information</param>
    /// <param name="direction">Indicates the signal flow direction.</param>
    /// <param name="frequency">Test frequency setting.</param>
    /// <returns>The cable alignment reference power.</returns>
    public double GetTargetPowerDetectorCal(Connector connector, Direction direction, double frequency)
    {
      return this.GetInternalCableAlignData(connector, frequency, direction).CableAlignmentRefPower;
    }

    /// <summary>
    /// Get the Detector target level from calibration
    /// </summary>
    /// <param name="connector">Connector information</param>
    /// <param name="direction">Indicates the signal flow direction.</param>
    /// <param name="frequency">Test frequency setting.</param>
    /// <returns>The cable alignment target level.</returns>
    public double GetDetectorTargetLevel(Connector connector, Direction direction, double frequency)
    {
      return this.GetInternalCableAlignData(connector, frequency, direction).CableAlignmentTarget;
    }

    /// <summary>
    /// This function is used to get Internal Loopback Path Gain
    /// </summary>
    /// <param name="connector">Connector information</param>
    /// <param name="frequency">Test frequency setting.</param>
    /// <returns>The cable alignment path gain.</returns>
    public double GetInternalLoopbackPathGain(Connector connector, double frequency)
    {
      // Looked up with DownConversion. When the loopback is stored, this finds the same record as
      // UpConversion.
      return this.GetInternalCableAlignData(connector, frequency, Direction.DownConversion).CableAlignmentPathGain;
    }

    /// <summary>
    /// This function is used to set/clear the downconversion test path.
    /// </summary>
    /// <param name="connector">Connector information</param>
    /// <param name="status">State of the Loopback path. Yes, enable the path; No, disable the path</param>
    public void SetLoopbackInternalPath(Connector connector, bool status)
    {
      var channel = this.FindChannel(connector);
      var cardInstance = this.FindChannel<ICIUDUTIFChannel>(channel);

      if (!cardInstance.IFDaughterBoardFitted) {
        throw new InvalidOperationException("The CIU input signal level cannot be measure without having the IF daughter board fitted.");
      }

      if (status) {
        var path = this.FindPath(channel, Direction.UpConversion);
        // Nothing is done when the loopback is already stored. Otherwise the channel's records are
        // dropped and RRH power goes off on every card, not only this one.
        if (path == null || (path != null && !path.Options.Contains(ConnectionOption.BypassedPath))) {
          // Turn off RRH and remove any paths to the UUT IF path
          this.RemovePath(cardInstance);
          this.PowerOff(ChannelType.RRH);

          var loFreq = this.GetLocalOscillatorFrequency(channel, 8e9);
          // With input RfIn and output RfOut, this record is found by FindPath for both
          // directions. The 8 GHz plan only supplies its LO frequency.
          path = new CiuPath(channel, loFreq, CiuConnector.RfIn /* Tx src */, CiuConnector.RfOut /* Rx tgt */, new ConnectionOption[] { ConnectionOption.BypassedPath });

          Logger.Debug($"Setting internal loopback path in channel card [{channel.Card}] channel {channel.Channel} ...");
          this.ConfigureRFPaths(channel, path, null);
        }
      }
      else {
        // Clearing the loopback restores the direct bypass and leaves the DUT IF channel
        // unpowered.
        this.SetChannelBypass(channel);
      }
    }

    /// <summary>
    /// This function is used to measure the input signal at the receiver chain.
    /// </summary>
    /// <param name="connector">Connector information</param>
    /// <param name="frequency">Test frequency setting.</param>
    /// <returns>The loopback detector measurement.</returns>
    public double MeasureInputLevel(Connector connector, double frequency)
    {
      var channel = this.FindChannel(connector);
      var cardInstance = this.FindChannel<ICIUDUTIFChannel>(channel);

      // Apply the frequency dependant loopback detector temp compensation value
      if (!cardInstance.IFDaughterBoardFitted) {
        throw new InvalidOperationException("The CIU input signal level cannot be measure without having the IF daughter board fitted.");
      }

      int value;
      // Upper bounds are inclusive: exactly 900 MHz uses 10000, 3.6 GHz uses 8000 and 5.8 GHz uses
      // 500. Anything above 5.8 GHz throws.
      if (frequency <= 900e6) {
        value = 10000;
      }
      else if (frequency <= 3600e6) {
        value = 8000;
      }
      else if (frequency <= 5800e6) {
        value = 500;
      }
      else {
        throw new ArgumentOutOfRangeException(nameof(frequency), $"Detector target measurement frequency {frequency} Hz is out of valid range.");
      }

      Logger.Debug($"Applying loopback detector temperature compensation to {value} ohms ...");
      cardInstance.ApplyLoopbackDetectorTempCompensation(value);

      double outAdc;
      cardInstance.QueryABUSADC(ABUSMeasurements.LoopbackPowerAdc, out outAdc);
      Logger.Info($"{ABUSMeasurements.LoopbackPowerAdc} detector measurement {outAdc}");

      return outAdc;
    }

    /// <summary>
    /// This function is used to set the Manual Calibration usage flag.
    /// </summary>
    /// <param name="connector">Connector information</param>
    /// <param name="manualCal">If TRUE, factory calibration values will not be uploaded to the FPGA instead a set of safe/default values will be loaded.</param>
    public void SetManualCalibrationUsage(Connector connector, bool manualCal)
    {
      // Convert.ToUInt32 throws OverflowException for a negative board number.
      this.calibrationManager.UpdateManualCalibrationUsage(Convert.ToUInt32(this.FindChannel(connector).Card), manualCal);
    }

    /// <summary>
    /// This function is used to get the Manual Calibration usage flag.
    /// </summary>
    /// <param name="connector">Connector information</param>
    /// <returns>If TRUE, factory calibration values will not be uploaded to the FPGA instead a set of safe/default values will be loaded.</returns>
    public bool GetManualCalibrationUsage(Connector connector)
    {
      return this.calibrationManager.UseManualCalibrationData(Convert.ToUInt32(this.FindChannel(connector).Card));
    }

    private uint GetLocalOscillatorFrequency(CiuChannel channel, double frequency)
    {
      var cardInstance = this.FindChannelCard(channel);
      if (cardInstance == null) {
        return 0;
      }

      var channelInstance = this.FindChannel<ICIUDUTIFChannel>(channel);
      return channelInstance.GetFrequencyPlan(frequency).LOFrequencyMHz;
    }

    private E7770CompensatorResult GetInternalCableAlignData(Connector connector, double frequency, Direction direction)
    {
      var channel = this.FindChannel(connector);
      var channelInstance = this.FindChannel<ICIUDUTIFChannel>(channel);

      return this.calibrationManager.GetInternalCableAlignData(channelInstance, this.FindPath(channel, direction), frequency);
    }

    #endregion ICiuComponent Implementation
  }
}
