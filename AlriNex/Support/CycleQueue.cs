/*
 * Fixed-capacity ring buffer over an array with one spare slot, so equal begin and end indexes
 * mean empty and end one step behind begin means full. Enqueue returns false when full and Dequeue
 * returns default when empty. SetMaxCount resizes and keeps the items in order.
 */
using System;


namespace AlriNex.Support
{
	/// <summary>
	/// Summary description for CycleQueue.
	/// </summary>
	public class CycleQueue<T>
	{
		private Object m_EnqueueLocker;
		private int m_iMax;
		private T[] m_Data;
		private int m_iBeg, m_iEnd;

		public CycleQueue(int iMax)
		{
			this.Init();
			this.SetMaxCount(iMax);
		}

		private void Init()
		{
			m_EnqueueLocker = new Object();
			m_iMax = -1;
			m_Data = null;
			m_iBeg = -1;
			m_iEnd = -1;
		}


        public void SetMaxCount(int iMax)
		{
			int iOldCount = (null == m_Data) ? 0 : this.Count;
			// m_iMax holds the array length, which is capacity plus one.
			m_iMax = iMax + 1;
			if(null == m_Data)
			{
				m_Data = new T[iMax + 1];
				m_iBeg = 0;
				m_iEnd = 0;
			}
			else
			{
				// Queued items move, in order, into an array of the new size; any beyond the new
				// capacity are dropped.
				T[] newData = new T[iMax + 1];
				int iKeep = Math.Min(iOldCount, iMax);
				for(int i = 0; i < iKeep; i++)
					newData[i] = m_Data[(m_iBeg + i) % m_Data.Length];
				m_Data = newData;
				m_iBeg = 0;
				m_iEnd = iKeep;
			}
		}


		public bool Enqueue(T obj)
		{
			// With capacity 3 the array has 4 slots. After 3 enqueues from empty m_iEnd is 3, and
			// Add(3) is 0, which equals m_iBeg, so a fourth enqueue returns false.
			if(m_iBeg == this.Add(m_iEnd)) 
				return false;

			m_Data[m_iEnd] = obj;
			m_iEnd = this.Add(m_iEnd);

			return true;
		}
		public T Dequeue()
		{
			// An empty queue returns default(T), which for reference types can't be told from a
			// queued null.
			T obj = default(T);

			if(0 < this.Count)
			{
				obj = m_Data[m_iBeg];
				m_iBeg = this.Add(m_iBeg);
			}

			return obj;
		}
		public int Count
		{
			get
			{
				int iRet;

				// End before begin means the data wraps; e.g. begin 3, end 1 and length 4 give 1 -
				// 3 + 4 = 2.
				iRet = m_iEnd - m_iBeg;
				if(0 > iRet)
					iRet = iRet + m_iMax;

				return iRet;
			}
		}
		public void Clear()
		{
			// Slots keep their old references until overwritten.
			m_iBeg = 0;
			m_iEnd = 0;
		}


		private int Add(int iIDX)
		{
			// Steps an index forward, wrapping from the last slot to 0.
			if(iIDX == (m_iMax - 1))
				return 0;

			return ++iIDX;
		}


		public bool ThreadSafeEnqueue(T obj)
		{
			// Only enqueues share this lock, and Dequeue and Count take none.
			lock(m_EnqueueLocker)
				return this.Enqueue(obj);
		}
	}
}
