/*
 * Main accepts only the brand argument yf or tallalio and builds a Host. The Host constructor
 * creates that brand's plug-in, property window and login function, and starts the quote pipe
 * server. A hidden control on the main thread gives the stdin reader thread a target for Invoke,
 * so each command runs on the thread that runs Application.Run. The trader parameters object is
 * shared by the buy, sell, modify, params, save, load and properties commands: params and load
 * replace it, and the order commands pass it to the plug-in.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ATPluginInterface;
using Core.BaseImplMCTP;
using Core.BaseImplMCTP.AP_Side.TraderAdditionalForm;

namespace HostExample
{
    /// <summary>
    /// Does the MC host's part for one brand's plug-in: creates its ImplMCTP, receives and prints its
    /// callbacks, serves ticks on the quote pipe and makes the host's interface calls, one command
    /// a line on standard input (see Help). The calls run on the thread that created the plug-in,
    /// which handles the plug-in's window messages in between, as the host's UI thread does.
    /// </summary>
    internal sealed class Host : MTPA_HOST_ITradingPluginEvents, MTPA_HOST_ITradingPluginEvents3, MTPA_HOST_ITradingPlugin
    {
        /// <summary>
        /// Printed for any first word that no case matches, which is how "help" reaches it.
        /// </summary>
        private const string Help = @"commands:
  initialize | connect | disconnect | connected | accounts
  trader BROKERSYMBOL TRADERID                 CreateTrader
  buy|sell TRADERID BROKERSYMBOL ACCOUNT QTY [LIMIT]   PlaceOrder (market without LIMIT)
  modify TRADERID ORDERID BROKERSYMBOL ACCOUNT QTY LIMIT
  cancel TRADERID ORDERID
  symbol EXCHANGE SYMBOL ROOT EXPIRY(yyyy-MM-dd) POINTVALUE   host symbol -> broker symbol
  info BROKERSYMBOL                            broker symbol -> host symbol
  subscribe BROKERSYMBOL                       SubscribeToRT
  tick EXCHANGE SYMBOL PRICE                   a tick on the quote pipe
  params GROUP ACCOUNT                         the trader parameters the host keeps
  save | load BASE64                           serialize / deserialize the trader parameters
  properties BROKERSYMBOL                      the plug-in's property window
  login                                        the launcher's login dialog
  quit";

        private readonly BaseImplMCTP _plugin;
        private readonly MCPropertyDlg _propertyDlg;
        private readonly Func<string> _login;
        private readonly string _pipeName;
        private NamedPipeServerStream _pipe;
        /// <summary>
        /// Stays null until a reader connects to the pipe, and is then set from the connection
        /// callback on another thread.
        /// </summary>
        private StreamWriter _ticks;

        /// <summary>
        /// Starts as an empty parameter object, so orders can be placed before params or load has
        /// been used.
        /// </summary>
        public object TraderAdditionalParams { get; set; } = new TraderAdditionalParams();
        public object Plugin => _plugin;

        private Host(string brand)
        {
            // Main has already lower-cased the brand and allows only yf and tallalio, so the else
            // branch is always tallalio.
            if (brand == "yf")
            {
                _plugin = new MCTP.YF.ImplMCTP();
                _propertyDlg = new MCTP.YF.YFPropertyDlg();
                // The dialog appears only when the login command calls this function. It prints
                // "user licence" when the dialog returns true and "refused" otherwise.
                _login = () => new RALVERIX.FenviviaLogin().ShowLoginDialog(out string user, out string licence) ? user + " " + licence : "refused";
                _pipeName = "ObbeRaGuidePipe";
            }
            else
            {
                _plugin = new MCTP.TallaLio.ImplMCTP();
                _propertyDlg = new MCTP.TallaLio.YFPropertyDlg();
                _login = () => new DallaTix.FenviviaLogin().ShowLoginDialog(out string user, out string licence) ? user + " " + licence : "refused";
                _pipeName = "TallaLioGuidePipe";
            }
            // The name the plug-in passes to FunInitalQuot for its kind.
            _pipeName += (IntPtr.Size == 8 ? "64" : "") + "_v12";
            // With the suffix, tallalio in a 64-bit process serves TallaLioGuidePipe64_v12, and in
            // a 32-bit process TallaLioGuidePipe_v12.
            ServePipe();
        }

        private void ServePipe()
        {
            // Write-only, byte mode, and one instance at a time. The asynchronous option lets the
            // wait below return at once instead of blocking the constructor.
            _pipe = new NamedPipeServerStream(_pipeName, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            // Runs once, when the first reader connects. No new wait is started afterwards.
            _pipe.BeginWaitForConnection(r =>
            {
                _pipe.EndWaitForConnection(r);
                // UTF-8 without a byte-order mark keeps the reader's first line free of a BOM.
                // AutoFlush sends each tick line out at WriteLine instead of leaving it in the
                // buffer.
                _ticks = new StreamWriter(_pipe, new UTF8Encoding(false)) { AutoFlush = true };
                Console.WriteLine("quote pipe " + _pipeName + ": reader connected");
            }, null);
        }

        #region host callbacks
        public void OnRealTime(string BrokerSymbolName, MTPA_RTPriceType TickType, double TickValue)
            => Console.WriteLine($"OnRealTime {BrokerSymbolName} {TickType} {TickValue}");
        public void OnConnectionState(MTPA_ConnectionState ConnectionState, string Message)
            => Console.WriteLine($"OnConnectionState {ConnectionState} {Message}");
        public void OnAccountUpdates(string Account, MTPA_AccountAttribites Attribute, double Value)
            => Console.WriteLine($"OnAccountUpdates {Account} {Attribute} {Value}");
        public void OnOrderState(string brokerSymbolName, string account, int orderID, MTPA_SOrder3 Order, MTPA_OrdrsStatus OrderStatus, int FilledQuantity, double AvgFilledPrice, double LastFilledPrice, string BrokerOrderID, string informativeMessage)
            => Console.WriteLine($"OnOrderState {orderID} {OrderStatus} {Order.Action} {Order.Quantity}@{Order.LimitPrice} filled {FilledQuantity}@{AvgFilledPrice} last {LastFilledPrice} {brokerSymbolName} {account} {BrokerOrderID} {informativeMessage}");
        public void OnMarketPosition(string brokerSymbolName, string account, int marketPosition, double price)
            => Console.WriteLine($"OnMarketPosition {brokerSymbolName} {account} {marketPosition}@{price}");
        public void OnPositionUpdates(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, double Value)
            => Console.WriteLine($"OnPositionUpdates {BrokerSymbolName} {Account} {Attribute} {Value}");
        #endregion

        /// <summary>
        /// Invariant culture makes "4500.25" parse with a dot whatever the machine's locale. Bad
        /// text throws, and the command loop prints the exception as "error: ...".
        /// </summary>
        private static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// An entry order: with a limit it becomes a limit order at that price, without one a
        /// market order with LimitPrice 0. For example, "buy 7 ES ACC 2 4500.25" gives Buy,
        /// quantity 2 at 4500.25, and "sell 7 ES ACC 2" gives a market sell.
        /// </summary>
        private static MTPA_SOrder3 Order(MTPA_OrdrActn action, int quantity, double? limit) => new MTPA_SOrder3
        {
            Action = action, Type = MTPA_OrdrType.eMTPA_OT_Entry, Quantity = quantity,
            Category = limit.HasValue ? MTPA_OrdrCtgry.eMTPA_OC_Limit : MTPA_OrdrCtgry.eMTPA_OC_Market, LimitPrice = limit ?? 0
        };

        /// <summary>
        /// a[0] is the command and the rest are its words. A missing word throws
        /// IndexOutOfRangeException, and a plug-in that lacks a cast interface throws
        /// InvalidCastException; the caller prints both.
        /// </summary>
        private void Run(string[] a)
        {
            switch (a[0])
            {
                case "initialize": ((MTPA_ITradingPlugin)_plugin).Initialize(this); break;
                case "connect": ((MTPA_ITradingPlugin)_plugin).Connect(null); break;
                case "disconnect": ((MTPA_ITradingPlugin)_plugin).Disconnect(); break;
                case "connected": Console.WriteLine(((MTPA_ITradingPlugin)_plugin).IsConnected); break;
                case "accounts": Console.WriteLine(string.Join(" ", ((MTPA_ITradingPluginInfo2)_plugin).Accounts)); break;
                case "trader": ((MTPA_ITradingPlugin)_plugin).CreateTrader(a[1], int.Parse(a[2])); break;
                case "buy":
                case "sell":
                    // a[1] is the trader id, a[2] the broker symbol and a[3] the account. The
                    // printed id is what modify and cancel take as ORDERID.
                    int id = ((MTPA_ITradingPlugin3)_plugin).PlaceOrder(int.Parse(a[1]), a[2], a[3], TraderAdditionalParams,
                        Order(a[0] == "buy" ? MTPA_OrdrActn.eMTPA_OA_Buy : MTPA_OrdrActn.eMTPA_OA_Sell, int.Parse(a[4]), a.Length > 5 ? Num(a[5]) : (double?)null));
                    Console.WriteLine("order " + id);
                    break;
                case "modify":
                    ((MTPA_ITradingPluginOrders3Modify)_plugin).ModifyOrder(int.Parse(a[1]), int.Parse(a[2]), a[3], a[4], TraderAdditionalParams,
                        Order(MTPA_OrdrActn.eMTPA_OA_Buy, int.Parse(a[5]), Num(a[6])), MTPA_ModifiableOrderFields.eMTPA_MOF_Price | MTPA_ModifiableOrderFields.eMTPA_MOF_Quantity);
                    break;
                case "cancel": ((MTPA_ITradingPlugin)_plugin).CancelOrder(int.Parse(a[1]), int.Parse(a[2])); break;
                case "symbol":
                    // The category is always future. The expiry must parse as a date under
                    // invariant culture.
                    Console.WriteLine(((MTPA_ITradingPluginSymbology3)_plugin).get_BrokerSymbolName(new MTPA_MCSymbolInfo2
                    {
                        SymbolExchange = a[1], SymbolName = a[2], SymbolRoot = a[3], SymbolCategory = MTPA_MCSymbolCategories.eMTPA_MCSC_FUTURE,
                        SymbolExpiry = DateTime.Parse(a[4], CultureInfo.InvariantCulture), BigPointValue = Num(a[5])
                    }));
                    break;
                case "info":
                    MTPA_MCSymbolInfo2 info = ((MTPA_ITradingPluginSymbology3)_plugin)[a[1]];
                    Console.WriteLine($"{info.SymbolCategory} {info.SymbolExchange} {info.SymbolName} {info.SymbolRoot} {info.SymbolExpiry:yyyy-MM-dd} {info.BigPointValue}");
                    break;
                case "subscribe": ((MTPA_ITradingPluginSymbology)_plugin).SubscribeToRT(a[1]); break;
                case "tick":
                    // Ticks go out unparsed as "EXCHANGE,SYMBOL,PRICE": "tick CME ES 4500.25"
                    // writes the line "CME,ES,4500.25".
                    if (_ticks == null)
                        Console.WriteLine("no quote reader on " + _pipeName + " (the plug-in opens it once connected)");
                    else
                        _ticks.WriteLine(a[1] + "," + a[2] + "," + a[3]);
                    break;
                case "params":
                    var p = new TraderAdditionalParams();
                    // The account is optional and becomes an empty string when left out. The new
                    // object replaces the previous parameters.
                    p.ParseAccountInformation(a[1], a.Length > 2 ? a[2] : "");
                    TraderAdditionalParams = p;
                    Console.WriteLine(p);
                    break;
                // Base64 keeps the plug-in's bytes on one console line, so the text printed here
                // can be pasted back into load.
                case "save": Console.WriteLine(Convert.ToBase64String(((MTPA_ITPSerializable)_plugin).SerializeTraderAdditionalParams(TraderAdditionalParams))); break;
                case "load":
                    TraderAdditionalParams = ((MTPA_ITPSerializable)_plugin).DeSerializeTraderAdditionalParams(Convert.FromBase64String(a[1]));
                    Console.WriteLine(TraderAdditionalParams);
                    break;
                case "properties":
                    // The window gets this host and the host symbol for the broker symbol. A false
                    // result prints "cancelled".
                    bool ok = ((MTPA_ITradingPluginPropertiesWindow2)_propertyDlg).ShowProperties(0, this, ((MTPA_ITradingPluginSymbology3)_plugin)[a[1]]);
                    Console.WriteLine(ok ? "properties: " + TraderAdditionalParams : "properties: cancelled");
                    break;
                case "login": Console.WriteLine("login: " + _login()); break;
                default: Console.WriteLine(Help); break;
            }
        }

        /// <summary>
        /// The property window and the login dialog are Windows Forms windows shown on this thread,
        /// which therefore has to be single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            string brand = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            // Any other value, or no argument, prints the usage line and exits before anything is
            // created.
            if (brand != "yf" && brand != "tallalio")
            {
                Console.WriteLine("usage: HostExample.exe yf|tallalio");
                return;
            }
            var host = new Host(brand);
            var ui = new Control();
            // Creating the handle here binds the control to the main thread. Control.Invoke throws
            // while no handle exists, so without this the reader thread could not marshal
            // commands.
            ui.CreateControl();
            Console.WriteLine(brand + " plug-in created; 'help' lists the commands");
            // Standard input is read on a background thread because the main thread is busy
            // pumping messages in Application.Run.
            new Thread(() =>
            {
                string line;
                // Reading stops at end of input, when ReadLine returns null, or at a line that
                // trims to "quit".
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    // Removing empty entries makes repeated spaces harmless. A blank line yields
                    // no words and is skipped.
                    string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (a.Length > 0)
                        ui.Invoke((Action)(() =>
                        {
                            // Catching inside the delegate keeps the exception on the main thread.
                            // Otherwise Invoke would rethrow it on the reader thread and end the
                            // loop.
                            try { host.Run(a); }
                            catch (Exception ex) { Console.WriteLine("error: " + ex.Message); }
                        }));
                }
                // ExitThread makes Application.Run return on the main thread. BeginInvoke lets the
                // reader thread finish without waiting for that.
                ui.BeginInvoke((Action)Application.ExitThread);
            }) { IsBackground = true }.Start();
            Application.Run();
            // Ends the process with code 0 without waiting for foreground threads that may still
            // be running.
            Environment.Exit(0);
        }
    }
}
