/*
 * Wraps a Dictionary so that the indexer, Keys, Values, Add, Remove, Clear and enumeration run
 * under one private monitor, waiting at most a set timeout before throwing TimeoutException. The
 * LockProcess helpers hold the lock around a single base call. GetEnumerator either keeps the lock
 * for the whole loop until the enumerator is disposed, or copies the pairs under the lock. Members
 * are hidden with new, not overridden, so only calls made through this class's type take the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections;

namespace PriteLio
{
    /// <summary>Thread-Safe Dictionary&lt;TKey,TValue&gt;</summary>
    public class GARRERIADictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {

        /// <summary>是否要在foreach的時候+上同步鎖</summary>
        public bool LockWholeTimeWhenForeach { get; set; } = true;

        private TimeSpan _timeout;

        /// <summary>
        /// Built on each failure, so a 10000 ms timeout reads as 10 seconds.
        /// </summary>
        private string TIMEOUT_ERRORSTRING => $"超時:執行序鎖超過{_timeout.TotalSeconds}秒尚未進入";

        public GARRERIADictionary(TimeSpan timeout, bool lockWhenForeach = true)
        {
            this._timeout = timeout;
            this.LockWholeTimeWhenForeach = lockWhenForeach;
        }
        /// <summary>建立一個Thread-Safe的Dictionary</summary>
        /// <param name="timeout">超時時間(ms)</param>
        public GARRERIADictionary(int timeout = 10000, bool lockWhenForeach = true)
        {
            // Milliseconds become a TimeSpan, so the default 10000 waits ten seconds per lock
            // attempt.
            this._timeout = TimeSpan.FromMilliseconds(timeout);
            this.LockWholeTimeWhenForeach = lockWhenForeach;
        }

        /// <summary>
        /// One lock shared by every member and handed to Enumerator, so a locked foreach blocks all
        /// other locked calls.
        /// </summary>
        private object _locker = new object();
        /// <summary>
        /// Releases the lock in finally even if the action throws; if the lock isn't obtained in
        /// time, the action never runs.
        /// </summary>
        private void LockProcess(Action action)
        {
            if (Monitor.TryEnter(_locker, _timeout))
            {
                try
                {
                    action.Invoke();
                }
                finally
                {
                    Monitor.Exit(_locker);
                }
            }
            else throw new TimeoutException(TIMEOUT_ERRORSTRING);
        }
        private T LockProcess<T>(Func<T> action)
        {
            // This default is never returned: either the action's result comes back or an
            // exception is thrown.
            T result = default(T);
            if (Monitor.TryEnter(_locker, _timeout))
            {
                try
                {
                    result = action.Invoke();
                }
                finally
                {
                    Monitor.Exit(_locker);
                }
            }
            else throw new TimeoutException(TIMEOUT_ERRORSTRING);
            return result;
        }

        public new TValue this[TKey key]
        {
            get =>
                LockProcess(() =>
                {
                    return base[key];
                });
            set =>
                LockProcess(() =>
                {
                    base[key] = value;
                });
        }

        public new ValueCollection Values
        {
            get =>
                LockProcess(() =>
                {
                    // Only fetching the collection is locked; reading the returned base view
                    // happens outside the lock.
                    return base.Values;
                });
        }

        public new KeyCollection Keys
        {
            get =>
                LockProcess(() =>
                {
                    return base.Keys;
                });
        }

        public new void Add(TKey key, TValue value)
        {
            LockProcess(() =>
            {
                base.Add(key, value);
            });
        }

        public new bool Remove(TKey key)
        {
            return LockProcess(() =>
            {
                return base.Remove(key);
            });
        }

        public new void Clear()
        {
            LockProcess(() =>
            {
                base.Clear();
            });
        }


        /// <summary>
        /// Takes no lock itself; it owns the lock GetEnumerator already entered.
        /// </summary>
        private class Enumerator : IEnumerator<KeyValuePair<TKey, TValue>>
        {

            private object padlock;
            private IEnumerator<KeyValuePair<TKey, TValue>> baseEnumerator;

            public Enumerator(Dictionary<TKey, TValue> dict, object padlock)
            {
                this.padlock = padlock;
                baseEnumerator = dict.GetEnumerator();
            }


            public KeyValuePair<TKey, TValue> Current => baseEnumerator.Current;

            object IEnumerator.Current => this.Current;

            public void Dispose()
            {
                baseEnumerator.Dispose();
                // Monitor.Exit must run on the thread that entered, so the enumerator must be
                // disposed on that thread, as foreach does.
                Monitor.Exit(padlock);
            }

            public bool MoveNext()
            {
                return baseEnumerator.MoveNext();
            }

            public void Reset()
            {
                baseEnumerator.Reset();
            }
        }

        public new IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // The true branch returns while still holding the lock, so other threads' locked calls
            // wait and may time out until the enumerator is disposed.
            if (LockWholeTimeWhenForeach)
            {
                // = false時只會在創造IEnumerator物件時鎖住物件，但迴圈時並不會鎖住
                // = true時會連同迴圈時也鎖住物件
                if (Monitor.TryEnter(_locker, _timeout))
                    return new Enumerator(this, _locker);
                else throw new TimeoutException(TIMEOUT_ERRORSTRING);
            }
            else
            {
                if (Monitor.TryEnter(_locker, _timeout))
                {
                    List<KeyValuePair<TKey, TValue>> result;
                    try
                    {
                        // The lock covers only this copy; the loop then runs over the snapshot and
                        // doesn't see later changes.
                        result = this.ToList();
                    }
                    finally
                    {
                        Monitor.Exit(_locker);
                    }
                    return result.GetEnumerator();
                }
                else throw new TimeoutException(TIMEOUT_ERRORSTRING);
            }
        }

        /// <summary>「等待集合完全沒被鎖住，然瞬間後方又會被鎖上」的方法</summary>
        public void WaitFree()
        {
            // Monitor is reentrant, so a thread already holding the lock returns at once.
            if (Monitor.TryEnter(_locker, _timeout))
                Monitor.Exit(_locker);
            else throw new TimeoutException(TIMEOUT_ERRORSTRING);
        }
    }
}
