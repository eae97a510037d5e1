using System.Runtime.InteropServices;
namespace ATPluginInterface
{
    // Written from its callers (BaseImplMCTP); the host's type library is not at hand, so it has no GUID.
    [ComVisible(true)]
    public interface MTPA_ITradingPlugin3
    {
        int PlaceOrder(int TraderId, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order);
        void RequestUpdates(MTPA_UpdatableItems _update_cat);
    }

    // Written from its callers (BaseImplMCTP); the host's type library is not at hand, so it has no GUID.
    [ComVisible(true)]
    public interface MTPA_ITPSerializable
    {
        byte[] SerializeConnectionParams(object Val);
        object DeSerializeConnectionParams(byte[] Stream);
        byte[] SerializeTraderAdditionalParams(object Val);
        object DeSerializeTraderAdditionalParams(byte[] Stream);
    }

    // Written from its callers (BaseImplMCTP); the host's type library is not at hand, so it has no GUID.
    [ComVisible(true)]
    public interface MTPA_ITradingPluginOrders3Modify
    {
        void ModifyOrder(int TraderId, int OrderID, string BrokerSymbolName, string Account, object AdditionalParams, MTPA_SOrder3 Order, MTPA_ModifiableOrderFields fFields);
    }

    // Written from its callers (BaseImplMCTP); the host's type library is not at hand, so it has no GUID.
    [ComVisible(true)]
    public interface MTPA_HOST_ITradingPluginEvents3
    {
        void OnConnectionState(MTPA_ConnectionState ConnectionState, string Message);
        void OnAccountUpdates(string Account, MTPA_AccountAttribites Attribute, double Value);
        void OnOrderState(string brokerSymbolName, string account, int orderID, MTPA_SOrder3 Order, MTPA_OrdrsStatus OrderStatus, int FilledQuantity, double AvgFilledPrice, double LastFilledPrice, string BrokerOrderID, string informativeMessage);
        void OnMarketPosition(string brokerSymbolName, string account, int marketPosition, double price);
        void OnPositionUpdates(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, double Value);
    }
}
