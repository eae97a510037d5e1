/*
 * Bundles an order's ID, time, price, trigger and type as fixed values. A struct, so copies are
 * independent and fields readonly.
 */
using System;
using AlriNex.Enum;

namespace AlriNex.Model
{
	public struct OrderKey
	{
		public readonly ushort Id;
		public readonly decimal Price;
		public readonly decimal TriggerPrice;
		public readonly EOrderType OrdType;
		public readonly System.DateTime OrderTime;
		
		internal OrderKey(ushort id, DateTime ordTime, decimal price, decimal triggerPrice, EOrderType ordType)
		{
			this.Id = id;
			this.OrderTime = ordTime;
			this.Price = price;
			this.TriggerPrice = triggerPrice;
			this.OrdType = ordType;
		}
	}
}
