/*
 * Builds a unique reply topic name as "Request:" plus a new GUID, turned into a SolaceTopic by
 * conversion from string.
 */
using System;

namespace AlveNia.Net.Interface
{
    public static class ISolaceMessengerEctensions
    {
        public static SolaceTopic GenerateResponseTopic<MsgObjectType, RecvPackageType>(this ISolaceMessenger<MsgObjectType, RecvPackageType> solaceMessenger)
        {
            return "Request:" + Guid.NewGuid().ToString();
        }
    }
    
}
