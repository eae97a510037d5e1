/*
 * Provides a fixed-capacity ring buffer. Its array has one slot more than the requested maximum,
 * so a full queue and an empty one can be told apart, because m_iBeg equals m_iEnd only when the
 * queue is empty. Enqueue returns false when full instead of overwriting. Dequeue returns
 * default(T) when empty.
 */
using System;

namespace AlriNex.Support
{
	public class CycleQueue<T> 
	{
		public CycleQueue(Int32 iMax)
		{
			this.Init();
			this.SetMaxCount(iMax);
		}
		object m_EnqueueLocker;

		void Init()
		{
			this.m_EnqueueLocker = new object();

			this.m_iMax	= -1;
			this.m_Data	= null;
			this.m_iBeg	= -1;
			this.m_iEnd = -1;
		}
		public void SetMaxCount(Int32 iMax)
		{
			// The old count is read before m_iMax changes, because Count depends on m_iMax.
			Int32 iOldCount = (m_Data == null) ? 0 : Count;
			m_iMax = iMax + 1;

			if (m_Data == null)
			{
				m_Data = new T[iMax + 1];
				m_iBeg = 0;
				m_iEnd = 0;
			}
			else
			{
				///
				/// 前面在用佇列的時候可能已經放置好幾個可用的物件
				/// 依原順序搬到新大小的陣列,超出新容量的部分不保留
				T[] newData = new T[iMax + 1];
				// Resizing keeps the oldest items first. For example, shrinking from 5 items to a
				// maximum of 3 keeps the first 3 dequeued ones.
				Int32 iKeep = Math.Min(iOldCount, iMax);
				for (Int32 i = 0; i < iKeep; i++)
				{
					newData[i] = m_Data[(m_iBeg + i) % m_Data.Length];
				}
				m_Data = newData;
				m_iBeg = 0;
				m_iEnd = iKeep;
				/// 
			}
		}
		public bool Enqueue(T obj)
		{
			// Full when advancing the end would meet the start. With iMax 3, the array has 4
			// slots, and after 3 enqueues m_iEnd is 3, Add(3) wraps to 0, which equals m_iBeg.
			if (this.m_iBeg == this.Add(this.m_iEnd))
			{
				return false;
			}

			m_Data[m_iEnd] = obj;
			m_iEnd = Add(m_iEnd);
			return true;
		}

		public T Dequeue()
		{
			T objReturn;

			objReturn = default(T);
			if (Count > 0)
			{
				objReturn = this.m_Data[this.m_iBeg];
				this.m_iBeg = this.Add(this.m_iBeg);
			}
			return objReturn;
		}

		public Int32 Count
		{
			get
			{
				// Adds m_iMax back when the end has wrapped. For example, with beg 2, end 1 and
				// m_iMax 4, the count is -1 + 4 = 3.
				Int32 iCount = this.m_iEnd - this.m_iBeg;
				if (0 > iCount)
				{
					iCount += this.m_iMax;
				}
				return iCount;
			}
		}

		public void Clear()
		{
			// Only resets the indexes, so old items stay referenced in the array until
			// overwritten.
			m_iBeg = 0;
			m_iEnd = 0;
		}

		private Int32 Add(Int32 iIDX)
		{
			if (iIDX == (this.m_iMax -1))
			{
				return 0;
			}
			return ++iIDX;
		}
		private Int32 m_iMax ;
		private T[] m_Data ;
		private Int32 m_iBeg;
		private Int32 m_iEnd;

		public bool ThreadSafeEnqueue(T obj)
		{
			lock (m_EnqueueLocker)
			{
				return Enqueue(obj);
			}
		}
	}//public class CycleQueue<T> 


	public class CycleQueue : CycleQueue<Object>
	{
		public CycleQueue(Int32 iMax) : base(iMax)
		{
		}
	}//public class CycleQueue : CycleQueue<Object>
}
