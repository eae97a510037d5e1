/*
 * Declares managed views of the COM interfaces, enums and structs that a trading plugin and its
 * host exchange. The plugin interface receives a host callback object on Initialize, connects with
 * a VARIANT of parameters, and places or cancels orders per trader id. The symbology interfaces
 * translate between symbol-info structs and broker symbol name strings, and the order and
 * market-data methods take those strings. The enums and sequential structs fix the numbers and
 * binary layouts that cross the COM boundary.
 */
namespace ATPluginInterface
{
    using System;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComImport with a Guid makes casts and QueryInterface use this interface id; member order
    /// sets the vtable slots and each DispId the dispatch number, so reordering members or changing
    /// either number breaks calls into the native object.
    /// </summary>
    [Guid("90C2928F-F68B-416B-B595-84E9682922DF")]
    [ComImport]
    public interface MTPA_ITraderPropertiesInfo
    {
        /// <summary>
        /// Indexed property exposed to COM as Property: it is keyed by trader id, a VARIANT of
        /// extra parameters and the property to read, and it returns a VARIANT.
        /// </summary>
        [IndexerName("Property"), DispId(1)]
        object this[[In] int TraderId, [In, MarshalAs(UnmanagedType.Struct)] object _additional_params, [In] MTPA_TraderProperties _property] { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; }
    }

    [Guid("100B922C-8BD2-4176-801E-F12F38FA01EC")]
    [ComImport]
    public interface MTPA_ITradingPlugin
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        void Initialize([In, MarshalAs(UnmanagedType.Interface)] MTPA_HOST_ITradingPluginEvents Host);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void Uninitialize();
        /// <summary>
        /// ConnectionParams is marshalled as a VARIANT, so any boxed value or null can be passed;
        /// how it is read is up to the implementing plugin.
        /// </summary>
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        void Connect([In, MarshalAs(UnmanagedType.Struct)] object ConnectionParams);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void Disconnect();
        [DispId(5)]
        bool IsConnected { [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
        void CreateTrader([In, MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [In] int _TraderID);
        [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
        void DeleteTrader([In] int _TraderID);
        /// <summary>
        /// The order travels as an MTPA_SOrder struct value, AdditionalParams as a VARIANT, and the
        /// broker symbol as a BSTR such as one returned by the symbology indexer.
        /// </summary>
        [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
        int PlaceOrder([In] int TraderId, [In, MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [In, MarshalAs(UnmanagedType.Struct)] object AdditionalParams, [In] MTPA_SOrder Order);
        [DispId(9), MethodImpl(MethodImplOptions.InternalCall)]
        void CancelOrder([In] int TraderId, [In] int OrderID);
    }

    [Guid("74E204AE-51B6-428A-B19A-3359B10689E8")]
    [ComImport]
    public interface MTPA_ITradingPluginInfo
    {
        [DispId(1)]
        MTPA_OrdrsProcessingBasis OrdresProcessingBasis { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(2)]
        string PropertyWindowCLSID { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [Guid("306ED88B-AE78-4F17-8FCC-31D03AD2785A")]
    [ComImport]
    public interface MTPA_ITradingPluginInfo2
    {
        [DispId(1)]
        string[] Accounts { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(2)]
        string[] AccountNames { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    [Guid("22777D93-A810-4F1E-B005-2357A495AC0D")]
    [ComImport]
    public interface MTPA_ITradingPluginOrdersModify
    {
        /// <summary>
        /// ModifiableFields reports a combination of MTPA_ModifiableOrderFields bits, and
        /// ModifyOrder's fFields takes the same kind of bit combination alongside the new Order.
        /// </summary>
        [DispId(1)]
        MTPA_ModifiableOrderFields ModifiableFields { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void ModifyOrder([In] int TraderId, [In] int OrderID, [In, MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [In, MarshalAs(UnmanagedType.BStr)] string Account, [In, MarshalAs(UnmanagedType.Struct)] object AdditionalParams, [In] MTPA_SOrder Order, [In] MTPA_ModifiableOrderFields fFields);
    }

    [Guid("076548CB-73CF-4ADF-BB82-C30E7563A014")]
    [ComImport]
    public interface MTPA_ITradingPluginPropertiesWindow
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        bool ShowProperties([In] ulong ParentHWND, [In, MarshalAs(UnmanagedType.Interface)] MTPA_HOST_ITradingPlugin Host, [In] MTPA_MCSymbolInfo MCSymbolInfo);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        bool SetDefaultProperties([In, MarshalAs(UnmanagedType.Interface)] MTPA_HOST_ITradingPlugin Host, [In] MTPA_MCSymbolInfo MCSymbolInfo);
    }

    /// <summary>
    /// Offers the same two calls as MTPA_ITradingPluginPropertiesWindow but with
    /// MTPA_MCSymbolInfo2; DispIds restart at 1 because each interface has its own dispatch
    /// numbering.
    /// </summary>
    [Guid("AC9C1939-CBEC-4827-A64C-ADC4497C2D2C")]
    [ComImport]
    public interface MTPA_ITradingPluginPropertiesWindow2
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        bool ShowProperties([In] ulong ParentHWND, [In, MarshalAs(UnmanagedType.Interface)] MTPA_HOST_ITradingPlugin Host, [In] MTPA_MCSymbolInfo2 _SymbolInfo);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        bool SetDefaultProperties([In, MarshalAs(UnmanagedType.Interface)] MTPA_HOST_ITradingPlugin Host, [In] MTPA_MCSymbolInfo2 _SymbolInfo);
    }

    [Guid("8C6AF7B6-51AD-4838-A16D-C23EEEC9515F")]
    [ComImport]
    public interface MTPA_ITradingPluginSymbology
    {
        /// <summary>
        /// Maps a symbol description to a broker symbol name string, the form that
        /// RequestMarketPosition, SubscribeToRT and UnsubscribeFromRT take.
        /// </summary>
        [IndexerName("BrokerSymbolName"), DispId(1)]
        string this[[In] MTPA_MCSymbolInfo MCSymbolInfo] { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void RequestMarketPosition([In, MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        void SubscribeToRT([In, MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void UnsubscribeFromRT([In, MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName);
    }

    [Guid("79A10AF4-F358-4EDC-B36B-3424788D0885")]
    [ComImport]
    public interface MTPA_ITradingPluginSymbology2
    {
        /// <summary>
        /// Lookup keyed by broker symbol name that returns its category.
        /// </summary>
        [IndexerName("SymbolCategory"), DispId(1)]
        MTPA_MCSymbolCategories this[[In, MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName] { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    [Guid("6719EDFB-3E83-4E1C-A15D-AAF2963E2C58")]
    [ComImport]
    public interface MTPA_ITradingPluginSymbology3
    {
        /// <summary>
        /// Returns extended symbol info for a broker symbol name, the opposite direction from
        /// get_BrokerSymbolName below.
        /// </summary>
        [IndexerName("MCSymbolInfo"), DispId(1)]
        MTPA_MCSymbolInfo2 this[[In, MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName] { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// Written from its caller: the getter of the indexed property BrokerSymbolName[MCSymbolInfo],
        /// declared as a method because C# allows one indexer name per type.
        /// </summary>
        string get_BrokerSymbolName([In] MTPA_MCSymbolInfo2 MCSymbolInfo);
    }

    /// <summary>
    /// These numbers cross the COM boundary as ints, so changing one changes what the other side
    /// receives. No member has 13, 15, 16 or 17; the hex values are 0x12 = 18 and 0x13 = 19,
    /// between COMPOSITE (14) and CRYPTO (20).
    /// </summary>
    public enum MTPA_MCSymbolCategories
    {
        eMTPA_MCSC_FUTURE = 0,
        eMTPA_MCSC_FUTUREOPTION = 1,
        eMTPA_MCSC_STOCK = 2,
        eMTPA_MCSC_STOCKOPTION = 3,
        eMTPA_MCSC_INDEX = 4,
        eMTPA_MCSC_CURROPTION = 5,
        eMTPA_MCSC_MUTUALFUND = 6,
        eMTPA_MCSC_MONEYMKTFUND = 7,
        eMTPA_MCSC_INDEXOPTION = 8,
        eMTPA_MCSC_CASH = 9,
        eMTPA_MCSC_BOND = 10,
        eMTPA_MCSC_SPREAD = 11,
        eMTPA_MCSC_FOREX = 12,
        eMTPA_MCSC_COMPOSITE = 14,
        eMTPA_MCSC_CUSTOM_FUTURES = 0x12,
        eMTPA_MCSC_CMDTY = 0x13,
        eMTPA_MCSC_CRYPTO = 20
    }

    /// <summary>
    /// NONE is 0, so a default-initialized symbol struct reports no currency; the eMTPA_MCSC_
    /// prefix matches the category enum's, but the two are separate types.
    /// </summary>
    public enum MTPA_MCSymbolCurrency
    {
        eMTPA_MCSC_NONE = 0,
        eMTPA_MCSC_USD = 1,
        eMTPA_MCSC_EUR = 2,
        eMTPA_MCSC_AUD = 3,
        eMTPA_MCSC_GBP = 4,
        eMTPA_MCSC_NZD = 5,
        eMTPA_MCSC_CAD = 6,
        eMTPA_MCSC_CHF = 7,
        eMTPA_MCSC_HKD = 8,
        eMTPA_MCSC_JPY = 9,
        eMTPA_MCSC_NOK = 10,
        eMTPA_MCSC_SEK = 11,
        eMTPA_MCSC_SGD = 12,
        eMTPA_MCSC_TRY = 13,
        eMTPA_MCSC_ZAR = 14
    }

    /// <summary>
    /// Sequential layout with Pack=8 fixes field order and alignment for marshalling, so fields
    /// must not be reordered or inserted; strings go across as BSTRs.
    /// </summary>
    [Guid("9B317B02-5D4E-4EE0-9258-D8144B84C498"), StructLayout(LayoutKind.Sequential, Pack=8)]
    public struct MTPA_MCSymbolInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string SymbolName;
        [MarshalAs(UnmanagedType.BStr)]
        public string SymbolRoot;
        [MarshalAs(UnmanagedType.BStr)]
        public string SymbolDescription;
        [MarshalAs(UnmanagedType.BStr)]
        public string SymbolExchange;
        public ATPluginInterface.MTPA_MCSymbolCategories SymbolCategory;
        public ATPluginInterface.MTPA_MCSymbolCurrency SymbolCurrency;
        public DateTime SymbolExpiry;
    }

    /// <summary>
    /// Begins with the same seven fields, in the same order, as MTPA_MCSymbolInfo and then adds
    /// contract details; UnsupportedFields holds MTPA_SymbolFields bits.
    /// </summary>
    [Guid("CF1DA0DB-0B92-4950-843C-07666F2A9689"), StructLayout(LayoutKind.Sequential, Pack=8)]
    public struct MTPA_MCSymbolInfo2
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string SymbolName;
        [MarshalAs(UnmanagedType.BStr)]
        public string SymbolRoot;
        [MarshalAs(UnmanagedType.BStr)]
        public string SymbolDescription;
        [MarshalAs(UnmanagedType.BStr)]
        public string SymbolExchange;
        public ATPluginInterface.MTPA_MCSymbolCategories SymbolCategory;
        public ATPluginInterface.MTPA_MCSymbolCurrency SymbolCurrency;
        public DateTime SymbolExpiry;
        public int MinMove;
        public double PriceScale;
        public double BigPointValue;
        public short PutOrCall;
        public double StrikePrice;
        public ATPluginInterface.MTPA_SymbolFields UnsupportedFields;
    }

    /// <summary>
    /// Each member is a distinct bit, so they combine with |: Price|Quantity is 1|2 = 3, and all
    /// four together make 15.
    /// </summary>
    public enum MTPA_ModifiableOrderFields
    {
        eMTPA_MOF_Price = 1,
        eMTPA_MOF_Quantity = 2,
        eMTPA_MOF_Category = 4,
        eMTPA_MOF_TimeInForce = 8
    }

    /// <summary>
    /// Buy (1) and Sell (2) take the two low bits and Mask (3) covers both, so action &amp; Mask
    /// isolates the direction while the other members are higher single bits. Example:
    /// Sell|IgnoreEmulator = 2|4 = 6, and 6 &amp; 3 = 2, which is Sell.
    /// </summary>
    public enum MTPA_OrdrActn
    {
        eMTPA_OA_Buy = 1,
        eMTPA_OA_Sell = 2,
        eMTPA_OA_Mask = 3,
        eMTPA_OA_IgnoreEmulator = 4,
        eMTPA_OA_BuyToCover = 8,
        eMTPA_OA_SellShort = 0x10
    }

    public enum MTPA_OrdrCtgry
    {
        eMTPA_OC_Unsupported = 0,
        eMTPA_OC_Market = 1,
        eMTPA_OC_Stop = 2,
        eMTPA_OC_Limit = 3,
        eMTPA_OC_StopLimit = 4,
        eMTPA_OC_MarketRange = 5,
        eMTPA_OC_BracketOrder = 6
    }

    /// <summary>
    /// Unsupported is -1, below the 0 to 6 range, and 0 UNSPECIFIED is what a default-initialized
    /// MTPA_SOrder3 holds in TIFType.
    /// </summary>
    public enum MTPA_OrdrTimeInForce
    {
        eMTPA_TIF_Unsupported = -1,
        eMTPA_TIF_UNSPECIFIED = 0,
        eMTPA_TIF_DAY = 1,
        eMTPA_TIF_GTC = 2,
        eMTPA_TIF_GTD = 3,
        eMTPA_TIF_IOC = 4,
        eMTPA_TIF_FOK = 5,
        eMTPA_TIF_AON = 6
    }

    public enum MTPA_OrdrType
    {
        eMTPA_OT_Entry = 1,
        eMTPA_OT_Exit = 2,
        eMTPA_OT_StopLimitLevels = 3
    }

    public enum MTPA_OrdrsProcessingBasis
    {
        eMTPA_OPB_PerPositionBasis = 0,
        eMTPA_OPB_PerTradeBasis = 1
    }

    public enum MTPA_OrdrsStatus
    {
        eMTPA_OS_PreSubmitted = 0,
        eMTPA_OS_Submitted = 1,
        eMTPA_OS_Cancelled = 2,
        eMTPA_OS_Filled = 3,
        eMTPA_OS_Rejected = 4,
        eMTPA_OS_Sent = 5,
        eMTPA_OS_PreCancelled = 6,
        eMTPA_OS_PartiallyFilled = 7,
        eMTPA_OS_PreModified = 8,
        eMTPA_OS_Ignored = 9
    }

    public enum MTPA_PositionAttribites
    {
        eMTPA_PA_MarketPositionValue = 1,
        eMTPA_PA_AvgEntryPrice = 2,
        eMTPA_PA_OpenPL = 3,
        eMTPA_PA_RealizedPL = 4
    }

    public enum MTPA_RTPriceType
    {
        eMTPA_RTPT_Ask = 0,
        eMTPA_RTPT_Bid = 1,
        eMTPA_RTPT_Trade = 2
    }

    /// <summary>
    /// Order passed by value to PlaceOrder and ModifyOrder, with one Price field for any Category;
    /// its sequential Pack=8 layout makes field order part of the binary contract.
    /// </summary>
    [Guid("16AA814C-36FD-401F-90B5-0A1B639CEDB8"), StructLayout(LayoutKind.Sequential, Pack=8)]
    public struct MTPA_SOrder
    {
        public ATPluginInterface.MTPA_OrdrActn Action;
        public ATPluginInterface.MTPA_OrdrType Type;
        public ATPluginInterface.MTPA_OrdrCtgry Category;
        public int Quantity;
        public double Price;
        public int FromEntryID;
        public long tag;
    }

    /// <summary>
    /// Extends the order layout: Price splits into StopPrice and LimitPrice, and ReplacedOrderID, a
    /// time-in-force and a GTD date are added, under the same field-order rule.
    /// </summary>
    [Guid("B260A6C3-8837-4B24-95F8-29E37D0B8AC6"), StructLayout(LayoutKind.Sequential, Pack=8)]
    public struct MTPA_SOrder3
    {
        public ATPluginInterface.MTPA_OrdrActn Action;
        public ATPluginInterface.MTPA_OrdrType Type;
        public ATPluginInterface.MTPA_OrdrCtgry Category;
        public int Quantity;
        public double StopPrice;
        public double LimitPrice;
        public int FromEntryID;
        public int ReplacedOrderID;
        public long tag;
        public ATPluginInterface.MTPA_OrdrTimeInForce TIFType;
        public DateTime TIFGTDDate;
    }

    /// <summary>
    /// ALL is -1, whose two's-complement form has every bit set, so it contains each named bit;
    /// Exchange|Expiry, for example, is 4|0x20 = 0x24 = 36.
    /// </summary>
    public enum MTPA_SymbolFields
    {
        eMTPA_SF_ALL = -1,
        eMTPA_SF_Root = 1,
        eMTPA_SF_Exchange = 4,
        eMTPA_SF_Description = 8,
        eMTPA_SF_Category = 0x10,
        eMTPA_SF_Expiry = 0x20,
        eMTPA_SF_PutOrCall = 0x40,
        eMTPA_SF_StrikePrice = 0x80,
        eMTPA_SF_Multiplier = 0x100,
        eMTPA_SF_Currency = 0x200
    }

    /// <summary>
    /// Selects what the MTPA_ITraderPropertiesInfo indexer returns; Account (0) is the only member.
    /// </summary>
    public enum MTPA_TraderProperties
    {
        eMTPA_TP_Account = 0
    }

    /// <summary>
    /// Positions, Accounts and Orders are bits 1, 2 and 4, so all three together make 7, and
    /// No_Updates (0) is the empty set.
    /// </summary>
    public enum MTPA_UpdatableItems
    {
        eMTPA_UI_Positions = 1,
        eMTPA_UI_Accounts = 2,
        eMTPA_UI_Orders = 4,
        eMTPA_UI_No_Updates = 0
    }
}
