/*
 * Routes JSON requests from the remote app, arriving on Solace topics, to the matching handler and
 * returns the serialized reply as its string result. The topic is read level by level. A
 * LineServices topic is served read-only from its third level. Any other topic must start with the
 * current user GUID, then either the signed-on device ID or "signon", then the request kind
 * (Exucute, Query, Subscribe, Unsubscribe, h). The request's term picks the action, and queries
 * gather current strategy, position, account, order and connection data and wrap it through
 * ProcessAPPBasicQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.BaseBroker;
using Core.GlobalData;
using Core.BelveLia;
using Core.BelveLia.APPJson;
using Core.Strategy;
using Core.UI;
using ExtLib.Enum;
using DalraNix;
using EvbeLia.JsonSupport;
using AlveNia.Net;
using Logger;

namespace Core.PELRATOR
{
    public partial class PELRATOR
    {
        #region 處理遠端APP訊息

        /// <summary>
        /// Returns the reply text for one incoming message. Every path that finds no matching
        /// element or term ends in an Invalid response, while an exception or a topic from another
        /// user ends in string.Empty. Example: topic levels userGuid/deviceId/Query with term
        /// "Account" return the account info response, but the same request from a device that has
        /// not signed on gets the NoLogin response instead.
        /// </summary>
        private string BelveLiaAPI_OnAppMsgRecv(SolaceTopic topic, string jsonStr)
        {
            _applogger?.Info($"[PELRATOR]接收APP訊息:topic={topic.OriginalTopicString}");

            try
            {
                // The LineServices check comes before any use of Head, so that branch does not
                // depend on the user GUID matching.
                var head = topic.Head;
                if (BelveLiaAPI.TopicIsLineServices(topic))//LineServices Topic
                {
                    // For LineServices only the third level carries the request kind, so the first
                    // two levels are skipped without being read.
                    var element = head.Child.Child;//僅有第三層有值

                    // Only term is read from this basic request; handlers that need the full
                    // payload deserialize jsonStr again into their own request type.
                    var request = JsonHelper.Deserialize<BasicAPPRequest>(jsonStr);
                    _applogger?.Info($"[PELRATOR]APP-{element.Name}:{request.term}");
                    // LineServices is limited to queries: Exucute, Subscribe, Unsubscribe and
                    // heartbeat only log a warning and then fall to the Invalid reply below.
                    switch (element.Name)
                    {
                        case "Exucute":
                            {
                                WarningLog("LineServices不支援Exucute");
                                break;
                            }
                        case "Query":
                            {
                                switch (request.term)
                                {
                                    case "StrategyList":
                                        return ProcessAPPBasicQuery(request.term, GetNowAllStrategyItemDatas());
                                    case "StrategyMain":
                                        return ProcessAPPBasicQuery(request.term, GetNowAllMasterSymbolStrategyDatas());
                                    case "RealPosition":
                                        // The cast to object makes this call bind to the
                                        // single-object overload of ProcessAPPBasicQuery, so the
                                        // result goes out in a FenviviaPlusBaseResponse instead of
                                        // the array response; the Wash case does the same.
                                        return ProcessAPPBasicQuery(request.term, (object)GetAllRealPositionForAPP());
                                    case "StrategyPosition":
                                        {
                                            // Each current strategy item is wrapped one-to-one
                                            // into an app-facing position record before sending;
                                            // StrategyKPI below does the same with KPI records.
                                            var allStrategyDatas = GetNowAllStrategyItemDatas();
                                            var arg = new List<StrategyPosition_ForApp>();
                                            for (var i = 0; i < allStrategyDatas.Length; i++)
                                            {
                                                var data = allStrategyDatas[i];
                                                arg.Add(new StrategyPosition_ForApp(data));
                                            }
                                            return ProcessAPPBasicQuery(request.term, arg.ToArray());
                                        }
                                    case "StrategyKPI":
                                        {
                                            var allStrategyDatas = GetNowAllStrategyItemDatas();
                                            var arg = new List<StrategyKPI_ForApp>();
                                            for (var i = 0; i < allStrategyDatas.Length; i++)
                                            {
                                                var data = allStrategyDatas[i];
                                                arg.Add(new StrategyKPI_ForApp(data));
                                            }
                                            return ProcessAPPBasicQuery(request.term, arg.ToArray());
                                        }
                                    case "Account":
                                        return ProcessAPPBasicQuery(request.term, GetAcctInfosForApp());
                                    case "ConnectState":
                                        // Connection state has its own builder because its data
                                        // combines broker and datafeed arrays in one object.
                                        return ProcessConnectStateQuery();
                                    case "Wash":
                                        return ProcessAPPBasicQuery(request.term, (object)_currentWsashStatesForApp.Values.ToArray());
                                    case "Order":
                                        return ProcessAPPBasicQuery(request.term, GetNowAllMasterOrderDatasForDisplay());
                                    case "WarnOrder":
                                        return ProcessAPPBasicQuery(request.term, GetNowAllIncompleteOrderDatas());
                                    case "BrokerType":
                                        return ProcessAPPBasicQuery(request.term, GetBrokerListNames());
                                }
                                break;
                            }
                        case "Subscribe":
                            {
                                WarningLog("LineServices不支援Subscribe");
                                break;
                            }
                        case "Unsubscribe":
                            {
                                WarningLog("LineServices不支援Unsubscribe");
                                break;
                            }
                        case "h":
                            {
                                //LineServices不會發心跳包給Solace
                                WarningLog("LineServices不支援心跳包");
                                break;
                            }
                    }

                    // Reached after any unsupported kind or an unknown query term; every break
                    // above leads here.
                    return JsonHelper.Serialize(BuildAPPResponse(
                        (int)EAppSolaceRspCode.Invalid,
                        EAppSolaceRspCode.Invalid.GetEnumDescription()));
                }
                else
                {
                    // 目前不支援多端，檢查topic內的head.Name是否為userguid
                    if (head != null && head.Name == BelveLiaAPI.UserGuid)
                    {
                        // The second level is either the device ID that last signed on or the
                        // literal "signon"; anything else gets NoLogin.
                        var child = head.Child;

                        // CurrentDeviceID is set by ProcessAPPSignon, so only the most recently
                        // signed-on device reaches these handlers, and an earlier device falls
                        // through to NoLogin.
                        if (child.Name == BelveLiaAPI.CurrentDeviceID)
                        {
                            _applogger?.Info($"[PELRATOR]接收來自此DeviceID的APP請求={BelveLiaAPI.CurrentDeviceID}");
                            var element = child.Child; //元素的值。EX: Exucute

                            var request = JsonHelper.Deserialize<BasicAPPRequest>(jsonStr);
                            _applogger?.Info($"[PELRATOR]APP-{element.Name}:{request.term}");

                            switch (element.Name)
                            {
                                // Exucute terms change live state; each handler parses jsonStr
                                // itself and returns its own Success or Exception reply.
                                case "Exucute":
                                    {
                                        switch (request.term)
                                        {
                                            case "ConnectState":
                                                return ProcessAPPChangeConnectState(jsonStr);
                                            case "LogUpload":
                                                return ProcessAPPUploadLog(jsonStr);
                                            case "StrategyAction":
                                                return ProcessAPPStrategyActionChange(jsonStr);

                                        }
                                        break;
                                    }
                                case "Query":
                                    {
                                        switch (request.term)
                                        {
                                            // Same query terms and builders as the LineServices
                                            // branch.
                                            case "StrategyList":
                                                return ProcessAPPBasicQuery(request.term, GetNowAllStrategyItemDatas());
                                            case "StrategyMain":
                                                return ProcessAPPBasicQuery(request.term, GetNowAllMasterSymbolStrategyDatas());
                                            case "RealPosition":
                                                return ProcessAPPBasicQuery(request.term, (object)GetAllRealPositionForAPP());
                                            case "StrategyPosition"://交由Server轉換
                                                {
                                                    var allStrategyDatas = GetNowAllStrategyItemDatas();
                                                    var arg = new List<StrategyPosition_ForApp>();
                                                    for (var i = 0; i < allStrategyDatas.Length; i++)
                                                    {
                                                        var data = allStrategyDatas[i];
                                                        arg.Add(new StrategyPosition_ForApp(data));
                                                    }
                                                    return ProcessAPPBasicQuery(request.term, arg.ToArray());
                                                }
                                            case "StrategyKPI"://交由Server轉換
                                                {
                                                    var allStrategyDatas = GetNowAllStrategyItemDatas();
                                                    var arg = new List<StrategyKPI_ForApp>();
                                                    for (var i = 0; i < allStrategyDatas.Length; i++)
                                                    {
                                                        var data = allStrategyDatas[i];
                                                        arg.Add(new StrategyKPI_ForApp(data));
                                                    }
                                                    return ProcessAPPBasicQuery(request.term, arg.ToArray());
                                                }
                                            case "Account":
                                                return ProcessAPPBasicQuery(request.term, GetAcctInfosForApp());
                                            case "ConnectState":
                                                return ProcessConnectStateQuery();
                                            case "Wash":
                                                return ProcessAPPBasicQuery(request.term, (object)_currentWsashStatesForApp.Values.ToArray());
                                            case "Order":
                                                return ProcessAPPBasicQuery(request.term, GetNowAllMasterOrderDatasForDisplay());
                                            case "WarnOrder":
                                                return ProcessAPPBasicQuery(request.term, GetNowAllIncompleteOrderDatas());
                                            case "BrokerType":
                                                return ProcessAPPBasicQuery(request.term, GetBrokerListNames());
                                        }
                                        break;
                                    }
                                case "Subscribe":
                                    {
                                        _applogger?.Info($"[PELRATOR]APP訂閱資訊:{request.term}");

                                        try
                                        {
                                            // Only terms already present as keys in
                                            // _subscribedDictionary can be subscribed, and no key
                                            // is added here, so an unknown term returns
                                            // SubscribeItemNotExist without touching state.
                                            if (!_subscribedDictionary.ContainsKey(request.term))
                                            {
                                                return JsonHelper.Serialize(BuildAPPResponse(
                                                    (int)EAppSolaceRspCode.SubscribeItemNotExist,
                                                    null));
                                            }

                                            // Exceptions from PrepareSubscribe are caught just
                                            // below and returned as an Exception code with the
                                            // message and simplified stack trace, not passed to
                                            // the outer catch.
                                            PrepareSubscribe(request.term);

                                            return JsonHelper.Serialize(BuildAPPResponse(
                                                0,
                                                null));
                                        }
                                        catch (Exception ex)
                                        {
                                            return JsonHelper.Serialize(BuildAPPResponse(
                                                (int)EAppSolaceRspCode.Exception,
                                                $"訂閱失敗，錯誤原因:{ex.Message}|{ex.GetSimplifiedStackTrace()}"));
                                        }
                                    }
                                case "Unsubscribe":
                                    {
                                        _applogger?.Info($"[PELRATOR]APP解訂閱:{request.term}");

                                        // Unsubscribing only clears the flag; the key stays, so
                                        // the same term can be subscribed again later.
                                        if (_subscribedDictionary.ContainsKey(request.term))
                                        {
                                            _subscribedDictionary[request.term] = false;
                                            return JsonHelper.Serialize(BuildAPPResponse(
                                                0,
                                                null));
                                        }

                                        return JsonHelper.Serialize(BuildAPPResponse(
                                            (int)EAppSolaceRspCode.SubscribeItemNotExist,
                                            null));
                                    }
                                // After recording the time, the break leads to the Invalid reply
                                // below, so a heartbeat receives that response rather than
                                // Success.
                                case "h":
                                    {
                                        //設定最後一次心跳包時間
                                        BelveLiaAPI.LastAppHeartBeatTime = DateTime.Now;

                                        break;
                                    }
                            }
                            return JsonHelper.Serialize(BuildAPPResponse(
                                (int)EAppSolaceRspCode.Invalid,
                                EAppSolaceRspCode.Invalid.GetEnumDescription()));
                        }

                        // A signon request is accepted from any device ID under the right user
                        // GUID, which lets a new device replace the current one.
                        if (child.Name == "signon")
                        {
                            return ProcessAPPSignon(jsonStr);
                        }
                        _applogger?.Info("[PELRATOR]接收到非登入狀態的裝置ID");
                        // NoLogin is built as a FenviviaPlusBaseResponse directly, with null data,
                        // rather than through BuildAPPResponse.
                        return JsonHelper.Serialize(new FenviviaPlusBaseResponse()
                        {
                            rspCode = ((int)EAppSolaceRspCode.NoLogin).ToString(),
                            rspMsg = EAppSolaceRspCode.NoLogin.GetEnumDescription(),
                            data = null
                        });
                    }

                    // A missing head or a different user GUID is only logged and answered with
                    // string.Empty from the end of the method.
                    _applogger?.Info("[PELRATOR]接收到不正確的UserGUID");
                }
            }
            catch (Exception ex)
            {
                // Catches failures from deserialization, a missing topic level, and handlers such
                // as ProcessAPPSignon or the strategy action change whose work runs partly outside
                // their own try blocks.
                ErrorLog(
                    $"接收APP訊息錯誤:topic={topic},jsonStr={jsonStr},errMsg = {ex.Message}"
                );
            }

            return string.Empty;
        }
        #endregion
        private void OnServicesLogin(bool doing)
        {
        }

        /// <summary>
        /// Opens OrderCancelSettingBox through IndependentUIThread with a fixed semicolon-separated
        /// list of times, so the dialog is created on that UI thread rather than the caller's.
        /// </summary>
        public void TEST()
        {
            IndependentUIThread.Invoke(() =>
            {
                OrderCancelSettingBox.Open("18:30:30;19:31:22;20:15:45;21:00:00;22:30:15");
            });
            
        }

    }
}
