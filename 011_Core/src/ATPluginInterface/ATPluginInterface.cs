/*
 * Defines order, position and symbol data for an interop plugin interface. It holds two order
 * structs with fixed sequential layout and COM GUIDs, and several enums, some of them bit flags.
 * There are no methods, only data shapes.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;


namespace ATPluginInterface
{
	#region MTPA Items
	#region MTPA Interfaces


	#endregion

	#region MTPA Structures

	/// <summary>
	/// Sequential layout with 8-byte packing fixes the field order and alignment. Reordering,
	/// inserting or retyping a field moves every offset after it, and any code that reads the
	/// struct by layout then sees different data.
	/// </summary>
	[ StructLayout(LayoutKind.Sequential, Pack = 8) ]
	[ Guid("4D8728B1-A6F9-4969-908B-D9DC6DD3D903") ]
	public struct MTPA_SOrder
	{
		public MTPA_OrdrActn  Action;
        public MTPA_OrdrType  Type;
        public MTPA_OrdrCtgry Category;
		public int     Quantity;
		public double  Price;

		public int     FromEntryID;
		public long    tag;
	}

	/// <summary>
	/// This struct has its own GUID. It extends the first layout with separate stop and limit
	/// prices, a replaced-order id and time-in-force fields, so it is not a drop-in replacement for
	/// MTPA_SOrder.
	/// </summary>
	[ StructLayout(LayoutKind.Sequential, Pack = 8) ]
	[ Guid("B8A8F130-2C78-45F3-996A-F7284BE4EB55") ]
    public struct MTPA_SOrder3
	{
		public MTPA_OrdrActn			Action;
        public MTPA_OrdrType			Type;
        public MTPA_OrdrCtgry			Category;
		public int						Quantity;
		public double					StopPrice;		// Price for stop order
		public double					LimitPrice;		// Price for limit order.

        public int						FromEntryID;
        public int						ReplacedOrderID;

		public long						tag;

		public MTPA_OrdrTimeInForce		TIFType;
        public DateTime				    TIFGTDDate;
	}

	#endregion

	#region MTPA Enumerations



	#endregion
	#endregion

	#region additional
	public enum MTPA_OrdrsProcessingBasis
    {
        eMTPA_OPB_PerPositionBasis = 0, // MTPA_OPM_PerPositionBasis
        eMTPA_OPB_PerTradeBasis = 1 // MTPA_OPM_PerTradeBasis
    }

    public enum MTPA_OrdrsStatus
    {
        eMTPA_OS_PreSubmitted   = 0, // from MTPA_Order_Status.PreSubmitted
        eMTPA_OS_Submitted      = 1, // from MTPA_Order_Status.Submitted
        eMTPA_OS_Cancelled      = 2, // from MTPA_Order_Status.Cancelled
        eMTPA_OS_Filled         = 3, // from MTPA_Order_Status.Filled
        eMTPA_OS_Rejected       = 4, // from MTPA_Order_Status.Rejected
        eMTPA_OS_Sent           = 5, // from MTPA_Order_Status.Sent
        eMTPA_OS_PreCancelled   = 6, // from MTPA_Order_Status.PreCancelled
        eMTPA_OS_PartiallyFilled = 7, // from MTPA_Order_Status.PartiallyFilled
        eMTPA_OS_PreModified     = 8, // from MTPA_Order_Status.PreModified
        eMTPA_OS_Ignored         = 9  // from MTPA_Order_Status.Ignored
    }

    public enum MTPA_PositionAttribites
    {
        eMTPA_PA_MarketPositionValue = 1, // MTPA_PA_MarketPositionValue
        eMTPA_PA_AvgEntryPrice = 2, // MTPA_PA_AvgEntryPrice
        eMTPA_PA_OpenPL = 3, // MTPA_PA_OpenPL
    }
    
    /// <summary>
    /// These are bit flags meant to be combined with OR. Value 2 is skipped, so Root is 1 and
    /// Exchange is 4.
    /// </summary>
    [Flags]
    public enum MTPA_SymbolFields
    {
        /// <summary>
        /// -1 has every bit set. A mask of ALL therefore tests true against each named field, and
        /// against any field added later.
        /// </summary>
        eMTPA_SF_ALL = -1, // MTPA_SF_ALL
        eMTPA_SF_Root = 1, // MTPA_SF_Root
        eMTPA_SF_Exchange = 4, // MTPA_SF_Exchange
        eMTPA_SF_Description = 8, // MTPA_SF_Description
        eMTPA_SF_Category = 16, // MTPA_SF_Category
        eMTPA_SF_Expiry = 32, // MTPA_SF_Expiry
        eMTPA_SF_PutOrCall = 64, // MTPA_SF_PutOrCall
        eMTPA_SF_StrikePrice = 128, // MTPA_SF_StrikePrice
        eMTPA_SF_Multiplier = 256, // MTPA_SF_Multiplier
        eMTPA_SF_Currency = 512, // MTPA_SF_Currency
    }

    public enum MTPA_RTPriceType
    {
        eMTPA_RTPT_Ask = 0, // MTPA_RTPT_Ask
        eMTPA_RTPT_Bid = 1, // MTPA_RTPT_Bid
        eMTPA_RTPT_Trade = 2 // MTPA_RTPT_Trade
    }

    public enum MTPA_TraderProperties
    {
        eMTPA_TP_Account = 0
    }

    /// <summary>
    /// These flags combine as well. For example, Positions | Orders gives 1 + 4 = 5.
    /// </summary>
    [Flags]
    public enum MTPA_UpdatableItems
    {
        eMTPA_UI_Positions = 1, // MTPA_UI_Positions
        eMTPA_UI_Accounts = 2, // MTPA_UI_Accounts
        eMTPA_UI_Orders = 4, // MTPA_UI_Orders
    }
	#endregion
}
