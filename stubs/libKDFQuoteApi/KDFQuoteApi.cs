// Stand-in for the quote library libKDFQuoteApi (KDFQuoteApi, TradeSessionState), from which BaseImplMCTP takes
// prices for the chart's real-time feed, for market orders and for the order engine's price triggers.
// It reads the ticks that the host serves on the named pipe whose name the plug-in passes to
// FunInitalQuot(kind, pipeName); Connect(timeout) opens the pipe (on Mono under Linux a Unix socket).
//
// The pipe carries UTF-8 text lines, written by the host and only read here:
//   exchange,symbol,price[,bid,ask]   a tick; numbers in invariant culture ('.' decimal point); bid and ask
//                                     default to the price. Example: TAIFEX,TXF,17250
//   !source,state,message             a data feed source's state, passed on as OnDataFeedSourceState
// A tick sets the last price that FunGetQuote answers, raises OnDisplay when the symbol is subscribed with
// FunSubscribeCommodity(exch, symbol, true, false) (chart feed) and OnReceive, with the local date (yyyyMMdd)
// and time (HHmmss), when it is subscribed with FunSubscribeCommodity(exch, symbol, true, true) (price triggers).
// OnConnectState codes: 1 = connected to the pipe, 0 = not connected (connect failed, pipe closed, Disconnect).
// The pipe carries no trading-session state, so OnSubscribeState is never raised.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace libKDFQuoteApi
{
    public enum TradeSessionState
    {
    }

    public class KDFQuoteApi
    {
        public delegate void OnLogEvent(string cMsg);
        public delegate void OnTraceLogEvent(string cMsg);
        public delegate void OnErrorLogEvent(string cMsg);
        public delegate void OnConnectStateEvent(int iState, string msg);
        public delegate void OnDisplayEvent(string cExch, string cComm, double dTickPrice, double dBidPrice, double dAskPrice);
        public delegate bool OnReceiveEvent(string exch, string symbol, int tickDate, int tickTime, double tickPrice);
        public delegate void OnSubscribeStateEvent(TradeSessionState iState, string cExch, string cComm);
        public delegate void OnDataFeedSourceStateEvent(string source, string iState, string msg);
        public delegate void OnDataFeedSourceStateLogEvent(string cMsg);

        public event OnLogEvent OnLog;
        public event OnTraceLogEvent OnTraceLog;
        public event OnErrorLogEvent OnErrorLog;
        public event OnConnectStateEvent OnConnectState;
        public event OnDisplayEvent OnDisplay;
        public event OnReceiveEvent OnReceive;
        public event OnSubscribeStateEvent OnSubscribeState;
        public event OnDataFeedSourceStateEvent OnDataFeedSourceState;
        public event OnDataFeedSourceStateLogEvent OnDataFeedSourceStateLog;

        private readonly object _lock = new object();
        private readonly HashSet<string> _displaySymbols = new HashSet<string>();
        private readonly HashSet<string> _receiveSymbols = new HashSet<string>();
        private readonly Dictionary<string, double> _lastPrices = new Dictionary<string, double>();
        private string _pipeName;
        private NamedPipeClientStream _pipe;

        /// <summary>
        /// The allow key is the caller's licence to the real library; the stand-in has nothing to check it against.
        /// </summary>
        public KDFQuoteApi(string allowKey)
        {
        }

        public void FunInitalQuot(int kind, string pipeName)
        {
            _pipeName = pipeName;
            OnLog?.Invoke(string.Format("Quote kind {0}, pipe {1}", kind, pipeName));
        }

        /// <summary>
        /// Opens the pipe on a reader thread, waiting at most timeout milliseconds for the host to serve it.
        /// </summary>
        public void Connect(int timeout)
        {
            NamedPipeClientStream pipe;
            lock (_lock)
            {
                if (_pipe != null)
                    return;
                if (_pipeName == null)
                {
                    OnErrorLog?.Invoke("Connect before FunInitalQuot: no pipe name");
                    return;
                }
                pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.In);
                _pipe = pipe;
            }
            new Thread(() => Read(pipe, timeout)) { IsBackground = true, Name = "KDFQuoteApi " + _pipeName }.Start();
        }

        public void Disconnect()
        {
            NamedPipeClientStream pipe = _pipe;
            if (pipe != null && Detach(pipe))
                OnConnectState?.Invoke(0, "Disconnect");
        }

        public void FunSubscribeCommodity(string exch, string symbol, bool subscribe, bool forReceive)
        {
            HashSet<string> symbols = forReceive ? _receiveSymbols : _displaySymbols;
            lock (_lock)
            {
                if (subscribe)
                    symbols.Add(Key(exch, symbol));
                else
                    symbols.Remove(Key(exch, symbol));
            }
            OnTraceLog?.Invoke(string.Format("{0} {1} {2} ({3})", subscribe ? "Subscribe" : "Unsubscribe", exch, symbol, forReceive ? "receive" : "display"));
        }

        public bool FunGetQuote(string exch, string symbol, out double price)
        {
            lock (_lock)
            {
                return _lastPrices.TryGetValue(Key(exch, symbol), out price);
            }
        }

        private static string Key(string exch, string symbol)
        {
            return exch + "," + symbol;
        }

        private bool Detach(NamedPipeClientStream pipe)
        {
            lock (_lock)
            {
                if (_pipe != pipe)
                    return false;
                _pipe = null;
            }
            pipe.Dispose();
            return true;
        }

        private void Read(NamedPipeClientStream pipe, int timeout)
        {
            try
            {
                pipe.Connect(timeout);
            }
            catch (Exception ex)
            {
                if (Detach(pipe))
                {
                    OnErrorLog?.Invoke(string.Format("Pipe {0} not reached: {1}", _pipeName, ex.Message));
                    OnConnectState?.Invoke(0, ex.Message);
                }
                return;
            }
            OnLog?.Invoke("Connected to pipe " + _pipeName);
            OnConnectState?.Invoke(1, "Connected");
            try
            {
                using (var reader = new StreamReader(pipe, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null && _pipe == pipe)
                        Take(line.Trim());
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            if (Detach(pipe))
                OnConnectState?.Invoke(0, "Pipe closed");
        }

        private void Take(string line)
        {
            if (line.Length == 0)
                return;
            string[] fields = line.Split(',');
            if (line[0] == '!' && fields.Length >= 3)
            {
                string message = string.Join(",", fields, 2, fields.Length - 2);
                OnDataFeedSourceStateLog?.Invoke(string.Format("{0}: {1} {2}", fields[0].Substring(1), fields[1], message));
                OnDataFeedSourceState?.Invoke(fields[0].Substring(1), fields[1], message);
                return;
            }
            double price, bid, ask;
            if (!((fields.Length == 3 || fields.Length == 5)
                  && double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out price)))
            {
                OnErrorLog?.Invoke("Unreadable quote line: " + line);
                return;
            }
            bid = ask = price;
            if (fields.Length == 5
                && !(double.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out bid)
                     && double.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out ask)))
            {
                OnErrorLog?.Invoke("Unreadable quote line: " + line);
                return;
            }

            string exch = fields[0], symbol = fields[1], key = Key(exch, symbol);
            bool display, receive;
            lock (_lock)
            {
                _lastPrices[key] = price;
                display = _displaySymbols.Contains(key);
                receive = _receiveSymbols.Contains(key);
            }
            if (display)
                OnDisplay?.Invoke(exch, symbol, price, bid, ask);
            if (receive && OnReceive != null)
            {
                DateTime now = DateTime.Now;
                OnReceive(exch, symbol, now.Year * 10000 + now.Month * 100 + now.Day, now.Hour * 10000 + now.Minute * 100 + now.Second, price);
            }
        }
    }
}
