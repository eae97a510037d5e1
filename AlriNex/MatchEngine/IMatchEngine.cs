/*
 * Defines the event-driven contract of a matching engine for one symbol. Callers submit new,
 * modify and cancel requests, each tagged with their own send key. Outcomes come back only through
 * the six events, not through return values. A new order gets an engine-side order key, and later
 * events refer to it. ImportMarketPrice feeds an outside price into the engine, and MarketPrice
 * reads the current one back.
 */
using AlriNex.Enum;
using System;

namespace AlriNex.MatchEngine
{
    public delegate void OrderReply
    (
        string orderKey,
        string acct,
        string symb,
        AlriNex.Enum.EOrderType ordType,
        AlriNex.Enum.EDirection direction,
        uint qty,
        decimal price,
        decimal triggerPrice
    );

    public delegate void CancelReply
    (
        string orderKey,
        uint orderQty,
        uint cancelQty,
        string msg
    );

    public delegate void DealReply
    (
        string orderKey,
        string acct, 
        string symb,
        AlriNex.Enum.EDirection direction, 
        decimal thisDealPrice,
        uint thisDealQty,
        uint orderQty
    );

    public delegate void RejectReply
    (
        string orderKey,
        string msg
    );

    /// <summary>
    /// Carries three keys: the modify request's own key, the key of the order it replaced and the
    /// key of the order created in its place.
    /// </summary>
    public delegate void ModifyReply
    (
         string modifyOrderKey,
        string origOrderKey,
        string newOrderKey,
         string acct,
        string symb,
         uint newQty,
        decimal newPrice,
         decimal newTrigger
     );

    public delegate void AckReply
    (
        string sendKey,
        string orderKey,
        string acct,
        string symb
    );

    public interface IMatchEngine
    {
        event AckReply OnAck;
        event OrderReply OnOrder;
        event CancelReply OnCancel;
        event DealReply OnDeal;
        event ModifyReply OnModify;
        event RejectReply OnReject;

        /// <summary>
        /// Nullable, so an engine can report that it has no market price.
        /// </summary>
        decimal? MarketPrice { get; }

        string Symbol { get; }

        void ImportMarketPrice(decimal price);

        /// <summary>
        /// The trigger price defaults to 0, so callers can leave it out for Market and Limit
        /// orders.
        /// </summary>
        void NewOrder(string sendKey, string account, string symbol, EOrderType ordType, EDirection direction, ETimeInForce tif, uint qty, decimal price, decimal triggerPrice = 0);

        void ModifyOrder(string sendKey, string orderKey, uint newQty, decimal newPrice, decimal newTriggerPrice = 0);

        void CancelOrder(string sendKey, string origOrderKey);
    }
}
