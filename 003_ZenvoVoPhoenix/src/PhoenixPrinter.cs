using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using ZenvoVo.Core.Logging;
using ZenvoVo.Core.Format;
using ZenvoVo.Phoenix.Internal;
using ZenvoVo.Phoenix.Flashing;
using ZenvoVo.Phoenix.GamingTicket;
using ZenvoVo.IO;
using ZenvoVo.IO.UART;
using ZenvoVo.IO.SerialDevice;
using ZenvoVo.Imaging;

namespace ZenvoVo.Phoenix
{
    /// <summary>
    /// General interface to a Phoenix printer.  
    /// 
    /// Some long running operations (i.e. <see cref="WriteBitmapAsync(IProgressMonitor,string[])"/>)
    /// mark the printer as locked while they run.
    /// </summary>
    public class PhoenixPrinter : BasePrinter
    {
        #region Logging Interface
        
        private static readonly ILog Log = LogProvider.For<PhoenixPrinter>();

        /// <summary>
        /// An 80 ms per-1K flash time is used as WorstCaseDelay, which several option commands pass
        /// as their read delay.
        /// </summary>
        private const int Mcf51Je256_1KFlashTimeMs = 80;
        #endregion

        #region Task-Based (i.e. Asynchronous) interface

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <returns>The model.</returns>
        public Task<PhoenixModels> GetModelAsync() => Task.Factory.StartNew(GetModel);

        /// <summary>
        /// Gets the firmware information.
        /// </summary>
        /// <returns>The firmware information.</returns>
        public Task<FirmwareInformation> ReadFirmwareInfoAsync() => Task.Factory.StartNew(ReadFirmwareInfo);

        /// <summary>
        /// Writes the ticket setup.
        /// </summary>
        /// <returns>The ticket setup.</returns>
        /// <param name="model">Model.</param>
        public Task<ReturnCode> WriteTicketSetupAsync(GamingTicketModel model) =>
            Task.Factory.StartNew(() => WriteTicketSetup(model));

        /// <summary>
        /// Reads the ticket setup.
        /// </summary>
        /// <returns>The ticket setup.</returns>
        /// <param name="type">Type.</param>
        public Task<GamingTicketModel> ReadTicketSetupAsync(GamingTicketTypes type) =>
            Task.Factory.StartNew(() => ReadTicketSetup(type));

        /// <summary>
        /// Reads the realtime clock.
        /// </summary>
        /// <returns>The RT.</returns>
        public Task<DateTime> ReadRTCAsync() => Task.Factory.StartNew(ReadRTC);

        /// <summary>
        /// Writes the real time clock
        /// </summary>
        /// <returns>The RT.</returns>
        /// <param name="dt">Dt.</param>
        public Task<ReturnCode> WriteRTCAsync(DateTime dt) => Task.Factory.StartNew(() => WriteRTC(dt));

        /// <summary>
        /// Prints the daily report.
        /// </summary>
        /// <returns>The report.</returns>
        public Task<ReturnCode> PrintDailyReportAsync() => Task.Factory.StartNew(PrintDailyReport);

        /// <summary>
        /// Prints the report.
        /// </summary>
        /// <returns>The report.</returns>
        /// <param name="report">Report.</param>
        public Task<ReturnCode> PrintReportAsync(GamingReport report) => Task.Factory.StartNew(() => PrintReport(report));

        /// <summary>
        /// Does the cutter test.
        /// </summary>
        /// <returns>The cutter test.</returns>
        /// <param name="fullCut">If set to <c>true</c> full cut.</param>
        public Task<ReturnCode> DoCutterTestAsync(bool fullCut) => Task.Factory.StartNew(() => DoCutterTest(fullCut));

        /// <summary>
        /// Prints the test pattern.
        /// </summary>
        /// <returns>The test pattern.</returns>
        public Task<ReturnCode> PrintTestPatternAsync() => Task.Factory.StartNew(PrintTestPattern);

        /// <summary>
        /// Clears the books data.
        /// </summary>
        /// <returns>The books data.</returns>
        public Task<ReturnCode> ClearBooksDataAsync() => Task.Factory.StartNew(ClearBooksData);

        /// <summary>
        /// Gets the revlev.
        /// </summary>
        /// <returns>The revlev.</returns>
        public Task<Revlev> GetRevlevAsync() => Task.Factory.StartNew(GetRevlev);

        /// <summary>
        /// Gets the serial config.
        /// </summary>
        /// <returns>The serial config.</returns>
        public Task<SerialConfig> GetSerialConfigAsync() => Task.Factory.StartNew(GetSerialConfig);

        /// <summary>
        /// Sets the serial configuration.
        /// </summary>
        /// <returns>The serial configuration.</returns>
        /// <param name="config">Config.</param>
        public Task<ReturnCode> SetSerialConfigAsync(SerialConfig config) =>
            Task.Factory.StartNew(() => SetSerialConfig(config));

        /// <summary>
        /// Sets the full esc position options.
        /// </summary>
        /// <returns>The full esc position options.</returns>
        /// <param name="escPos">Esc position.</param>
        public Task<ReturnCode> SetFullEscPosOptionsAsync(EscPosOptions escPos) =>
            Task.Factory.StartNew(() => SetFullEscPosOptions(escPos));

        /// <summary>
        /// Gets the global double height enabled.
        /// </summary>
        /// <returns>The global double height enabled.</returns>
        public Task<ReturnCode> GetGlobalDoubleHeightEnabledAsync() =>
            Task.Factory.StartNew(GetGlobalDoubleHeightEnabled);

        /// <summary>
        /// Sets the global double height enabled.
        /// </summary>
        /// <returns>The global double height enabled.</returns>
        /// <param name="enabled">Enabled.</param>
        public Task<ReturnCode> SetGlobalDoubleHeightEnabledAsync(bool enabled) =>
            Task.Factory.StartNew(() => SetGlobalDoubleHeightEnabled(enabled));

        /// <summary>
        /// Writes the bitmap(s).
        /// </summary>
        /// <returns>The bitmap.</returns>
        /// <param name="monitor">Monitor.</param>
        /// <param name="paths">Paths.</param>
        public Task<ReturnCode> WriteBitmapAsync(IProgressMonitor monitor, params string[] paths) =>
            Task.Factory.StartNew(() => WriteBitmap(monitor, paths));

        /// <summary>
        /// Reads the security number.
        /// </summary>
        /// <returns>The security number.</returns>
        public Task<SecurityNumber> ReadSecurityNumberAsync() => Task.Factory.StartNew(ReadSecurityNumber);

        /// <summary>
        /// Recovers the connection.
        /// </summary>
        /// <returns>The connection.</returns>
        /// <param name="msTimeout">Ms timeout.</param>
        public Task<ReturnCode> RecoverConnectionAsync(int msTimeout = 7000) =>
            Task.Factory.StartNew(() => RecoverConnection(msTimeout));

        /// <summary>
        /// Determines whether this instance is paired to sentry.
        /// </summary>
        /// <returns><c>true</c> if this instance is paired to sentry; otherwise, <c>false</c>.</returns>
        public Task<ReturnCode> IsPairedToSentryAsync() => Task.Factory.StartNew(IsPairedToSentry);

        /// <summary>
        /// Clears the pairing code.
        /// </summary>
        /// <returns>The pairing code.</returns>
        public Task<ReturnCode> ClearPairingCodeAsync() => Task.Factory.StartNew(ClearPairingCode);

        /// <summary>
        /// Writes the pinfile.
        /// </summary>
        /// <returns>The pinfile.</returns>
        /// <param name="file">File.</param>
        /// <param name="monitor">Monitor.</param>
        public Task<ReturnCode> WritePINFileAsync(string file, IProgressMonitor monitor) =>
            Task.Factory.StartNew(() => WritePINFile(file, monitor));

        /// <summary>
        /// Gets the paper sensor levels.
        /// </summary>
        /// <returns>The paper sensor levels.</returns>
        public Task<PaperSensorLevels> GetPaperSensorLevelsAsync() => Task.Factory.StartNew(GetPaperSensorLevels);

        /// <summary>
        /// Determines whether this instance is burn in enabled.
        /// </summary>
        /// <returns><c>true</c> if this instance is burn in enabled; otherwise, <c>false</c>.</returns>
        public Task<ReturnCode> IsBurnInEnabledAsync() => Task.Factory.StartNew(IsBurnInEnabled);

        /// <summary>
        /// Reads the burn in time value.
        /// </summary>
        /// <returns>The burn in time value.</returns>
        public Task<int> ReadBurnInTimeValueAsync() => Task.Factory.StartNew(ReadBurnInTimeValue);

        /// <summary>
        /// Enables the burn in monitoring.
        /// </summary>
        /// <returns>The burn in monitoring.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public Task<ReturnCode> EnableBurnInMonitoringAsync(bool enabled) =>
            Task.Factory.StartNew(() => EnableBurnInMonitoring(enabled));

        /// <summary>
        /// Gets the whitespace truncation enabled.
        /// </summary>
        /// <returns>The whitespace truncation enabled.</returns>
        public Task<ReturnCode> GetWhitespaceTruncationEnabledAsync() =>
            Task.Factory.StartNew(GetWhitespaceTruncationEnabled);

        /// <summary>
        /// Sets the whitespace truncation enabled.
        /// </summary>
        /// <returns>The whitespace truncation enabled.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public Task<ReturnCode> EnableWhitespaceTruncationAsync(bool enabled) =>
            Task.Factory.StartNew(() => EnableWhitespaceTruncation(enabled));

        /// <summary>
        /// Sets the increment payout limit.
        /// </summary>
        /// <returns>The increment payout limit.</returns>
        /// <param name="limit">Limit.</param>
        public Task<ReturnCode> SetIncrementPayoutLimitAsync(int limit) =>
            Task.Factory.StartNew(() => SetIncrementPayoutLimit(limit));

        /// <summary>
        /// Gets the incremental payout limit.
        /// </summary>
        /// <returns>The incremental payout limit.</returns>
        public Task<int> GetIncrementalPayoutLimitAsync() => Task.Factory.StartNew(GetIncrementalPayoutLimit);

        /// <summary>
        /// Determines whether this instance is bluebird mode enabled.
        /// </summary>
        /// <returns><c>true</c> if this instance is bluebird mode enabled; otherwise, <c>false</c>.</returns>
        public Task<ReturnCode> BluebirdModeEnabledAsync() => Task.Factory.StartNew(BluebirdModeEnabled);

        /// <summary>
        /// Sets the bluebird mode enabled.
        /// </summary>
        /// <returns>The bluebird mode enabled.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public Task<ReturnCode> SetBluebirdModeEnabledAsync(bool enabled) =>
            Task.Factory.StartNew(() => SetBluebirdModeEnabled(enabled));

        /// <summary>
        /// Gets the number of sentry digits.
        /// </summary>
        /// <returns>The number of sentry digits.</returns>
        public Task<int> GetNumberOfSentryDigitsAsync() => Task.Factory.StartNew(GetNumberOfSentryDigits);

        /// <summary>
        /// Sets the number of sentry digits.
        /// </summary>
        /// <returns>The number of sentry digits.</returns>
        /// <param name="num">Number.</param>
        public Task<ReturnCode> SetNumberOfSentryDigitsAsync(int num) =>
            Task.Factory.StartNew(() => SetNumberOfSentryDigits(num));

        /// <summary>
        /// Gets the twenty four hour clock.
        /// </summary>
        /// <returns>The twenty four hour clock.</returns>
        public Task<bool> GetTwentyFourHourClockAsync() => Task.Factory.StartNew(GetTwentyFourHourClock);

        /// <summary>
        /// Sets the twenty four hour clock.
        /// </summary>
        /// <returns>The twenty four hour clock.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public async Task<ReturnCode> SetTwentyFourHourClockAsync(bool enabled)
        {
            return await Task.Factory.StartNew(() => SetTwentyFourHourClock(enabled));
        }

        /// <summary>
        /// Sets the dip switch override.
        /// </summary>
        /// <returns>The dip switch override.</returns>
        /// <param name="dipSwitchOverride">Dip switch override.</param>
        public Task<ReturnCode> SetDipSwitchOverrideAsync(DipSwitchOverrides dipSwitchOverride) =>
            Task.Factory.StartNew(() => SetDipSwitchOverride(dipSwitchOverride));

        /// <summary>
        /// Gets the quadavik pre keyword enabled.
        /// </summary>
        /// <returns>The quadavik pre keyword enabled.</returns>
        public Task<bool> GetQuadavikPreKeywordEnabledAsync() => Task.Factory.StartNew(GetQuadavikPreSentryKeywordEnabled);

        /// <summary>
        /// Sets the quadavik pre keyword enabled.
        /// </summary>
        /// <returns>The quadavik pre keyword enabled.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public async Task<ReturnCode> SetQuadavikPreKeywordEnabledAsync(bool enabled)
        {
            return await Task.Factory.StartNew(() => SetQuadavikPreSentryKeywordEnabled(enabled));
        }

        /// <summary>
        /// Gets the minute resolution timestamp enabled.
        /// </summary>
        /// <returns>The minute resolution timestamp enabled.</returns>
        public Task<ReturnCode> GetMinuteResolutionTimestampEnabledAsync() =>
            Task.Factory.StartNew(GetMinuteResolutionTimestampEnabled);

        /// <summary>
        /// Sets the minute resolution timestamp enabled.
        /// </summary>
        /// <returns>The minute resolution timestamp enabled.</returns>
        /// <param name="enable">If set to <c>true</c> enable.</param>
        public async Task<ReturnCode> SetMinuteResolutionTimestampEnabledAsync(bool enable)
        {
            return await Task.Factory.StartNew(() => SetMinuteResolutionTimestampEnabled(enable));
        }

        /// <summary>
        /// Gets the autocut is enabled.
        /// </summary>
        /// <returns>The autocut is enabled.</returns>
        public async Task<ReturnCode> GetAutocutIsEnabledAsync()
        {
            return await Task.Factory.StartNew(GetAutoCutIsEnabled);
        }

        /// <summary>
        /// Gets the line feed honored.
        /// </summary>
        /// <returns>The line feed honored.</returns>
        public async Task<ReturnCode> GetLineFeedHonoredAsync()
        {
            return await Task.Factory.StartNew(GetLinefeedHonored);
        }

        /// <summary>
        /// Gets the carriage return honored.
        /// </summary>
        /// <returns>The carriage return honored.</returns>
        public async Task<ReturnCode> GetCarriageReturnHonoredAsync()
        {
            return await Task.Factory.StartNew(GetCarriageHonored);
        }

        /// <summary>
        /// Sets the quadavik SN locked.
        /// </summary>
        /// <returns>The quadavik SN locked.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public async Task<ReturnCode> SetQuadavikSNLockedAsync(bool enabled)
        {
            return await Task.Factory.StartNew(() => SetQuadavikSNLockEnabled(enabled));
        }

        /// <summary>
        /// Gets the quadavik SN locked.
        /// </summary>
        /// <returns>The quadavik SN locked.</returns>
        public async Task<ReturnCode> GetQuadavikSNLockedAsync()
        {
            return await Task.Factory.StartNew(GetQuadavikSNLockEnabled);
        }

        /// <summary>
        /// Gets the printer calibrated.
        /// </summary>
        /// <returns>The printer calibrated.</returns>
        public async Task<ReturnCode> GetPrinterCalibratedAsync()
        {
            return await Task.Factory.StartNew(GetPrinterCalibrated);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the last query summary.
        /// </summary>
        /// <value>The last query summary.</value>
        public FirmwareInformation LastQuerySummary { get; }

        /// <summary>
        /// Gets the last value read from the realtime clock.
        /// </summary>
        public DateTime LastRTCRead { get; private set; }

        /// <summary>
        /// Gets the realtime clock format.
        /// </summary>
        public RTCFormat RTCFormat { get; private set; }

        /// <summary>
        /// Gets the worst case delay allowed for any single command
        /// </summary>
        internal override TimeSpan WorstCaseDelay => TimeSpan.FromMilliseconds(Mcf51Je256_1KFlashTimeMs);

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PhoenixPrinter"/> class.
        /// </summary>
        internal PhoenixPrinter() : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhoenixPrinter"/> class.
        /// </summary>
        /// <param name="serialPort">Serial port.</param>
        /// <param name="baudRate">Baud rate.</param>
        public PhoenixPrinter(string serialPort, int baudRate = 19200)
        {
            // Negative rates are rejected. Zero passes this check and is handed on to the port
            // builder.
            if (baudRate < 0)
            {
                var invalid = new ArgumentException("Baud rate should be greater than 0", nameof(baudRate));
                Log.ErrorException("Invalid baud rate {0}", invalid, baudRate);
                throw invalid;
            }

            // With a null or empty port name, no device is created and nothing is opened, so
            // SerialDevice stays unset and any command will fail. The parameterless constructor
            // relies on this path.
            if (!string.IsNullOrEmpty(serialPort))
            {
                SerialDevice = new PTILegacyDevice<PhoenixPacket>(MakeBuilder(serialPort, baudRate));
                // The error handler is attached before Open so that errors raised while opening
                // are also routed to OnSerialErrorEvent.
                SerialDevice.OnSerialError += SerialDevice_OnSerialError;
                Open();
            }

            LastQuerySummary = new FirmwareInformation();
        }

        #endregion

        #region Public events

        /// <summary>
        /// Occurs on serial error event.
        /// </summary>
        public event EventHandler<IOErrorEventArgs> OnSerialErrorEvent;

        #endregion

        #region Public methods

        /// <summary>
        /// Reads the firmware info.
        /// </summary>
        /// <returns>The firmware info.</returns>
        public virtual FirmwareInformation ReadFirmwareInfo()
        {
            // The revision is read first so the cached RevLev is set before GetSerialNumber and
            // ReadSecurityNumber call CheckRevlev, which avoids another round trip.
            GetRevlev();

            // The status register is only queried when application firmware is running. In the
            // bootloader, the IsValid and error fields keep their previous values.
            if(!IsBootloader())
            {
                IPacket response = SendRaw((byte)'|');
                var state = ParserFactory.Instance.Create<StatusRegister>().Parse(response);
                // When there is no status reply, the method returns early with IsValid false, and
                // model, serial, security number and summary are not refreshed.
                if(state == null)
                {
                    Log.Error("No response for status register query. Aborting!");
                    LastQuerySummary.IsValid = false;
                    return LastQuerySummary;
                }

                LastQuerySummary.IsValid = true;
                LastQuerySummary.DipSwitchState = state.DipSwitchState;
                LastQuerySummary.NonFatalErrors = state.NonFatalError;
                LastQuerySummary.FatalErrors = state.FatalError;
                LastQuerySummary.EscPosReg = state.EscPosReg;
                LastQuerySummary.BuildErrorString();
            }

            GetModel();
            LastQuerySummary.SerialNumber = GetSerialNumber();
            LastQuerySummary.SecurityNumber = ReadSecurityNumber();
            // Trim removes the trailing space when RevLev formats as empty.
            LastQuerySummary.Summary = $"Phoenix {LastQuerySummary.Model.GetEnumName()} {LastQuerySummary.RevLev}".Trim();
            return LastQuerySummary;
        }

        /// <summary>
        /// Tests the printing of ticket
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public ReturnCode TestPrintTicket(GamingTicketTypes type)
        {
            byte cmd;

            switch(type)
            {
                // Unknown ticket types fall back to the coin test ticket, 0x60.
                case GamingTicketTypes.Coin: cmd = 0x60; break;
                case GamingTicketTypes.Note: cmd = 0x61; break;
                case GamingTicketTypes.Payout: cmd = 0x62; break;
                default: cmd = 0x60; break;
            }

            IPacket packet = SendRaw(cmd);
            return TranslatePacketResponse(packet);
        }

        /// <summary>
        /// Writes the gaming ticket setup.
        /// </summary>
        /// <returns>The ticket setup.</returns>
        /// <param name="ticketModel"></param>
        public ReturnCode WriteTicketSetup(GamingTicketModel ticketModel)
        {
            // Unsupported layouts return OK, not an error, so callers treat the write as a no-op
            // for this firmware.
            if (!PhoenixBugMap.SupportsLayout(ticketModel.TicketType, CheckModel(), CheckRevlev()))
            {
                Log.Info("This firmware does not support {0} layouts", ticketModel.TicketType.GetEnumName());
                return ReturnCode.OK;
            }

            // The port is kept open and the printer marked locked for the whole multi-command
            // ticket programming sequence. Both flags are cleared in finally, also when it throws.
            SerialDevice.DoNotClosePort = true;
            IsLocked = true;
            try
            {
                var gtprog = new GamingTicketProgrammer(this);
                return gtprog.WriteTicket(ticketModel);
            }
            finally
            {
                IsLocked = false;
                SerialDevice.DoNotClosePort = false;
            }
        }

        /// <summary>
        /// Reads gaming ticket information.
        /// </summary>
        /// <returns>The ticket setup.</returns>
        /// <param name="type"></param>
        public GamingTicketModel ReadTicketSetup(GamingTicketTypes type)
        {
            var gtprog = new GamingTicketProgrammer(this);
            return gtprog.ReadTicket(type);
        }

        /// <summary>
        /// Reads the RTC from the printer.
        /// </summary>
        /// <returns>System.DateTime in .NET standard format</returns>
        public DateTime ReadRTC()
        {
            // On firmware that cannot read the clock, the last cached value is returned. That is
            // DateTime.MinValue's default until a read succeeds.
            if (!PhoenixBugMap.SupportsRTCRead(CheckRevlev()))
            {
                Log.InfoFormat("Firmware version does not support RTC readout");
                return LastRTCRead;
            }

            IPacket response = SendRaw(WorstCaseDelay, (byte)'{');
            var rtc = ParserFactory.Instance.Create<PhoenixRTC>().Parse(response);
            // An unparsable reply sets the cached value to MinValue and leaves RTCFormat
            // unchanged.
            if (rtc == null)
            {
                LastRTCRead = DateTime.MinValue;
            }
            else
            {
                LastRTCRead = rtc.ToDateTime();
                RTCFormat = rtc.Format;
            }
            return LastRTCRead;
        }

        public ReturnCode WriteRTC(DateTime dt)
        {
            var rtc = PhoenixRTC.From(dt);
            // The 500 ms read delay applies only to this command and is restored afterwards by
            // SendRaw.
            IPacket response = SendRaw(TimeSpan.FromMilliseconds(500), (byte)'_', rtc.Serialize());

            // Try to adjust RTC format
            if (response.GetPacketType() == PacketTypes.Broadcast)
            {
                RTCFormat = dt.Hour < 12 ? RTCFormat.AM : RTCFormat.PM;
            }
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Forces the printing of a daily report.
        /// </summary>
        /// <returns>The daily report.</returns>
        public ReturnCode PrintDailyReport()
        {
            IPacket response = SendRaw((byte)'c');
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Prints a full report based on current booked information
        /// </summary>
        /// <returns>The report.</returns>
        /// <param name="reportDesc"></param>
        public ReturnCode PrintReport(GamingReport reportDesc)
        {
            if (reportDesc == null)
                throw new ArgumentNullException(nameof(reportDesc));

            IPacket response = SendRaw((byte)'d', reportDesc.Serialize());
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Prints the test pattern.
        /// </summary>
        /// <returns>The test pattern.</returns>
        public ReturnCode PrintTestPattern()
        {
            IPacket response = SendRaw((byte)'G');
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Does the cutter test.
        /// </summary>
        /// <returns>The cutter test.</returns>
        /// <param name="fullCut">true to full cut, false to print paper until a partial cut indent is found.</param>
        public ReturnCode DoCutterTest(bool fullCut)
        {
            IPacket response = SendRaw((byte)(fullCut ? 'f' : 'e'));
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Clears the books data.
        /// </summary>
        public ReturnCode ClearBooksData()
        {
            // Clearing the books waits two seconds for the reply instead of the port's default
            // delay.
            IPacket response = SendRaw(TimeSpan.FromSeconds(2), (byte)'g');
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <returns>The model.</returns>
        public PhoenixModels GetModel()
        {
            if (IsBootloader())
            {
                // In the bootloader the model is reported as Bootloader without sending 'x', which
                // application firmware answers.
                LastQuerySummary.Model = PhoenixModels.Bootloader;
                return LastQuerySummary.Model;
            }

            IPacket response = SendRaw((byte)'x');
            // A missing or empty reply returns Unknown and leaves the cached model unchanged, so
            // CheckModel will query again next time.
            if (response == null || response.IsEmpty)
                return PhoenixModels.Unknown;

            // The first byte is read as the model only when the reply has type Unknown, meaning a
            // raw data reply. A status or broadcast reply is cast from 0 instead.
            var model = (PhoenixModels)(response.GetPacketType() == PacketTypes.Unknown ? response[0] : 0);
            LastQuerySummary.Model = model;
            return model;
        }

        /// <summary>
        /// Reads the paper byte sensor levels.
        /// </summary>
        /// <returns>The paper sensor levels.</returns>
        public PaperSensorLevels GetPaperSensorLevels()
        {
            IPacket response = SendRaw((byte)'I');
            return ParserFactory.Instance.Create<PaperSensorLevels>().Parse(response);
        }

        /// <summary>
        /// Determines whether this instance is bootloader
        /// </summary>

        public bool IsBootloader()
        {
            // This always sends bootloader command 21 over a temporary bootloader device, so every
            // call costs a stop, open, exchange and restart. A null or invalid reply means the
            // unit is running application firmware.
            BootloaderRevlev bl = ExecuteBootloaderCommand<BootloaderRevlev>(21);
            return bl != null && !bl.IsInvalid;
        }

        /// <summary>
        /// Gets the revlev.
        /// </summary>
        /// <returns>The revlev.</returns>
        public virtual Revlev GetRevlev()
        {
            Revlev revlev;
            // IsBootloader has already sent command 21, and the same command is sent again here to
            // get a reply to keep, so a bootloader unit is queried twice per call.
            if (IsBootloader())
            {
                revlev = ExecuteBootloaderCommand<BootloaderRevlev>(21);
            }
            else
            {
                IPacket response = SendRaw((byte)'y');

                var parser = ParserFactory.Instance.Create<Revlev>();
                revlev = parser.Parse(response);
            }
            LastQuerySummary.RevLev = revlev;
            return LastQuerySummary.RevLev;
        }

        /// <summary>
        /// Gets the serial configuration
        /// </summary>
        /// <returns>The serial configuration.</returns>
        public SerialConfig GetSerialConfig()
        {
            IPacket response = SendRaw((byte)'}');

            var parser = ParserFactory.Instance.Create<SerialConfig>();
            return parser.Parse(response);
        }

        /// <summary>
        /// Sets the serial configuration
        /// </summary>
        /// <returns>The serial configuration.</returns>
        public ReturnCode SetSerialConfig(SerialConfig config)
        {
            IPacket response = SendRaw((byte)'h', config.Serialize());
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Gets the global double height enabled.
        /// </summary>
        /// <returns>The global double height enabled.</returns>
        public ReturnCode GetGlobalDoubleHeightEnabled()
        {
            if(!PhoenixBugMap.SupportDoubleHeightGetSet(CheckRevlev()))
            {
                Log.InfoFormat("Firmware version does not support double font height");
                return ReturnCode.NotImplemented;
            }
            
            // Get
            IPacket response = SendRaw(WorstCaseDelay, 0x7F, 18);
            // A one-byte reply is the setting itself, and any non-zero byte means enabled. A reply
            // of any other length is treated as a status packet and translated.
            if(response.Count == 1)
            {
                if(response.GetBytes()[0] != 0x00) 
                    return ReturnCode.BooleanTrue;
                else
                    return ReturnCode.BooleanFalse;
            }
            else
            {
                return TranslatePacketResponse(response);
            }
        }

        /// <summary>
        /// Sets the global double height enabled.
        /// </summary>
        /// <returns>The global double height enabled.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public ReturnCode SetGlobalDoubleHeightEnabled(bool enabled)
        {
            if(!PhoenixBugMap.SupportDoubleHeightGetSet(CheckRevlev()))
            {
                Log.InfoFormat("Firmware version does not support double font height");
                return ReturnCode.NotImplemented;
            }

            IPacket response = SendRaw(WorstCaseDelay, 0x7F, 17, enabled ? (byte)0x01 : (byte)0x00);
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Sets the factory esc pos options.
        /// </summary>
        /// <returns>The full esc position options.</returns>
        /// <param name="escPos">Esc position.</param>
        public ReturnCode SetFullEscPosOptions(EscPosOptions escPos)
        {
            // The first option byte is inverted: 1 is sent when autocut is disabled. The line feed
            // and carriage return bytes are sent as given, where 1 means ignore.
            IPacket response = SendRaw(WorstCaseDelay, 0x7F, 0x3, 
                (byte)(!escPos.IsAutocutEnabled ? 1 : 0), 
                (byte)(escPos.IgnoreLineFeeds ? 1 : 0), 
                (byte)(escPos.IgnoreCarriageReturn ? 1 : 0));
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Writes a Phoenix formatted bitmap
        /// </summary>
        /// <param name="monitor"></param>
        /// <param name="paths">The full path to the file.</param>
        public ReturnCode WriteBitmap(IProgressMonitor monitor, params string[] paths)
        {
            ReturnCode result = ReturnCode.Unknown;
            IsLocked = true;
            int idx = 1;

            try
            {
                // With an empty paths array nothing is written, and the result stays
                // ReturnCode.Unknown, not OK.
                foreach (var path in paths)
                {
                    if (!File.Exists(path))
                    {
                        result = ReturnCode.FileNotFound;
                        break;
                    }
                    using (Bitmap bitmap = new Bitmap(path))
                    {
                        // Each bitmap must be exactly 384 pixels wide and at most 341 pixels high.
                        // 384x341 passes, 384x342 and 383x100 fail. A failure stops the whole
                        // batch, and bitmaps already written stay written.
                        if (bitmap.Height > 341 || bitmap.Width != BitmapExtensions.LogoWidth)
                        {
                            Log.Error("Specified bitmap does not meet size required [!384,<=341] != [{0},{1}]", bitmap.Width, bitmap.Height);
                            return ReturnCode.InvalidBitmapDimensions;
                        }

                        var buffer = bitmap.ToLogoBuffer();
                        var bf = BinaryFile.From(buffer);
                        // Logo slots are numbered from 1 in the order of the paths array, so the
                        // position of a path decides which slot it overwrites.
                        var flasher = new PhoenixBitmapFlasher(monitor)
                        {
                            SerialDevice = SerialDevice,
                            LogoIndex = idx++,
                            BitmapHeight = bitmap.Height,
                            BitmapWidth = bitmap.Width,
                            FileToFlash = bf
                        };

                        result = flasher.Update();
                        // Any non-zero ReturnCode from the flasher ends the loop, and that code is
                        // returned as the result.
                        if (result != ReturnCode.OK)
                            break;
                        // idx starts at 1 and is incremented once per logo written, so idx == 3
                        // means two logos are done. PIN models stop there, and any further paths
                        // are silently ignored.
                        if (idx == 3 && CheckModel() == PhoenixModels.Pin)
                        {
                            Log.Info("PIN printers do not support 3 bitmaps, stopping now");
                            break;
                        }
                        else
                            continue;
                    }
                }
            }
            catch(Exception exc)
            {
                Log.ErrorFormat("Failed to write Bitmap: {0}", exc.Message);
                result = ReturnCode.Unknown;
            }
            finally
            {
                // The finally block clears the lock and sends 'Y' on every path out of the try.
                // That includes a missing file, a bitmap with the wrong size (the early return
                // still passes through finally), a failed flash and an exception.
                IsLocked = false;
                // The 'Y' command is sent without a custom delay, and its reply is discarded.
                SendRaw((byte)'Y');
            }

            return result;
        }

        /// <summary>
        /// Reads the Security Number from the printer
        /// </summary>
        public SecurityNumber ReadSecurityNumber()
        {
            IPacket response = SendRaw((byte)'z');
            // A null reply is passed to SecurityNumber.FromBytes as null, so that method decides
            // the empty result.
            return SecurityNumber.FromBytes(response is null ? null : response.GetBytes());
        }

        /// <summary>
        /// Sets the security number for units that support it.
        /// </summary>
        /// <returns>The security number.</returns>
        public ReturnCode SetSecurityNumber()
        {
            Revlev revlev = CheckRevlev();
            // A null revision returns Unknown before the support check, so PhoenixBugMap is never
            // given null here.
            if (revlev == null)
                return ReturnCode.Unknown;
            if (!PhoenixBugMap.SupportsSetCalibrationNumber(revlev))
                return ReturnCode.BooleanFalse;

            Specials special = PhoenixBugMap.GetSpecial(revlev);
            byte[] security = new byte[6];
            using (var rand = RandomNumberGenerator.Create())
            {
                switch (special)
                {
                    // For U23 each random byte is reduced to an ASCII digit. For example, byte 237
                    // gives 237 % 10 = 7, and 48 + 7 = 55, which is '7'. The six bytes therefore
                    // form a six-digit decimal string.
                    case Specials.U23:
                        rand.GetBytes(security);
                        for (int i = 0; i < security.Length; i++)
                            security[i] = (byte)(48 + security[i] % 10);
                        break;
                    // For SEN2 all six random bytes are sent unchanged, using the full 0 to 255
                    // range.
                    case Specials.SEN2:
                        rand.GetBytes(security);
                        break;
                    // Any other special returns without sending anything to the printer.
                    default:
                        return ReturnCode.Unknown;
                }
            }

            Log.InfoFormat("Writing security number");
            IPacket response = SendRaw(0x46, security);
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Gets the PIN belts counts
        /// </summary>
        /// <returns></returns>
        public PhonePins.Pins GetPinCounts()
        {
            PhoenixModels model = CheckModel();
            switch(model)
            {
                case PhoenixModels.Pin:
                case PhoenixModels.S11Pin:
                {
                    IPacket response = SendRaw(0x7F, 0x07);
                    // An unparsable reply becomes Pins.Invalid instead of null, so callers only
                    // need to compare against Invalid.
                    return ParserFactory.Instance.Create<PhonePins.Pins>().Parse(response) ?? PhonePins.Pins.Invalid;
                }
            }
            // Models other than Pin and S11Pin get Invalid without any command being sent.
            return PhonePins.Pins.Invalid;
        }

        /// <summary>
        /// Prints all PIN belts used
        /// </summary>
        public ReturnCode PrintAllPins()
        {
            PhoenixModels model = CheckModel();
            switch (model)
            {
                case PhoenixModels.Pin:
                case PhoenixModels.S11Pin:
                    {
                        IsLocked = true;
                        try
                        {
                            // The printer stays locked while every PIN belt prints. The finally
                            // block releases the lock whether the reply is a broadcast, something
                            // else, or an exception.
                            IPacket response = SendRaw(0x7F, 0x08);
                            return response.GetPacketType() == PacketTypes.Broadcast 
                                ? ReturnCode.OK : ReturnCode.Unknown;
                        }
                        finally
                        {
                            IsLocked = false;
                        }
                    }
            }
            return ReturnCode.NotImplemented;
        }

        /// <summary>
        /// Writes the PIN Belt File generated belt bin file
        /// </summary>
        public ReturnCode WritePINFile(string file, IProgressMonitor monitor)
        {
            // The file check comes before the model check, so a missing file returns FileNotFound
            // even on models that would return NotImplemented.
            if(!File.Exists(file))
                return ReturnCode.FileNotFound;

            PhoenixModels model = CheckModel();
            switch (model)
            {
                case PhoenixModels.Pin:
                case PhoenixModels.S11Pin:
                    {
                        var flasher = new PhoenixPINFlasher(monitor)
                        {
                            FileToFlash = BinaryFile.From(file),
                            SerialDevice = SerialDevice
                        };
                        return flasher.Update();
                    }
            }
            return ReturnCode.NotImplemented;
        }

        /// <summary>
        /// Writes the raw bytes to the printer.
        /// </summary>
        /// <param name="payload">Payload.</param>
        public ReturnCode WriteRaw(byte[] payload)
        {
            // The bytes are written without packet framing and without reading a reply. Any
            // response is left in the port for ReadRaw.
            Ensure.IsNotNull(nameof(payload), payload);
            if (!SerialDevice.IsConnected) return ReturnCode.NotConnected;
            SerialDevice.WriteBytes(payload);
            return ReturnCode.OK;
        }

        /// <summary>
        /// Reads the raw bytes from the device.
        /// </summary>
        /// <returns>The raw.</returns>
        /// <param name="count">Count.</param>
        public byte[] ReadRaw(int count) => SerialDevice.ReadBytes(count);

        public bool IsConnected() => SerialDevice.IsConnected;

        /// <summary>
        /// Determines whether this instance is bluebird mode enabled
        /// </summary>
        public ReturnCode BluebirdModeEnabled()
        {
            if(!PhoenixBugMap.SupportsBluebirdMode(GetRevlev()))
            {
                Log.Warn("This firmware does not support Bluebird mode.");
                // Unsupported firmware is reported with FeatureNotSupportForVersion rather than
                // NotImplemented, which other option getters use. Callers should check for both
                // codes.
                return ReturnCode.FeatureNotSupportForVersion;
            }

            var p = SerialDevice.PacketLanguage;
            p.Add(0x7F);
            p.Add(0x1A);

            //we expect 0x00 if it's disabled, and 0x01 if it is enabled
            IPacket response = SerialDevice.SendCommand(p);
            var bb = ParserFactory.Instance.Create<PacketedByte>().Parse(response);
            // A reply of 0x00 means disabled, and any positive value means enabled.
            return bb.Value > 0 ? ReturnCode.BooleanTrue : ReturnCode.BooleanFalse;
        }

        /// <summary>
        /// Sets the bluebird mode enabled.
        /// </summary>
        /// <returns>The bluebird mode enabled</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public ReturnCode SetBluebirdModeEnabled(bool enabled)
        {
            if (!PhoenixBugMap.SupportsBluebirdMode(GetRevlev()))
            {
                Log.Warn("This firmware does not support Bluebird mode");
                return ReturnCode.FeatureNotSupportForVersion;
            }
            var p = SerialDevice.PacketLanguage;
            p.Add(0x7F);
            p.Add(0x1B);
            p.Add((byte)(enabled ? 0x01 : 0x00));

            IPacket response = SerialDevice.SendCommand(p);
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Gets the number of sentry digits.
        /// </summary>
        /// <returns>The number of sentry digits.</returns>
        public int GetNumberOfSentryDigits()
        {
            if (!PhoenixBugMap.SupportsSentryDigits(GetRevlev()))
            {
                Log.Warn("This firmware does not support sentry digits");
                // Firmware without the sentry digits command reports 6, not an error, so callers
                // cannot tell an unsupported unit from one set to 6.
                return 6;
            }

            IPacket response = SendRaw(0x7F, 0x1C);
            var parser = ParserFactory.Instance.Create<PacketedByte>();
            return parser.Parse(response).Value ?? 0;
        }

        /// <summary>
        /// Sets the number of sentry digits.
        /// </summary>
        /// <returns>The number of sentry digits.</returns>
        /// <param name="num">Number.</param>
        public ReturnCode SetNumberOfSentryDigits(int num)
        {
            if (!PhoenixBugMap.SupportsSentryDigits(GetRevlev()))
            {
                Log.Warn("This firmware does not support sentry digits");
                return ReturnCode.FeatureNotSupportForVersion;
            }

            // num is cast to a byte, so values above 255 wrap. For example, 260 is sent as 4.
            IPacket response = SendRaw(0x7F, 0x1D, (byte)num);
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Sets the dip switch override.
        /// </summary>
        /// <returns>The dip switch override.</returns>
        /// <param name="dipSwitchOverride">Dip switch override.</param>
        public ReturnCode SetDipSwitchOverride(DipSwitchOverrides dipSwitchOverride)
        {
            if (!PhoenixBugMap.SupportsDipSwitchOverride(GetRevlev()))
            {
                Log.Warn("This firmware does not support dip switch override");
                return ReturnCode.FeatureNotSupportForVersion;
            }

            IPacket response = SendRaw(0x7F, 0x63, (byte)dipSwitchOverride);
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Sends the raw command with the expected response delay
        /// </summary>
        /// <param name="delay">Delay.</param>
        /// <param name="cmd">Command.</param>
        /// <param name="payload">Payload.</param>
        internal override IPacket SendRaw(TimeSpan delay, byte cmd, params byte[] payload)
        {
            // The previous read delay is saved and restored, so a longer wait for one slow command
            // does not carry over to later commands. The restore runs in finally, also when
            // SendRaw throws.
            TimeSpan previous = SerialDevice.ReadDelay;
            SerialDevice.ReadDelay = delay;
            try
            {
                return SendRaw(cmd, payload);
            }
            finally
            {
                SerialDevice.ReadDelay = previous;
            }
        }

        /// <summary>
        /// Sends the raw.
        /// </summary>
        /// <param name="cmd">Command.</param>
        /// <param name="payload">Payload.</param>
        internal override IPacket SendRaw(byte cmd, params byte[] payload)
        {
            // PacketLanguage is read into a fresh packet for each command. The command byte goes
            // first and the payload follows in order, so the byte order of the parameters is the
            // wire order.
            IPacket packet = SerialDevice.PacketLanguage;
            packet.Add(cmd);
            packet.Add(payload);
            return SerialDevice.SendCommand(packet);
        }

        #endregion
        #region Private methods and properties

        /// <summary>
        /// Checks the model.
        /// </summary>
        /// <returns>The model.</returns>
        private PhoenixModels CheckModel()
        {
            // The model is cached after the first successful read, so the printer is only queried
            // again while the cached value is still Unknown.
            if (PhoenixModels.Unknown != LastQuerySummary.Model)
                return LastQuerySummary.Model;

            return GetModel();
        }

        /// <summary>
        /// Checks the revlev.
        /// </summary>
        /// <returns>The revlev.</returns>
        private Revlev CheckRevlev()
        {
            // The revision is cached the same way. Methods below that call GetRevlev directly
            // instead of CheckRevlev send 'y' on every call.
            if (Revlev.Invalid != LastQuerySummary.RevLev)
                return LastQuerySummary.RevLev;

            return GetRevlev();
        }

        #endregion

        #region Internals

        /// <summary>
        /// Make Serial Port Builder interface
        /// </summary>
        /// <returns>The builder.</returns>
        /// <param name="serialPort"></param>
        /// <param name="baudRate"></param>
        internal static SerialPortBuilder MakeBuilder(string serialPort, int baudRate = 19200) => 
            new SerialPortBuilder(serialPort)
                .SetUartLibrary(SerialLibraries.Microsoft)
                .SetBaudRate(baudRate)
                .SetReadTimeout(TimeSpan.FromMilliseconds(1500))
                .SetReadDelay(TimeSpan.Zero);
        #endregion

        #region BasePrinter overloads
        /// <summary>
        /// Set the Serial Number
        /// </summary>
        /// <param name="serialNumber"></param>
        public override ReturnCode SetSerialNumber(string serialNumber)
        {
            Revlev revlev = CheckRevlev();
            if(!PhoenixBugMap.SupportSerialNumberGetSet(revlev))
            {
                Log.InfoFormat("Firmware version does not support Serial Number set");
                return ReturnCode.NotImplemented;
            }

            // Subcommand 0x10 comes first, then the serial number as ASCII bytes, with no length
            // limit applied here. A null serialNumber reaches ToByteArray unchecked.
            byte[] c0 = { 0x10 };
            byte[] sn = serialNumber.ToByteArray(ByteConversionTypes.Ascii);
            byte[] data = c0.Concat(sn);

            IPacket response = SendRaw(TimeSpan.FromMilliseconds(500), 0x7F, data);
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Gets the Serial Number
        /// </summary>
        public override string GetSerialNumber()
        {
            Revlev revlev = CheckRevlev();
            if (!PhoenixBugMap.SupportSerialNumberGetSet(revlev))
            {
                Log.InfoFormat("Firmware version does not support Serial Number get");
                return string.Empty;
            }

            IPacket response = SendRaw(0x7F, 0x0F);
            // Only a raw data reply, type Unknown, carries the serial string. A broadcast or
            // status reply yields an empty string.
            if(response.GetPacketType() != PacketTypes.Unknown)
                return string.Empty;

            var pkt = ParserFactory.Instance.Create<PacketedString>().Parse(response);
            return pkt.Value;
        }

        /// <summary>
        /// Resets the printer
        /// </summary>
        public override ReturnCode Reboot()
        {
            IPacket response = SendRaw(0x7F, 0x0E);
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Flashes a specified image to the device
        /// </summary>
        /// <param name="path"></param>
        public override ReturnCode FlashUpdate(string path, IProgressMonitor monitor)
        {
            if (!File.Exists(path))
                return ReturnCode.FileNotFound;

            var binaryFile = BinaryFile.From(path);
            var firmware = Path.GetFileName(path);
            return FlashUpdate(binaryFile.GetData(), firmware, monitor);
        }

        /// <summary>
        /// Flashes a specified image to the device
        /// </summary>
        public override ReturnCode FlashUpdate(byte[] bytes, string firmwareName, IProgressMonitor monitor)
        {
            // Always read the model number
            ReadFirmwareInfo();
            // Unknown is retried once more here because the flasher is constructed for a specific
            // model.
            if (LastQuerySummary.Model == PhoenixModels.Unknown)
                LastQuerySummary.Model = GetModel();

            var flashStats = new FlashUpdateRecord
            {
                RequestFirmwareName = firmwareName,
                StartingFirmware = LastQuerySummary.Summary,
                UserName = Environment.UserName
            };
            if (!string.IsNullOrEmpty(LastQuerySummary.SerialNumber))
                flashStats.PhoenixSerialNumber = LastQuerySummary.SerialNumber;

            // This dereferences SecurityNumber without a null check, so it relies on
            // ReadFirmwareInfo having assigned one.
            if (!string.IsNullOrEmpty(LastQuerySummary.SecurityNumber.AdjustedString))
                flashStats.PhoenixSecurityNumber = LastQuerySummary.SecurityNumber.AdjustedString;

            DateTime dt = DateTime.Now;
            ReturnCode ret = ReturnCode.Unknown;

            try
            {
                IsLocked = true;

                var flasher = new PhoenixFlasher(LastQuerySummary.Model, new DefaultBootloaderProvider())
                {
                    SerialDevice = SerialDevice,
                    Monitor = monitor,
                    FileToFlash = BinaryFile.From(bytes),
                    EepromValues = new StaticEepromValues
                    {
                        SerialNumber = LastQuerySummary.SerialNumber,
                        SecurityNumber = LastQuerySummary.SecurityNumber
                    }
                };
                ret = flasher.Update();
            }
            catch(Exception exc)
            {
                Log.FatalFormat("Failed to complete flash update: {0}", exc.Message);
                ret = ReturnCode.Unknown;
            }
            finally
            {
                flashStats.Result = ret.GetEnumName();
                // FlashTimeMs covers only the flasher run, including a failed or throwing one,
                // because the start time is taken just before the try.
                flashStats.FlashTimeMs = (DateTime.Now - dt).TotalMilliseconds;
                IsLocked = false;
            }

            // Should be no need to wait for this to complete
            try
            {
                // The save is started and not awaited, so the method returns without waiting on
                // the database. The catch only covers starting the task. A failure inside the save
                // itself does not surface here.
                Task.Factory.StartNew(() => Database.Instance.SaveFlashUpdateRecordAsync(flashStats));
            }
            catch(Exception exc)
            {
                Log.ErrorException("Failed to save flash update results", exc);
            }
            return ret;
        }

        /// <summary>
        /// Send a ping
        /// </summary>
        public ReturnCode Ping()
        {
            // A single command byte with no payload is enough for the printer to answer.
            IPacket response = SerialDevice.SendCommand(0xF4);
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Attempts to verify the port is correct, gives a few handshakes,
        /// so that if you get a Close/Open for HID it can get the device correctly
        /// </summary>
        public ReturnCode RecoverConnection(int msTimeout = 7000)
        {
            DateTime dt = DateTime.Now;
            ReturnCode ret = ReturnCode.ConnectionFailed;

            // The loop retries every 50 ms until msTimeout has elapsed. With the default of 7000
            // ms that is at most about 140 attempts. Every exception is swallowed and counts as a
            // failed attempt.
            while ((DateTime.Now - dt).TotalMilliseconds < msTimeout)
            {
                Thread.Sleep(50);
                try
                {
                    var avail = SerialLibrary.GetAvailablePorts();
                    // The port must appear in the system port list before Open is tried, so a
                    // device that is still re-enumerating is skipped instead of raising an open
                    // error.
                    if (!avail.Contains(PortName))
                        continue;

                    Open();
                    if (Ping() != ReturnCode.OK)
                        continue;

                    // On success the port is closed again. The method only proves the port answers
                    // a ping and leaves reopening to the caller.
                    Close();
                    ret = ReturnCode.OK;
                    break;
                }
                catch (Exception)
                {
                }
            }
            // The result stays ConnectionFailed unless a ping succeeded within the timeout.
            return ret;
        }

        /// <summary>
        /// Determines whether this instance is paired to sentry.
        /// </summary>
        /// <returns>The paired to sentry.</returns>
        public ReturnCode IsPairedToSentry()
        {
            IPacket response = SendRaw(0x7F, 0x0C);
            // An empty reply counts as not paired, and only a first byte of exactly 0x01 counts as
            // paired.
            if (response.Count < 1)
                return ReturnCode.BooleanFalse;
            if (response[0] != 0x01)
                return ReturnCode.BooleanFalse;
            return ReturnCode.BooleanTrue;
        }

        /// <summary>
        /// Clears the pairing code.
        /// </summary>
        /// <returns>The pairing code.</returns>
        public ReturnCode ClearPairingCode()
        {
            IPacket response = SendRaw(0x7F, 0x0D);
            // Only a broadcast reply counts as success. Every other reply, including a data reply,
            // maps to Unknown.
            return response.GetPacketType() != PacketTypes.Broadcast ? ReturnCode.Unknown : ReturnCode.OK;
        }

        /// <summary>
        /// Sends the command to calibrate the paper low sensor
        /// to the level currently on the paper.  Wait for
        /// the paper to advance to a black line, and then send.
        /// </summary>
        public ReturnCode CalibratePaperLowSensor()
        {
            // Per the summary, this should be sent only after the paper has advanced to a black
            // line, because the sensor is calibrated to whatever is under it. Only a broadcast
            // reply counts as success.
            IPacket response = SendRaw((byte)'E');
            return response.GetPacketType() != PacketTypes.Broadcast ? ReturnCode.Unknown : ReturnCode.OK;
        }

        /// <summary>
        /// Determines whether this instance is burn in enabled.
        /// </summary>
        /// <returns>The burn in enabled.</returns>
        public ReturnCode IsBurnInEnabled()
        {
            if(!PhoenixBugMap.SupportsBurnInMonitoring(CheckRevlev()))
            {
                Log.InfoFormat("Firmware version does not support burn-in monitoring");
                return ReturnCode.NotImplemented;
            }
            IPacket response = SendRaw(0x7F, 19);
            // A null or empty reply is reported as Timeout. Otherwise any non-zero first byte
            // means enabled.
            if (null == response || response.Count == 0)
            {
                return ReturnCode.Timeout;
            }
            return response[0] != 0x00 ? ReturnCode.BooleanTrue : ReturnCode.BooleanFalse;
        }

        /// <summary>
        /// Reads the burn in time value.
        /// </summary>
        /// <returns>The burn in time value.</returns>
        public int ReadBurnInTimeValue()
        {
            if(!PhoenixBugMap.SupportsBurnInMonitoring(CheckRevlev()))
            {
                Log.InfoFormat("Firmware version does not support burn-in monitoring");
                return 0;
            }

            IPacket response = SendRaw(0x7F, 20);
            var time = ParserFactory.Instance.Create<PacketedInteger>().Parse(response);
            // A missing value reads as 0, which is also what unsupported firmware returns.
            return (int)(time.Value ?? 0);
        }

        /// <summary>
        /// Enables the burn in monitoring.
        /// </summary>
        /// <returns>The burn in monitoring.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public ReturnCode EnableBurnInMonitoring(bool enabled)
        {
            if(!PhoenixBugMap.SupportsBurnInMonitoring(CheckRevlev()))
            {
                Log.InfoFormat("Firmware version does not support burn-in monitoring");
                return ReturnCode.NotImplemented;
            }

            IPacket response = SendRaw(0x7F, 21, enabled ? (byte)0x01 : (byte)0x00);
            return response.GetPacketType() != PacketTypes.Broadcast ? ReturnCode.Unknown : ReturnCode.OK;
        }

        /// <summary>
        /// Gets the whitespace truncation enabled.
        /// </summary>
        /// <returns>The whitespace truncation enabled.</returns>
        public ReturnCode GetWhitespaceTruncationEnabled()
        {
            if (!PhoenixBugMap.SupportsWhitespaceTruncation(CheckRevlev()))
                return ReturnCode.FeatureNotSupportForVersion;

            IPacket response = SendRaw(0x7F, 22);
            var b = ParserFactory.Instance.Create<PacketedByte>().Parse(response);
            var p = b.Value ?? 0;
            return p == 0x01 ? ReturnCode.BooleanTrue : ReturnCode.BooleanFalse;
        }

        /// <summary>
        /// Sets the whitespace truncation enabled.
        /// </summary>
        /// <returns>The whitespace truncation enabled.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public ReturnCode EnableWhitespaceTruncation(bool enabled)
        {
            if (!PhoenixBugMap.SupportsWhitespaceTruncation(CheckRevlev()))
                return ReturnCode.FeatureNotSupportForVersion;

            IPacket response = SendRaw(0x7F, 23, enabled ? (byte)0x01 : (byte)0x00);
            return response.GetPacketType() != PacketTypes.Broadcast ? ReturnCode.Unknown : ReturnCode.OK;
        }

        /// <summary>
        /// Sets the incremental payout limit.
        /// </summary>
        /// <returns>The increment payout limit.</returns>
        /// <param name="limit">Limit.</param>
        public ReturnCode SetIncrementPayoutLimit(int limit)
        {
            if (!PhoenixBugMap.SupportsIncrementalPayout(CheckRevlev()))
                return ReturnCode.FeatureNotSupportForVersion;

            byte[] b = { 24 };
            // The payload is subcommand 24 followed by the limit bytes from ToBytesBe. A negative
            // limit is serialized as is, with no range check.
            b = b.Concat(limit.ToBytesBe());

            IPacket response = SendRaw(0x7F, b);
            return response.GetPacketType() != PacketTypes.Broadcast ? ReturnCode.Unknown : ReturnCode.OK;
        }

        /// <summary>
        /// Gets the incremental payout limit in cents.
        /// </summary>
        /// <returns>The incremental payout limit.</returns>
        public int GetIncrementalPayoutLimit()
        {
            if(!PhoenixBugMap.SupportsIncrementalPayout(CheckRevlev()))
            {
                Log.Warn("This firmware does not support GetIncrementalPayoutLimit");
                return 0;
            }

            IPacket response = SendRaw(0x7F, 25);
            var r = ParserFactory.Instance.Create<PacketedInteger>().Parse(response);
            // The limit is in cents, and 0 means unsupported firmware, no value in the reply, or a
            // limit actually set to zero.
            return (int)(r.Value ?? 0);
        }

        /// <summary>
        /// Sets the sentry payout configuration.
        /// </summary>
        /// <returns>The sentry payout config.</returns>
        /// <param name="config">Config.</param>
        public ReturnCode SetSentryPayoutConfig(SentryPayoutConfig config)
        {
            if (!PhoenixBugMap.SupportsSentryPayoutConfigParsing(CheckRevlev()))
            {
                Log.Error("Unit does not support sentry payout config parsing, command requires SEN2.0 v1.02 support or higher, command ");
                return ReturnCode.FeatureNotSupportForVersion;
            }

            // A null config returns ParsingIssue without contacting the printer, after the
            // firmware check has run.
            if (config == null)
                return ReturnCode.ParsingIssue;

            byte[] serialized = config.Serialize();
            byte[] data = new byte[] { 35 }.Concat(serialized);
            IPacket response = SendRaw(0x7F, data);
            var ret = ParserFactory.Instance.Create<ParseableReturnCode>().Parse(response);
            // The printer's reply is parsed into a ReturnCode and returned directly, rather than
            // being translated from the packet type.
            return ret.Value;
        }

        /// <summary>
        /// Gets the sentry payout configuration
        /// </summary>
        /// <returns>The sentry payout config.</returns>
        public SentryPayoutConfig GetSentryPayoutConfig()
        {
            if (!PhoenixBugMap.SupportsSentryPayoutConfigParsing(CheckRevlev()))
            {
                Log.Error("Unit does not support sentry payout config parsing, command requires SEN2.0 v1.02 support or higher, command ");
                return null;
            }

            IPacket response = SendRaw(0x7F, 34);
            var parser = ParserFactory.Instance.Create<SentryPayoutConfig>();
            // A parser ArgumentException is mapped to null, so null means either unsupported
            // firmware or a reply that could not be parsed.
            try
            {
                return parser.Parse(response);
            }
            catch(ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the twenty four hour clock option
        /// </summary>
        /// <returns>The twenty four hour clock.</returns>
        public bool GetTwentyFourHourClock()
        {
            if (!PhoenixBugMap.SupportsTwentyFourHourClock(CheckRevlev()))
            {
                Log.Error("Unit does not support 24 hour clock. Command requires SEN2.0 v1.14 support or higher.");
                return false;
            }

            IPacket response = SendRaw(0x7F, 36);
            var b = ParserFactory.Instance.Create<PacketedByte>().Parse(response);
            byte p = b.Value ?? 0;
            return p == 1;
        }

        /// <summary>
        /// Sets the twenty four hour clock.
        /// </summary>
        /// <returns>The twenty four hour clock.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public ReturnCode SetTwentyFourHourClock(bool enabled)
        {
            if (!PhoenixBugMap.SupportsTwentyFourHourClock(CheckRevlev()))
            {
                Log.Error("Unit does not support 24 hour clock. Command requires SEN2.0 v1.14 support or higher.");
                return ReturnCode.FeatureNotSupportForVersion;
            }

            IPacket response = SendRaw(0x7F, 37, (enabled ? (byte)1 : (byte)0));
            var b = ParserFactory.Instance.Create<ParseableReturnCode>().Parse(response);
            return b.Value;
        }

        /// <summary>
        /// Gets the multiline sentry configuration
        /// </summary>
        /// <returns>The sentry config2.</returns>
        public MultilineParsingConfig GetSentryConfig2()
        {
            if (!PhoenixBugMap.SupportsSentryConfig2(CheckRevlev()))
            {
                Log.Error("Unit does not support Sentry Configuration 2. Command requires SEN2.0 v1.15 or higher.");
                return null;
            }

            IPacket response = SendRaw(0x7F, 38);
            // The dupes bytes are fetched with a separate command and appended to the config
            // reply, so the parser sees one combined buffer. On firmware without dupes support,
            // the config is parsed without them.
            var dupes = GetSentryConfig2Dupes();
            var ret = ParserFactory.Instance.Create<MultilineParsingConfig>();
            if (dupes != null)
                response.Add(dupes);

            try
            {
                return ret.Parse(response);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the multiline sentry configuration
        /// </summary>
        /// <returns>The sentry config2.</returns>
        /// <param name="config">Config.</param>
        public ReturnCode SetSentryConfig2(MultilineParsingConfig config)
        {
            if (!PhoenixBugMap.SupportsSentryConfig2(CheckRevlev()))
            {
                Log.Error("Unit does not support Sentry Configuration 2. Command requires SEN2.0 v1.15 or higher.");
                return ReturnCode.FeatureNotSupportForVersion;
            }

            if (config == null)
                return ReturnCode.ParsingIssue;

            byte[] serialized = config.Serialize();
            byte[] data = new byte[] { 39 }.Concat(serialized);
            IPacket response = SendRaw(0x7F, data);
            var ret = ParserFactory.Instance.Create<ParseableReturnCode>().Parse(response);
            return ret.Value;
        }

        /// <summary>
        /// Sets the multiline sentry configuration dupes
        /// </summary>
        /// <returns>The sentry config2 dupes.</returns>
        /// <param name="config">Config.</param>
        public ReturnCode SetSentryConfig2Dupes(MultilineParsingConfig config)
        {
            if (!PhoenixBugMap.SupportsSentryDupesConfig2(CheckRevlev()))
            {
                Log.Error("Unit does not support Sentry Configuration 2. Command requires SEN2.0 v1.19 or higher.");
                return ReturnCode.FeatureNotSupportForVersion;
            }

            if (config == null)
                return ReturnCode.ParsingIssue;

            // Only the dupes part of the config is serialized, under subcommand 44.
            byte[] serialized = config.SerializeDupes();
            byte[] data = new byte[] { 44 }.Concat(serialized);
            IPacket response = SendRaw(0x7F, data);
            var ret = ParserFactory.Instance.Create<ParseableReturnCode>().Parse(response);
            return ret.Value;
        }

        /// <summary>
        /// Gets the multiline sentry configuration field dupes
        /// </summary>
        /// <returns>The sentry config2 dupes.</returns>
        public byte[] GetSentryConfig2Dupes()
        {
            if (!PhoenixBugMap.SupportsSentryDupesConfig2(CheckRevlev()))
            {
                Log.Error("Unit does not support Sentry Configuration 2. Command requires SEN2.0 v1.19 or higher.");
                return null;
            }

            IPacket response = SendRaw(0x7F, 40);
            return response.GetBytes();
        }

        /// <summary>
        /// Determines whether the quadavik pre-sentry keyword is enabled
        /// </summary>
        /// <returns><c>true</c> if this instance is quadavik pre sentry keyword enabled; otherwise, <c>false</c>.</returns>
        public bool GetQuadavikPreSentryKeywordEnabled()
        {
            if (!PhoenixBugMap.SupportsBanillaPreSentryKeyword(CheckRevlev()))
            {
                Log.Error("Unit does not support Quadavik Pre-Sentry Keyword. Command requires U33 v1.0 or higher.");
                return false;
            }

            IPacket response = SendRaw(0x7F, 40);
            var b = ParserFactory.Instance.Create<PacketedByte>().Parse(response);
            byte p = b.Value ?? 0;
            return p == 1;
        }

        /// <summary>
        /// Sets the quadavik pre sentry keyword enabled.
        /// </summary>
        /// <returns>The quadavik pre sentry keyword enabled.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public ReturnCode SetQuadavikPreSentryKeywordEnabled(bool enabled)
        {
            if (!PhoenixBugMap.SupportsBanillaPreSentryKeyword(CheckRevlev()))
            {
                Log.Error("Unit does not support Quadavik Pre-Sentry Keyword. Command requires U33 v1.0 or higher.");
                return ReturnCode.FeatureNotSupportForVersion;
            }

            IPacket response = SendRaw(0x7F, 41, (enabled ? (byte)1 : (byte)0));
            var b = ParserFactory.Instance.Create<ParseableReturnCode>().Parse(response);
            return b.Value;
        }

        /// <summary>
        /// Gets the minute resolution timestamp printing enabled.
        /// </summary>
        /// <returns>The minute resolution timestamp enabled.</returns>
        public ReturnCode GetMinuteResolutionTimestampEnabled()
        {
            if(!PhoenixBugMap.SupportsMinuteResolutionTimestamp(GetRevlev()))
            {
                Log.Warn("This firmware does not support Minute Resolution Timestamp.");
                return ReturnCode.FeatureNotSupportForVersion;
            }

            IPacket response = SendRaw(0x7F, 42);
            var b = ParserFactory.Instance.Create<PacketedByte>().Parse(response);
            var p = b.Value ?? 0;
            // Only exactly 0x01 counts as enabled, and a missing value reads as disabled.
            if (p != 0x01)
                return ReturnCode.BooleanFalse;
            return ReturnCode.BooleanTrue;
        }

        /// <summary>
        /// Sets the minute resolution timestamp.
        /// </summary>
        /// <returns>The minute resolution timestamp enabled.</returns>
        /// <param name="enable">If set to <c>true</c> enable.</param>
        public ReturnCode SetMinuteResolutionTimestampEnabled(bool enable)
        {
            if (!PhoenixBugMap.SupportsMinuteResolutionTimestamp(GetRevlev()))
            {
                Log.Warn("This firmware does not support Minute Resolution Timestamp.");
                return ReturnCode.FeatureNotSupportForVersion;
            }
            var p = SerialDevice.PacketLanguage;
            p.Add(0x7F);
            p.Add(0x2B);

            p.Add((byte)(enable ? 0x01 : 0x00));

            IPacket response = SerialDevice.SendCommand(p);
            return TranslatePacketResponse(response);
        }

        /// <summary>
        /// Gets the auto cut is enabled.
        /// </summary>
        /// <returns>The auto cut is enabled.</returns>
        public ReturnCode GetAutoCutIsEnabled()
        {
            var p = SerialDevice.PacketLanguage;
            p.Add(0x7F);
            p.Add(0x2D);

            IPacket response = SerialDevice.SendCommand(p);
            // Any reply that is not a raw data packet is reported as Timeout, even a status or
            // broadcast packet. Only 0x01 counts as enabled, and a missing value counts as 0,
            // meaning disabled.
            if (response.GetPacketType() != PacketTypes.Unknown)
                return ReturnCode.Timeout;

            var b = ParserFactory.Instance.Create<PacketedByte>().Parse(response);
            var val = b.Value ?? 0;
            return val != 0x01 ? ReturnCode.BooleanFalse : ReturnCode.BooleanTrue;
        }

        /// <summary>
        /// Gets the linefeed honored.
        /// </summary>
        /// <returns>The linefeed honored.</returns>
        public ReturnCode GetLinefeedHonored()
        {
            var p = SerialDevice.PacketLanguage;
            p.Add(0x7F);
            p.Add(0x2E);

            IPacket response = SerialDevice.SendCommand(p);
            // As with autocut, only raw data replies are read. Any non-zero value means honored.
            if (response.GetPacketType() != PacketTypes.Unknown)
                return ReturnCode.Timeout;
            var b = ParserFactory.Instance.Create<PacketedByte>().Parse(response);
            var v = b.Value ?? 0;
            return v > 0 ? ReturnCode.BooleanTrue : ReturnCode.BooleanFalse;
        }

        /// <summary>
        /// Gets the carriage honored.
        /// </summary>
        /// <returns>The carriage honored.</returns>
        public ReturnCode GetCarriageHonored()
        {
            var p = SerialDevice.PacketLanguage;
            p.Add(0x7F);
            p.Add(0x2F);

            IPacket response = SerialDevice.SendCommand(p);
            if (response.GetPacketType() != PacketTypes.Unknown)
                return ReturnCode.Timeout;

            var b = ParserFactory.Instance.Create<PacketedByte>().Parse(response);
            var v = b.Value ?? 0;
            return v > 0 ? ReturnCode.BooleanTrue : ReturnCode.BooleanFalse;
        }

        /// <summary>
        /// Gets the quadavik sn lock enabled.
        /// </summary>
        /// <returns>The quadavik sn lock enabled.</returns>
        public ReturnCode GetQuadavikSNLockEnabled()
        {
            var p = SerialDevice.PacketLanguage;
            p.Add(0x7F);
            p.Add(0x31);

            IPacket response = SerialDevice.SendCommand(p);
            if (response.GetPacketType() != PacketTypes.Unknown)
                return ReturnCode.Timeout;

            var b = ParserFactory.Instance.Create<PacketedByte>().Parse(response);
            var v = b.Value ?? 0;
            return v == 0x01 ? ReturnCode.BooleanTrue : ReturnCode.BooleanFalse;
        }

        /// <summary>
        /// Determines whether this instance is printer calibrated.
        /// </summary>
        public ReturnCode GetPrinterCalibrated()
        {
            var p = SerialDevice.PacketLanguage;
            p.Add(0x7F);
            p.Add(0x30);

            IPacket response = SerialDevice.SendCommand(p);
            // A raw data reply is required; its byte is 0 while the printer is not calibrated.
            if (response.GetPacketType() != PacketTypes.Unknown)
                return ReturnCode.Timeout;

            var b = ParserFactory.Instance.Create<PacketedByte>().Parse(response);
            return (b.Value ?? 0) == 0 ? ReturnCode.RETURN_CODE_CALIBRATION_ERROR : ReturnCode.OK;
        }

        /// <summary>
        /// Sets the quadavik SN lock enabled.
        /// </summary>
        /// <returns>The quadavik SN lock enabled.</returns>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        public ReturnCode SetQuadavikSNLockEnabled(bool enabled)
        {
            var p = SerialDevice.PacketLanguage;
            p.Add(0x7F);
            p.Add(0x32);

            p.Add((byte)(enabled ? 0x01 : 0x00));

            IPacket response = SerialDevice.SendCommand(p);
            return TranslatePacketResponse(response);
        }
        #endregion

        #region Private helpers

        /// <summary>
        /// Transmits a special command for the bootloader, thus should only be used in very
        /// specialized cases.  
        /// </summary>
        /// <returns>A T parseable instance, or default value for T</returns>
        /// <param name="cmd">Command to execute.</param>
        /// <param name="args">Arguments for the command</param>
        protected virtual T ExecuteBootloaderCommand<T>(byte cmd, params byte[] args) where T : IParseable
        {
            // The main device is stopped first because a second device is opened on the same port
            // with bootloader framing, and both cannot own the port at once. Start runs in the
            // finally block, so the main device resumes even when the bootloader exchange throws.
            // Any exception is logged and turned into default(T), which is null for reference
            // types, so callers must treat null as "no bootloader answer".
            SerialDevice.Stop();
            try
            {
                // The bootloader device uses MakeBuilder's default baud rate, not the rate this
                // printer was constructed with. The using block closes it before the main device
                // is restarted.
                using (var dev = new PTILegacyDevice<PhoenixBootloaderPacket>(MakeBuilder(SerialDevice.PortName)))
                {
                    IPacket response = dev.SendCommand(cmd, args);

                    var parser = ParserFactory.Instance.Create<T>();
                    return parser.Parse(response);
                }
            }
            catch(Exception exc)
            {
                Log.ErrorException("Failed to execute bootloader command.", exc);
                return default(T);
            }
            finally
            {
                SerialDevice.Start();
            }
        }

        /// <summary>
        /// Method to handle generic serial events
        /// </summary>
        protected void SerialDevice_OnSerialError(object sender, IOErrorEventArgs e)
        {
            // Try to close the connection
            try
            {
                // Closing is attempted first, and its own failure is ignored, so subscribers are
                // always notified even when the port is already gone.
                Close();
            }
            catch
            {
            }

            OnSerialErrorEvent?.Invoke(this, e);
        }
        #endregion
    }
}
