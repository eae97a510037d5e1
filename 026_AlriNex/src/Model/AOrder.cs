using System;
using AlriNex.Enum;

namespace AlriNex.Model
{
    /// <summary>
    /// Base for all order messages; every instance, of any subclass, takes the next ID from one
    /// shared counter at construction.
    /// </summary>
    public abstract class AOrder
    {
	    private static Object _SEQ_LOCK = new Object();
	    private static UInt16 _SEQUENCE = 0;
	    
	    /// <summary>
	    /// 產生下一個跳號
	    /// </summary>
	    protected static UInt16 NextSequence()
	    {
		    lock (_SEQ_LOCK)
		    {
			    // Wraps after 65535 back to 1, so 0 is never handed out and IDs repeat after 65535
			    // orders.
			    if (_SEQUENCE == UInt16.MaxValue) {
				    _SEQUENCE = 0;	
			    }
			    return _SEQUENCE = (UInt16)(_SEQUENCE + 1);
		    }    
	    }
	    
	    /// <summary>
	    /// 取得目前跳號
	    /// </summary>
	    protected static UInt16 CurrentSequence()
	    {
		    // Read without the lock; the value may already be stale when returned.
		    return _SEQUENCE;
	    }
	    
        #region [ Context ]
		#region [ Id ]
		/// <summary>
		/// 模擬所內部交易ID 
		/// UInt16 範圍內循環使用
		/// </summary>
		private readonly UInt16 _ID = NextSequence();

		/// <summary>
		/// 建立時的委託日
		/// </summary>
		private readonly int _Day = DateTime.Now.Day;

		/// <summary>
		/// 模擬所內部交易ID 
		/// UInt16 範圍內循環使用
		/// </summary>
		public UInt16 ID => _ID;

		/// <summary>
		/// 指委託日與委託編號的單號
		/// </summary>
		public string OrderID => $"{_Day.ToString("x").PadLeft(2,'0')}{ID.ToString("x").PadLeft(4,'0')}";
		#endregion [ Id ]

		#region [ Key ]
		/// <summary>
		/// 委託單識別key  
		/// </summary>
		public OrderKey Key { get; protected set; }
		#endregion [ Key ]

		#region [ SymbolName ]
		/// <summary>
		/// 商品名稱
		/// </summary>
		public string SymbolName { get; internal set; }
		#endregion [ SymbolName ]

		#region [ Account ]
		/// <summary>
		/// 帳號 
		/// </summary>
		public string Account { get; internal set; }
		#endregion [ Account ] 

		#region [ OrderType ]
		/// <summary>
		/// 委託類型 
		/// </summary>
		public EOrderType OrdType { get; internal set; }
		#endregion [ OrderType ]

		#region [ Direction ]
		/// <summary>
		/// 買賣別 
		/// </summary>
		public EDirection Direction { get; internal set; }
		#endregion [ Direction ]

		#region [ TimeInForce ]
		/// <summary>
		/// 時間類型
		/// </summary>
		public ETimeInForce  OrdTIF { get; internal set; }
		#endregion [ TimeInForce ]

		#region [ Qty ]
		/// <summary>
		/// 委託數量
		/// </summary>
		public UInt32 Qty { get; internal set; }
		#endregion [ Qty ]

		#region [ PendingQty ]
		/// <summary>
		/// 待成交量
		/// </summary>
		public UInt32 PendingQty { get; internal set; }
		#endregion [ PendingQty ]

		#region [ Price ]
		/// <summary>
		/// 委託價格
		/// </summary>
		public decimal Price { get; internal set; }
		#endregion [ Price ]

		#region [ Trigger ]
		/// <summary>
		/// 觸發價格
		/// </summary>
		public decimal TriggerPrice { get; internal set; }
		#endregion [ Trigger ]

		#region [ OrderTime ]
		/// <summary>
		/// 委託時間 
		/// </summary>
		public DateTime OrderTime { get; internal set; }
		#endregion [ OrderTime ]

		#region [ UpdateTime ]
		/// <summary>
		/// 最後成交時間 
		/// </summary>
		public DateTime LastDealTime { get; internal set; }
		#endregion [ UpdateTime ]

		#region [ CancelTime ]
		/// <summary>
		/// 刪單時間 
		/// </summary>
		public DateTime CancelTime { get; internal set; }
		#endregion [ CancelTime ]
		#endregion [ Context ]
    }
}
