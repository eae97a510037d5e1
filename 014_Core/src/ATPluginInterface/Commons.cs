/*
 * Shared interop definitions for a trading plugin interface: enums for order processing basis,
 * order status, position attributes, real-time price types, symbol fields, trader properties and
 * updatable items, plus two order structs laid out sequentially with 8-byte packing for
 * marshaling. Each type carries a TypeIdentifier, so the runtime can treat it as equivalent to the
 * type of the same name in the identified scope. Member values and struct field order must stay as
 * they are, because both sides read them by number and by position.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
#pragma warning disable 1591

namespace ATPluginInterface
{
	//<summary>
	// 委託的處理基礎
	//</summary>
	/// <exclude/>
	[TypeIdentifier("49c2e0f9-c8d5-4843-88fa-d051331963c8", "ATPluginInterface.MTPA_OrdrsProcessingBasis")]
	public enum MTPA_OrdrsProcessingBasis : int
	{
		/// <summary>
		/// Per-position basis is 0 and per-trade basis is 1, and these ints are what cross the
		/// interop boundary.
		/// </summary>
		eMTPA_OPB_PerPositionBasis = 0,
		eMTPA_OPB_PerTradeBasis = 1,
	}

	/// <exclude/>
	[StructLayout(LayoutKind.Sequential, Pack = 8), Guid("6024D02A-D118-42C6-A4C7-FCB4A0D21415"), TypeIdentifier("49c2e0f9-c8d5-4843-88fa-d051331963c8", "ATPluginInterface.MTPA_SOrder")]
	public struct MTPA_SOrder
	{
        /// <summary>新下單方向</summary>
		public MTPA_OrdrActn Action;
        /// <summary>下單型態</summary>
		public MTPA_OrdrType Type;
        /// <summary>下單類別</summary>
		public MTPA_OrdrCtgry Category;
        /// <summary>下單口數</summary>
		public int Quantity;
        /// <summary>價格</summary>
		public double Price;
        /// <summary>外掛端口單Entry ID</summary>
		public int FromEntryID;
        /// <summary>tag</summary>
		public long tag;
	}

	/// <exclude/>
	[StructLayout(LayoutKind.Sequential, Pack = 8), Guid("534F5453-2730-4FA1-A60F-B164978C0B16"), TypeIdentifier("49c2e0f9-c8d5-4843-88fa-d051331963c8", "ATPluginInterface.MTPA_SOrder3")]
	public struct MTPA_SOrder3
	{
        /// <summary>新下單方向</summary>
		public MTPA_OrdrActn Action;
        /// <summary>下單型態</summary>
		public MTPA_OrdrType Type;
        /// <summary>下單類別</summary>
		public MTPA_OrdrCtgry Category;
        /// <summary>下單口數</summary>
		public int Quantity;
        /// <summary>停損觸發價</summary>
		public double StopPrice;
        /// <summary>限價價格</summary>
		public double LimitPrice;
        /// <summary>外掛端口單Entry ID</summary>
		public int FromEntryID;
        /// <summary>原委託 ID；當 Action=eMTPA_OA_Replace 必須為原委託的 ID</summary>
		public int ReplacedOrderID;
        /// <summary>tag</summary>
		public long tag;
        /// <summary>委託效期類型</summary>
		public MTPA_OrdrTimeInForce TIFType;

        /// <summary>有效至日期</summary>
		public DateTime TIFGTDDate;
	}

	/// <exclude/>
	[TypeIdentifier("49c2e0f9-c8d5-4843-88fa-d051331963c8", "ATPluginInterface.MTPA_OrdrsStatus")]
	public enum MTPA_OrdrsStatus : int
	{
        /// <summary>
        /// 新下委託；已送出AP，但等待交易IP回覆，或者狀態未明
        /// </summary>
		eMTPA_OS_PreSubmitted = 0,
        /// <summary>
        /// 已確定成功委出市場（n.b. AP上不可能有此狀態）
        /// </summary>
		eMTPA_OS_Submitted = 1,
        /// <summary>
        /// 撤單成功撤掉
        /// </summary>
		eMTPA_OS_Cancelled = 2,
        /// <summary>
        /// 委託已完成成交完畢
        /// </summary>
		eMTPA_OS_Filled = 3,
        /// <summary>
        /// 被交易所或是進出單主機拒絕
        /// </summary>
		eMTPA_OS_Rejected = 4,
        /// <summary>
        /// 已確定成功委出給進出單主機（n.b. AP上不可能有此狀態）
        /// </summary>
		eMTPA_OS_Sent = 5,
        /// <summary>
        /// 撤單委託已送出，但等待交易IP回覆，或者狀態未明
        /// </summary>
		eMTPA_OS_PreCancelled = 6,
        /// <summary>
        /// 委託部份成交，但尚有未成交的數量只待交易所進一步處理(e.g. IOC/FOK)
        /// </summary>
		eMTPA_OS_PartiallyFilled = 7,
        /// <summary>
        /// 改單委託已送出，但等待交易IP回覆，或者狀態未明
        /// </summary>
		eMTPA_OS_PreModified = 8,
        /// <summary>
        /// 委託被忽略
        /// </summary>
        eMTPA_OS_Ignored = 9,
	}

	/// <exclude/>
	[TypeIdentifier("49c2e0f9-c8d5-4843-88fa-d051331963c8", "ATPluginInterface.MTPA_PositionAttribites")]
	public enum MTPA_PositionAttribites : int
	{
		/// <summary>
		/// Numbering starts at 1, so a zero value matches none of these attributes.
		/// </summary>
		eMTPA_PA_MarketPositionValue = 1,
		eMTPA_PA_AvgEntryPrice = 2,
		eMTPA_PA_OpenPL = 3,
		eMTPA_PA_RealizedPL = 4,
	}

	/// <exclude/>
	[TypeIdentifier("49c2e0f9-c8d5-4843-88fa-d051331963c8", "ATPluginInterface.MTPA_RTPriceType")]
	public enum MTPA_RTPriceType : int
	{
		/// <summary>
		/// Ask, bid and trade are 0, 1 and 2 in this order, and reordering them would change the
		/// ints exchanged.
		/// </summary>
		eMTPA_RTPT_Ask = 0,
		eMTPA_RTPT_Bid = 1,
		eMTPA_RTPT_Trade = 2,
	}

	/// <exclude/>
	[TypeIdentifier("49c2e0f9-c8d5-4843-88fa-d051331963c8", "ATPluginInterface.MTPA_SymbolFields")]
	public enum MTPA_SymbolFields : int
	{
		/// <summary>
		/// ALL is -1, which has every bit set, so a bitwise AND against it is nonzero for each
		/// single-bit field below.
		/// </summary>
		eMTPA_SF_ALL = -1,
		/// <summary>
		/// The other values are distinct powers of two, so fields combine by OR. For example, Root
		/// | Exchange gives 1 + 4 = 5, and Description | Currency gives 8 + 512 = 520.
		/// </summary>
		eMTPA_SF_Root = 1,
		eMTPA_SF_Exchange = 4,
		eMTPA_SF_Description = 8,
		eMTPA_SF_Category = 16,
		eMTPA_SF_Expiry = 32,
		eMTPA_SF_PutOrCall = 64,
		eMTPA_SF_StrikePrice = 128,
		eMTPA_SF_Multiplier = 256,
		eMTPA_SF_Currency = 512,
	}

	/// <exclude/>
	[TypeIdentifier("49c2e0f9-c8d5-4843-88fa-d051331963c8", "ATPluginInterface.MTPA_TraderProperties")]

	public enum MTPA_TraderProperties : int
	{
		/// <summary>
		/// Account is the only property, at value 0.
		/// </summary>
		eMTPA_TP_Account = 0,
	}

	/// <exclude/>
	[TypeIdentifier("49c2e0f9-c8d5-4843-88fa-d051331963c8", "ATPluginInterface.MTPA_UpdatableItems")]
	public enum MTPA_UpdatableItems : int
	{
		/// <summary>
		/// These are powers of two, so items combine by OR: Positions | Orders is 1 + 4 = 5, and
		/// all three together give 7.
		/// </summary>
		eMTPA_UI_Positions = 1,
		eMTPA_UI_Accounts = 2,
		eMTPA_UI_Orders = 4,
	}
}
