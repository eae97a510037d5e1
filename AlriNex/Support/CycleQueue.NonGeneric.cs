using System;


namespace AlriNex.Support
{
	/// <summary>
	/// Summary description for CycleQueue.
	/// </summary>
	public class CycleQueue : CycleQueue<Object>
	{
		public CycleQueue(int iMax) : base(iMax)
		{
		}
	}
}
