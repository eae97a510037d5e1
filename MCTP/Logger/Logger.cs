/*
 * Writes log lines to files, with one pooled logger for each folder and channel. WriteLog and its
 * Info, Warn and Error shortcuts build an entry and queue it under _lock. A background thread
 * takes up to BufferSize entries per pass, groups them by target file and appends each group in a
 * single write. It then passes the batch to a second queue, guarded by _elock, where another
 * background thread raises OnWritten for each entry. Failures are reported through OnLoggerError,
 * and Dispose clears the flags that keep both loops running.
 */
using Logger.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;

namespace Logger
{
    public delegate void LoggerError(string errMsg);

    public delegate void Written(MCLogger.LogInfo log);

    public class MCLogger : IDisposable
    {
        /// <summary>
        /// _lock guards _logQueue; _elock guards _eventQueue, so producers and the two threads
        /// never touch a queue at the same time.
        /// </summary>
        object _lock = new object();
        object _elock = new object();
        Queue<LogInfo> _logQueue = new Queue<LogInfo>();
        bool _writing = false;
        bool _eventSending = false;
        List<LogInfo> _writtenBuffer = new List<LogInfo>();
        int _bufferSize = _DEFAULT_BUFFER_SIZE;
        const int _DEFAULT_BUFFER_SIZE = 500;
        bool _writeGate = true;
        bool _eventGate = true;
        Queue<LogInfo> _eventQueue = new Queue<LogInfo>();

        string _channel, _path;

        private Thread _writeThread, _eventThread;

        private static object _singolLock = new object();

        /// <summary>
        /// Keyed by the normalized path + "\\" + channel, so callers asking for the same folder and
        /// channel share one instance and its threads.
        /// </summary>
        private static Dictionary<string, MCLogger> _pool = new Dictionary<string, MCLogger>();

        /// <summary>
        /// For example, GetInstance(null, "logs/") on Windows yields channel "Log", path "logs" and
        /// key "logs\Log".
        /// </summary>
        public static MCLogger GetInstance(string channel, string path, int buffer = _DEFAULT_BUFFER_SIZE)
        {
            channel = HandleingChannel(channel);
            path = HandleingPath(path);

            string key = path + "\\" + channel;

            MCLogger instance = null;

            lock (_singolLock)
            {
                if (!_pool.TryGetValue(key, out instance))
                {
                    instance = new MCLogger(channel, path, buffer);
                    _pool.Add(key, instance);
                }
            }

            // Runs for existing instances too, so the latest caller's buffer size replaces the
            // earlier one; values of zero or less are ignored by the setter.
            instance.BufferSize = buffer;

            return instance;
        }

        /// <summary>
        /// True while either queue holds entries or a pass is in progress, so a caller can wait on
        /// it before shutting down.
        /// </summary>
        public bool IsWorking
        {
            get { return IsWriting || IsOnWritten; }
        }

        public bool IsWriting
        {
            get { return _writing || _logQueue.Count > 0; }
        }

        public bool IsOnWritten
        {
            get { return _eventSending || _eventQueue.Count > 0; }
        }

        /// <summary>
        /// 每次async 寫入n筆
        /// </summary>
        public int BufferSize
        {
            get { return _bufferSize; }
            set { if (value > 0) _bufferSize = value; }
        }

        /// <summary>
        /// 依日期產生新LOG檔
        /// </summary>
        public bool IncreasingByDate { get; set; } = true;

        public event Written OnWritten;

        public event LoggerError OnLoggerError;

        /// <summary>
        /// Both threads are background threads, so they do not keep the process alive.
        /// </summary>
        private MCLogger(string channel, string path, int buffer)
        {
            this._channel = channel;
            this._path = path;
            this.BufferSize = buffer;

            this._writeThread = new Thread(Thread_WriteLog);
            this._writeThread.IsBackground = true;
            this._writeThread.Start();

            this._eventThread = new Thread(Thread_SendEvent);
            this._eventThread.IsBackground = true;
            this._eventThread.Start();
        }

        ~MCLogger()
        {
            Dispose();
        }

        /// <summary>
        /// Each loop stops at its next check of its gate, and entries still queued at that point
        /// are not written. The pool entry is removed only if it is this instance, so a newer
        /// logger under the same key stays registered.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this._writeGate = false;
                this._writeThread = null;

                this._eventGate = false;
                this._eventThread = null;

                lock (_singolLock)
                {
                    string key = this._path + "\\" + this._channel;
                    MCLogger current;
                    if (_pool.TryGetValue(key, out current) && ReferenceEquals(current, this))
                        _pool.Remove(key);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Polls every 100 ms while the queue is empty. With BufferSize 500 and 1200 entries
        /// queued, the passes take 500, 500 and then 200 entries.
        /// </summary>
        private void Thread_WriteLog()
        {
            while (_writeGate)
            {
                if (!(_logQueue.Count > 0))
                {
                    Thread.Sleep(100);
                    continue;
                }

                _writing = true;
                try
                {
                    lock (_lock)
                    {
                        for (int i = 0; i < BufferSize && _logQueue.Count > 0; i++)
                            _writtenBuffer.Add(_logQueue.Dequeue());
                    }

                    // Entries in one batch can target different files, for example when the date
                    // changes mid-batch, so each file gets its own single append.
                    var path = _writtenBuffer.GroupBy(o => o.Path).ToDictionary(k => k.Key, v => v.ToList()); //根據file pack

                    //write file
                    foreach (var file in path)
                    {
                        var p = file.Key;

                        string log = "";

                        foreach (var l in file.Value)
                            log += l.LogMsg + "\n";

                        var finfo = new FileInfo(p);
                        if (!finfo.Directory.Exists) finfo.Directory.Create(); //不存在則新建

                        using (StreamWriter w = new StreamWriter(p, true, Encoding.Default))
                        {
                            w.Write(log.ToString()); //one IO of each file.
                        }
                    }

                }
                catch (Exception e)
                {
                    OnLoggerError?.Invoke("Logger寫入錯誤 原因:" + e.Message + "|" + e.StackTrace);
                }
                finally
                {
                    // Runs even after a failed write, so OnWritten subscribers receive every
                    // batch. The buffer is then cleared for the next pass.
                    SendWrittenEvent(_writtenBuffer); //事件

                    _writtenBuffer.Clear();

                    _writing = false;
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of the queue and clears it under _elock, then raises events outside the
        /// lock so slow handlers do not block the write thread.
        /// </summary>
        private void Thread_SendEvent()
        {
            while (_eventGate)
            {
                if (!(_eventQueue.Count > 0))
                {
                    Thread.Sleep(100);
                    continue;
                }

                _eventSending = true;
                try
                {
                    List<LogInfo> infos = null;

                    lock (_elock)
                    {
                        infos = _eventQueue.ToList();
                        _eventQueue.Clear();
                    }

                    foreach (var info in infos)
                        OnWritten?.Invoke(info);
                }
                catch (Exception e)
                {
                    // Wrapped so that a throwing error handler cannot end this thread's loop.
                    try { OnLoggerError?.Invoke("Logger事件錯誤 原因:" + e.Message + "|" + e.StackTrace); } catch (Exception) { }
                }
                finally
                {
                    _eventSending = false;
                }
            }
        }

        /// <summary>
        /// Null or empty input falls back to the application base directory. Otherwise forward
        /// slashes become the platform separator and one trailing separator is trimmed, so
        /// "logs/app/" becomes "logs\app" on Windows.
        /// </summary>
        private static string HandleingPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return AppDomain.CurrentDomain.BaseDirectory;

            var p = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);//換路徑斜線

            if (p[p.Length - 1] == Path.DirectorySeparatorChar) //看尾端是不是有斜線 有就把斜線去掉
                return p.Substring(0, p.Length - 1);

            return p;
        }

        private static string HandleingChannel(string channel)
        {
            if (string.IsNullOrEmpty(channel))
                return "Log";

            return channel;
        }

        /// <summary>
        /// The target file is fixed here, at call time, not when the entry is written. The line is
        /// built from the date, TimeOfDay, the type's Description text in brackets and then the
        /// message. The entry is returned as soon as it is queued, before it reaches the file.
        /// </summary>
        public LogInfo WriteLog(ELogType type, string message)
        {
            DateTime dt = DateTime.Now;

            string path = GetCurrentPath(type, dt);

            string log = string.Format("{0} {1}[{2}]: {3}", dt.ToString("yyyy/MM/dd"), dt.TimeOfDay, type.GetEnumDescription(), message);

            var info = new LogInfo()
            {
                Type = type,
                Channel = _channel,
                Path = path,
                OrigMsg = message,
                LogMsg = log,
                LogTime = dt
            };

            lock (_lock) //寫入佇列
            {
                _logQueue.Enqueue(info);
            }

            return info;
        }

        public LogInfo Info(string message)
        {
            return WriteLog(ELogType.Info, message);
        }

        public LogInfo Warn(string message)
        {
            return WriteLog(ELogType.Warn, message);
        }

        public LogInfo Error(string message)
        {
            return WriteLog(ELogType.Error, message);
        }

        /// <summary>
        /// With _path "C:\logs", channel "Log" and IncreasingByDate true, this gives
        /// "C:\logs\Log_yyyyMMdd.log"; without the date it gives "C:\logs\Log.log".
        /// </summary>
        private string GetCurrentPath(ELogType type, DateTime dt)
        {
            string path = _path + "\\" + _channel;

            if (IncreasingByDate)
                path += "_" + dt.ToString("yyyyMMdd");

            path += (".log");

            return path;
        }

        private void SendWrittenEvent(IEnumerable<LogInfo> infos)
        {
            lock (_elock) //寫入佇列
            {
                foreach (var info in infos)
                    _eventQueue.Enqueue(info);
            }
        }

        /// <summary>
        /// The setters are internal, so only this assembly fills in entries; handlers receive
        /// copies of them.
        /// </summary>
        public struct LogInfo
        {
            public ELogType Type { get; internal set; }
            public string Channel { get; internal set; }
            public string Path { get; internal set; }
            public DateTime LogTime { get; internal set; }
            public string OrigMsg { get; internal set; }
            public string LogMsg { get; internal set; }
        }
    }

    public enum ELogType
    {
        [Description("訊息")]
        Info = 0,
        [Description("警示")]
        Warn = 1,
        [Description("錯誤")]
        Error = 2
    }
}
