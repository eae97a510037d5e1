/*
 * Throttles order and cancel requests to a SorClient with a sliding window of recent send times.
 * SendSorRequest blocks the caller until the window allows another send, then forwards the message
 * under the order request code.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Core.BaseBroker.BaseSorBroker.SorCsApi;

namespace Core.BaseBroker.BaseSorBroker
{
    /// <summary>
    /// 送單/刪單請求的流量控制: 每 periodMs 毫秒最多送 maxCount 筆，超過時等到可送為止。maxCount 為 0 時不限制。
    /// </summary>
    public class SorFlowCtrlSender
    {
        /// <summary>
        /// 送單/刪單請求的訊息代碼 (回覆為同代碼的 Ack)
        /// </summary>
        public const uint MSG_ORDER_REQUEST = 0x81;

        private readonly SorClient _client;
        /// <summary>
        /// Send times in the current window, oldest first; the lock on this queue also guards the
        /// two limits.
        /// </summary>
        private readonly Queue<DateTime> _sent = new Queue<DateTime>();
        private int _maxCount;
        private int _periodMs;

        public SorFlowCtrlSender(SorClient client)
        {
            _client = client;
        }

        public void SetFlowCtrl(int maxCount, int periodMs)
        {
            lock (_sent)
            {
                _maxCount = maxCount;
                _periodMs = periodMs;
                // Clearing restarts the window under the new limits.
                _sent.Clear();
            }
        }

        public bool SendSorRequest(string msg)
        {
            lock (_sent)
            {
                if (_maxCount > 0)
                {
                    // Example with maxCount 2 and periodMs 1000: sends at 0 ms and 100 ms fill the
                    // window, so a third at 300 ms waits 700 ms, drops the 0 ms entry and records
                    // its own time.
                    while (_sent.Count > 0 && (DateTime.Now - _sent.Peek()).TotalMilliseconds >= _periodMs)
                        _sent.Dequeue();
                    if (_sent.Count >= _maxCount)
                    {
                        // The sleep happens while the lock is held, so other senders wait behind
                        // it and keep their order.
                        int wait = _periodMs - (int)(DateTime.Now - _sent.Peek()).TotalMilliseconds;
                        if (wait > 0) Thread.Sleep(wait);
                        _sent.Dequeue();
                    }
                    _sent.Enqueue(DateTime.Now);
                }
                _client.SendSorRequest(MSG_ORDER_REQUEST, msg);
                return true;
            }
        }
    }
}
