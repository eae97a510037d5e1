/*
 * Declares the value sets shared by brokers, orders and replies: connection and verification
 * states, price, position and time-in-force kinds, sides, markets, order lifecycle states, reply
 * flags and result codes. Many values carry Description attributes with display text.
 * BaseBroker.doConnectionState reads StateFlag to set IsConnected, and the order pool's reply
 * helpers advance OrderState.
 */
using System;
using System.ComponentModel;

namespace Core.BaseBroker
{
    /// <summary>
    /// 連線狀態
    /// </summary>
    public enum StateFlag
    {
        /// <summary>
        /// doConnectionState sets IsConnected only for Connected and clears it for Disconnecting,
        /// Disconnected, Error and AccError; the others leave it as it was.
        /// </summary>
        [Description("未連線")] NotConnected,
        [Description("連線中")] Connecting,
        [Description("已登入")] LoggedIn,
        [Description("連線完成")] Connected,
        [Description("中斷連線中")] Disconnecting,
        [Description("已斷線")] Disconnected,
        [Description("連線錯誤")] Error,
        [Description("帳號錯誤")] AccError,
        [Description("登入斷線")] LogonDisconnected,
        [Description("逾時斷線")] TimeoutDisconnected,
        [Description("使用者登入中")] UserSigningIn,
        [Description("使用者登出中")] UserSigningOut,
    }

    /// <summary>
    /// 下單機權限驗證狀態; an ID never verified reads as Disconnect (the default), not Verifying
    /// </summary>
    public enum VerifyStateFlag
    {
        [Description("斷線")] Disconnect,
        [Description("驗證中")] Verifying,
        [Description("已驗證")] Verifyed,
        [Description("無權限")] NoPermission,
        [Description("被踢出")] TickOut,
        [Description("服務異常")] ServiceError,
        [Description("逾時")] Timeout,
    }

    /// <summary>
    /// 委託價格別
    /// </summary>
    public enum OrderPType
    {
        /// <summary>
        /// Market is value 0 and so the default, while SorOrder maps unknown price types to
        /// StopLimit.
        /// </summary>
        Market,
        Limit,
        Stop,
        StopLimit,
    }

    /// <summary>
    /// 委託倉別 (期貨新/平倉、股票信用別)
    /// </summary>
    public enum OrderEType
    {
        Auto,
        New,
        Cover,
        DayTrade,
        Combine,
        Combine2,
        Combine3,
        Cash,
        MarginBuy,
        ShortSell,
        AutoRepay,
        StkIOC,
        StkFOK,
        MOO,
        OrderEType_EntryL,
        OrderEType_EntryS,
        OrderEType_ExitS,
        OrderEType_EntryL_ExitS,
        OrderEType_COIL,
        OrderEType_COIS,
        OrderEType_NetPosition,
        OrderEType_Release,
        OrderEType_OpenClear,
        OrderEType_OpenClear2,
        OrderEType_OpenClear3,
        OrderEType_OpenClear_Eq,
        OrderEType_OpenClear2_Eq,
        OrderEType_OpenClear3_Eq,
    }

    /// <summary>
    /// 委託條件
    /// </summary>
    public enum TimeInForce
    {
        /// <summary>
        /// ROD is the default and SorOrder's fallback for unknown codes.
        /// </summary>
        ROD,
        IOC,
        FOK,
    }

    public enum BuySell
    {
        UnKnown,
        Buy,
        Sell,
        SellShort,
    }

    public enum OrderSide
    {
        /// <summary>
        /// SideLost is the default value; SorOrder never produces it.
        /// </summary>
        SideLost,
        Buy,
        Sell,
    }

    /// <summary>
    /// 商品市場: 國內期貨/股票，海外 (夜盤) 期貨/股票
    /// </summary>
    public enum MarketType
    {
        TwFuture,
        TwStock,
        NightFuture,
        NightStock,
    }

    /// <summary>
    /// 委託單狀態
    /// </summary>
    public enum OrderState
    {
        /// <summary>
        /// The order pool treats every state except Filled, Cancelled and Failed as still working.
        /// </summary>
        Pending,
        Sending,
        Sent,
        WaitNewReply,
        GwReceived,
        PreBook,
        Committed,
        PartDealed,
        Filled,
        WaitCancelReply,
        /// <summary>
        /// The pool sets this when a cancel reply leaves part of the quantity open.
        /// </summary>
        IncompleteCancel,
        Cancelled,
        Failed,
        Stockover,
        EngagedOther,
    }

    public enum OrderReplyFlag
    {
        [Description("已送出")] SendSucessed,
        [Description("送單失敗")] SendFailed,
        [Description("委託成功")] Submited,
        [Description("委託失敗")] Rejected,
        [Description("刪改成功")] Changed,
        [Description("刪改失敗")] ModifyFail,
        [Description("已取消")] Canceled,
    }

    public enum DealReplyFlag
    {
        [Description("部分成交")] Dealing,
        [Description("全部成交")] Dealed,
        [Description("成交失敗")] Rejected,
    }

    /// <summary>
    /// 帳號可交易市場 (位元旗標)
    /// </summary>
    [Flags]
    public enum AccMarket
    {
        /// <summary>
        /// Flags combine bitwise, e.g. Stock | Future is 3.
        /// </summary>
        None = 0,
        Stock = 1,
        Future = 2,
        是海外股票 = 4,
        是海外期貨 = 8,
        TaiwanOption = 16,
    }

    public enum CommodityCategory
    {
        Oth,
        Futures,
        Index,
        Stk,
        Finance,
    }

    /// <summary>
    /// 下單商品代碼的月份格式
    /// </summary>
    public enum MonthFormat
    {
        Normal,
        YYYYMM,
        TaiwanCode,
        Obbera,
    }

    /// <summary>
    /// 複式商品由第二隻腳決定買賣別
    /// </summary>
    public enum BrokerSymbolSide2
    {
        None,
        PUT,
    }

    /// <summary>
    /// 券商回傳碼: 0 成功，其他為券商的錯誤碼
    /// </summary>
    public enum BrokerResultCode : long
    {
        /// <summary>
        /// The underlying type is long, so long result codes cast to this enum without narrowing.
        /// </summary>
        UnknownError = -1,
        Success = 0,
        NotLogon = 90000101,
    }
}
