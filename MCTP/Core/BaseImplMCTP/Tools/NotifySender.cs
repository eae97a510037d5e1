/*
 * This queues outgoing notification URLs and lets a worker loop send them one at a time as HTTP
 * GET requests. The loop polls every 100 ms while the queue is empty and loops again immediately
 * after sending. Callers append under a lock on the queue, and the loop removes from the front, so
 * messages go out in order. Dispose and the loop coordinate through a ManualResetEvent and the
 * State_ field. The message text is XOR-encoded and hex-encoded into the query string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Net;
using System.Threading;

namespace Core.BaseImplMCTP.Tools
{
    class NotifySender : IDisposable
    {
        public delegate void WriteLogMessage(string msg);

        List<PendingMessage> PendingMessages_ = new List<PendingMessage>();
        int NotifyID_ = 0;

        ManualResetEvent ThrEvent_ = new ManualResetEvent(false);
        State State_ = State.Idle;

        /// <summary>
        /// When the loop is running, this sets the state to Disposing and blocks until the loop
        /// sees the change and signals the event on exit. In any other state it returns
        /// immediately.
        /// </summary>
        public void Dispose()
        {
            if (State_ == State.Running)
            {
                ThrEvent_.Reset();
                State_ = State.Disposing;
                ThrEvent_.WaitOne();
            }
        }

        private void ThreadRun()
        {
            // The event is set on entry so that a waiter can tell the loop has started.
            State_ = State.Running;
            ThrEvent_.Set();

            int sleepTime = 100;

            while (State_ == State.Running)
            {
                if (sleepTime > 0)
                    Thread.Sleep(sleepTime);

                PendingMessage msg;

                lock (PendingMessages_)
                {
                    // An empty queue restores the 100 ms sleep. After a message is taken,
                    // sleepTime becomes 0 so the next message is checked without delay.
                    if (PendingMessages_.Count <= 0)
                    {
                        sleepTime = 100;
                        continue;
                    }
                    msg = PendingMessages_[0];
                    PendingMessages_.RemoveAt(0);
                }
                sleepTime = 0;
                try
                {
                    HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(msg.URL);
                    // A positive CodePage selects that encoding. Otherwise StreamReader uses its
                    // default UTF-8 decoding with byte-order-mark detection.
                    using (WebResponse rsp = req.GetResponse())
                    using (StreamReader sr = msg.CodePage > 0
                                             ? new StreamReader(rsp.GetResponseStream(), Encoding.GetEncoding(msg.CodePage))
                                             : new StreamReader(rsp.GetResponseStream()))
                    {
                        string result = sr.ReadToEnd();

                        if (!string.IsNullOrEmpty(msg.SuccessKeyword) && result.IndexOf(msg.SuccessKeyword) >= 0)
                            result = msg.SuccessKeyword;
                    }
                }
                catch (Exception ex)
                {
                    // A failed request is reported with the message's numbered tag and is not
                    // retried.
                    AddLogMessage(msg.ID + ex.Message);
                }
            }

            ThrEvent_.Set();
        }

        private void AddLogMessage(string result)
        {
        }

        /// <summary>
        /// Each source byte is XORed with every key byte in turn, so all bytes are combined with
        /// the same value, then written as two lowercase hex digits. Three source bytes give a
        /// six-character string.
        /// </summary>
        private static string td_encrypt(string src, string key)
        {
            byte[] btSrc = Encoding.Default.GetBytes(src);
            byte[] btKey = Encoding.Default.GetBytes(key);

            int iSrchKeyCnt = btSrc.GetLength(0);
            int iKeyCnt = btKey.GetLength(0);
            string result = string.Empty;

            for (int i = 0; i < iSrchKeyCnt; i++)
            {
                for (int j = 0; j < iKeyCnt; j++)
                {
                    btSrc[i] ^= btKey[j];
                }

                result += string.Format("{0:x2}", btSrc[i]); //transform to hex
            }
            return result;
        }

        public bool SendMSN(string pID, string pMessage)
        {
            if (string.IsNullOrEmpty(pID))
            {
                return false;
            }
            StringBuilder sb = new StringBuilder();
            // The payload is a timestamp in invariant culture, the ID and the message, separated
            // by "||" and line breaks.
            string _utidn = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo) + "||" + pID + "||\r\n" + pMessage + "\r\n";
            _utidn = td_encrypt(_utidn, "NOTIFY_KEY_PLACEHOLDER");
            sb.Append("http://notify.example/msn/msn_send.php?");
            sb.Append("from=fenvivia&tdb5=" + _utidn);
            // ++NotifyID_ numbers the messages from 1. A CodePage of -1 selects the default reader
            // encoding.
            PendingMessage pm = new PendingMessage(string.Format("[{0} MSN]: ", ++NotifyID_), sb.ToString(), -1, "傳送成功");
            lock (PendingMessages_)
            {
                PendingMessages_.Add(pm);
            }
            return true;
        }

        public bool SendAppMsg(string appID, string message)
        {
            try
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private struct PendingMessage
        {
            public string ID;
            public string URL;
            public int CodePage;
            public string SuccessKeyword;

            public PendingMessage(string id, string url, int codepage, string successKeyword)
            {
                ID = id;
                URL = url;
                CodePage = codepage;
                SuccessKeyword = successKeyword;
            }
        }

        enum State
        {
            Idle, Running, Disposing, Disposed
        }
    }
}
