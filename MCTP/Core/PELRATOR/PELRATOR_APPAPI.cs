/*
 * Handles app requests that change state or need more than a plain lookup: device sign-on,
 * enabling or disabling strategies, log upload, and starting or stopping the whole system or
 * single broker connections. It also builds the reply JSON for queries. Each Process method
 * deserializes jsonStr into its own request type, acts on shared state such as
 * _subscribedDictionary, _strategyItems and the broker dictionaries, and returns a serialized
 * response carrying an EAppSolaceRspCode. ProcessAPPSignon must run before a device's other
 * requests are routed here, because it sets BelveLiaAPI.CurrentDeviceID. ProcessAPPBasicQuery
 * wraps query results into the success or exception response shape.
 */
using Core.BaseBroker;
using System;
using System.Collections.Generic;
using System.Linq;
using Core.BelveLia.APPJson;
using Core.Strategy;
using ExtLib.Enum;
using EvbeLia.JsonSupport;

using Logger;
using DalraNix;
using Core.BelveLia;
using System.Collections.Concurrent;
using PriteLio;
using AlveNia.Net;
using Core.PELRATOR.SettingList;

namespace Core.PELRATOR
{
    public partial class PELRATOR
    {
        /// <summary>
        /// Runs outside any try block, so a deserialization failure propagates to the caller's
        /// catch, which logs it and returns an empty reply.
        /// </summary>
        private string ProcessAPPSignon(string jsonStr)
        {
            _applogger?.Info("[PELRATOR]收到APP登錄請求");
            var dataObj = JsonHelper.Deserialize<APPSignOn_Request>(jsonStr);
            var devicetoken = dataObj.token;
            var userguid = BelveLiaAPI.UserGuid;
            var oldDeviceID = BelveLiaAPI.CurrentDeviceID;

            // All subscriptions are reset to false so the new device starts with nothing
            // subscribed; ToArray copies the keys so values can be set while iterating.
            foreach (var key in _subscribedDictionary.Keys.ToArray())
            {
                _subscribedDictionary[key] = false;
            }
            
            // The previous device is told it was signed off on its own signon topic with state -1.
            // If the same device signs on again, it receives the sign-off and then the sign-on
            // message.
            if (oldDeviceID != null)
            {
                _applogger?.Info("[PELRATOR]對" + oldDeviceID + "送出登出訊息");
                var signOffData = new APPSignOn_Publish
                {
                    state = -1,
                    msg = "已登出",
                    time = DateTime.Now.ToString("yyyyMMddHHmmss")
                };
                PublishAppDataTaskJob(
                    $"{userguid}/{oldDeviceID}/signon",
                    JsonHelper.Serialize(signOffData)
                );
            }

            var signOnData = new APPSignOn_Publish()
            {
                state = 0,
                msg = "已登入",
                time = DateTime.Now.ToString("yyyyMMddHHmmss")
            };

            // The device ID is switched before the sign-on message is published, so requests from
            // the new device are accepted from this point on.
            BelveLiaAPI.CurrentDeviceID = devicetoken;
            _applogger?.Info($@"[PELRATOR]APP裝置已登錄，Devicetoken = {devicetoken}");


            PublishAppDataTaskJob(
                $"{userguid}/{devicetoken}/signon",
                JsonHelper.Serialize(signOnData)
            );

            return JsonHelper.Serialize(BuildAPPResponse(
                (int)EAppSolaceRspCode.Success,
                null));
        }


        /// <summary>
        /// state 1 enables the listed strategies and any other value disables them. Example: idxs
        /// ["3","7"] with state 1 logs "idxs = 3,7," and sets ManualEnable to true on both
        /// strategies, where they exist.
        /// </summary>
        private string ProcessAPPStrategyActionChange(string jsonStr)
        {
            var data = JsonHelper.Deserialize<APPChangeStrategyAction_Request>(jsonStr).data;
            string ptnidx = "";
            // The log text is built before the try block, so null data or idxs throws to the
            // caller instead of returning an Exception code.
            foreach (var id in data.idxs)
                ptnidx += id + ",";
            _applogger?.Info($"[遠端APP操控]變更策略上下架設定:state = {data.state == 1} | idxs = {ptnidx}");
            try
            {
                for (int i = 0; i < data.idxs.Length; i++)
                {
                    string ptnid = data.idxs[i];
                    // Each lookup and update holds _strategyItems.Lock; ids that are not found are
                    // skipped silently and the reply is still Success.
                    lock (_strategyItems.Lock)
                    {
                        if (_strategyItems.TryGetValue(ptnid, out var strategy))
                        {
                            strategy.ManualEnable = (data.state == 1);
                        }
                    }
                }
                return JsonHelper.Serialize(BuildAPPResponse(
                    (int)EAppSolaceRspCode.Success,
                    null));
            }
            catch (Exception ex)
            {
                _applogger?.Error($"[遠端APP操控]變更策略上下架設定 Error:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
                return JsonHelper.Serialize(BuildAPPResponse(
                    (int)EAppSolaceRspCode.Exception,
                    null));
            }
        }

        private string ProcessAPPUploadLog(string jsonStr)
        {
            try
            {
                _applogger?.Info("[遠端APP操控]上傳LOG");
                var dataObj = JsonHelper.Deserialize<APPUploadLog_Request>(jsonStr);
                UploadLogByData(dataObj.data);
                return JsonHelper.Serialize(BuildAPPResponse(
                    (int)EAppSolaceRspCode.Success,
                    null));
            }
            catch (Exception ex)
            {
                _applogger?.Error($"[遠端APP操控]上傳LOG Error:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
                return JsonHelper.Serialize(BuildAPPResponse(
                    (int)EAppSolaceRspCode.Exception,
                    null));
            }
        }

        /// <summary>
        /// 進行Log上傳
        /// </summary>
        public bool UploadLogByData(LogUploadData data)
        {
            // Tuples compare by value, so a provider registered twice under the same name and type
            // appears only once.
            var brokerTypeDic = new HashSet<Tuple<string, Type>>();

            // 本來就有注冊的所有Provider
            var manager = BrokerManager.Manager;
            var futureProviderTypes = manager.FutureTypeInfos;
            var stockProviderTypes = manager.StockTypeInfos;
            foreach (var type in futureProviderTypes)
            {
                brokerTypeDic.Add(new Tuple<string, Type>(type.Name, type.Type));
            }
            foreach (var type in stockProviderTypes)
            {
                brokerTypeDic.Add(new Tuple<string, Type>(type.Name, type.Type));
            }

            // Requested broker names are deduplicated, and each is matched against every
            // registered name, so one name can select several provider types and an unknown name
            // selects none. Example: bk ["A","A","B"] with registrations (A,T1) and (B,T2) gives
            // {T1,T2}.
            var selectBkType = new HashSet<string>(data.bk);
            var selectType = new HashSet<Type>();
            foreach (var t in selectBkType)
            {
                foreach (var btype in brokerTypeDic)
                {
                    if (t == btype.Item1)
                    {
                        selectType.Add(btype.Item2);
                    }
                }
            }

            // The log path comes from the first setting's Base; with no settings, or an empty
            // LogPath, _defaultLogPath is used.
            Setting.BaseSetting baseSetting = _settingList.Values.FirstOrDefault()?.Base;

            string logpath = string.IsNullOrEmpty(baseSetting?.LogPath) ?
                _defaultLogPath : baseSetting.LogPath;

            var mailSender = new Setting.LogUpload.MailSender();
            mailSender
                .setMailSender(
                    data.name,
                    data.phone,
                    data.email,
                    data.sales,
                    data.type,
                    _mcKind,
                    data.msg,
                    false,
                    logpath,
                    _caption,
                    selectType.ToArray(),
                    System.Drawing.SystemIcons.Application,
                    _mcKind != MCKind.PELRATOR,
                    true
                );

            // The zip step runs before sending. Its problems are only logged as warnings, and the
            // method returns the send result alone.
            mailSender.zipFile_App(out var zipMsg);
            var result = mailSender.sendMail_APP(out var mailMsg);


            if (!string.IsNullOrEmpty(zipMsg))
            {
                _applogger?.Warn($"[遠端指令上傳LOG]發生問題:{zipMsg}");
            }
            if (!string.IsNullOrEmpty(mailMsg))
            {
                _applogger?.Warn($"[遠端指令上傳LOG]發生問題:{mailMsg}");
            }
            return result;
        }

        #region ConnectState

        /// <summary>
        /// An empty or missing idx list applies to the whole system: state 0 calls Close and any
        /// other state calls Start(false). A non-empty list applies only to the named brokers, with
        /// the same state rule.
        /// </summary>
        private string ProcessAPPChangeConnectState(string jsonStr)
        {
            try
            {
                var data = JsonHelper.Deserialize<APPChangeConnectState_Request>(jsonStr);
                if (data.idx == null || data.idx.Length == 0)
                {

                    if (data.state == 0)
                    {
                        Close();
                    }
                    else
                    {
                        Start(false);
                    }

                }
                else
                {
                    if (data.state == 0)
                    {
                        App_DisconnectBrokers(data);
                    }
                    else
                    {
                        App_ConnectBrokers(data);
                    }
                }

                return JsonHelper.Serialize(BuildAPPResponse(
                (int)EAppSolaceRspCode.Success,
                null));
            }
            catch (Exception ex)
            {
                _applogger?.Error($"[遠端APP操控]變更連線狀態失敗 Error:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
                return JsonHelper.Serialize(BuildAPPResponse(
                    (int)EAppSolaceRspCode.Exception,
                    null));
            }
        }
        #endregion

        private void App_ConnectBrokers(APPChangeConnectState_Request req)
        {
            // Brokers are matched by BrokerKey among a snapshot of _enableBrokerDic values taken
            // for each key. Every match is connected through CheckVerifyAndConnect, and keys with
            // no match are only logged.
            foreach (var tarbrokerkey in req.idx)
            {
                bool exists = false;
                _applogger?.Info($"[遠端APP指令]:建立券商連線 - {tarbrokerkey}");
                var brokers = _enableBrokerDic.Values.ToArray();
                foreach (var brokerWrapper in brokers)
                {
                    if (brokerWrapper.BrokerKey == tarbrokerkey)
                    {
                        CheckVerifyAndConnect(brokerWrapper);
                        exists = true;
                    }
                }
                if (!exists)
                {
                    _applogger?.Info($"[遠端APP指令]:建立券商連線失敗 - {tarbrokerkey} 不存在");
                }
            }
        }
        public void App_DisconnectBrokers(APPChangeConnectState_Request req)
        {
            foreach (var tarbrokerkey in req.idx)
            {
                _applogger?.Info($"[遠端APP指令]:切斷券商連線 - {tarbrokerkey}");
                // Unlike connecting, disconnecting looks the key up directly in _brokerWrapperDic.
                if (_brokerWrapperDic.TryGetValue(tarbrokerkey, out var brokerWrapper))
                {
                    bool delOrder = false;
                    // Orders are deleted on close if any one of the broker's settings has
                    // CheckOrderDisconnect set.
                    foreach (var setting in brokerWrapper.Settings)
                    {
                        if (setting.Common.CheckOrderDisconnect)
                        {
                            delOrder = true;
                        }
                    }
                    CloseBroker(brokerWrapper, delOrder);
                }
                else
                {
                    _applogger?.Info($"[遠端APP指令]:切斷券商連線 - {tarbrokerkey} 不存在");
                }
            }
        }

        #region ConnectState
        private string ProcessConnectStateQuery()
        {
            var list = new List<ConnectState_ForApp>();

            // Each datafeed reports 1 only when its state is Complete and 0 otherwise; idx is the
            // enum key's name and name is its description.
            foreach (var datafeedconnectstate in _dataFeedConnectStates)
            {
                list.Add(new ConnectState_ForApp()
                {
                    idx = datafeedconnectstate.Key.ToString(),
                    name = datafeedconnectstate.Key.GetEnumDescription(),
                    state = datafeedconnectstate.Value
                        == DatafeedConnectionState.Complete ? 1 : 0,
                });
            }


            var brokers = GetAllBrokerConnectStateForApp();
            try
            {
                // The reply data is one object holding both the broker array and the datafeed
                // array, unlike the flat arrays of other queries.
                var json = JsonHelper.Serialize(new FenviviaPlusBaseResponse()
                {
                    data = new
                    {
                        brokers = brokers.ToArray(),
                        datafeed = list.ToArray(),
                    },
                    rspCode = ((int)EAppSolaceRspCode.Success).ToString(),
                    rspMsg = EAppSolaceRspCode.Success.GetEnumDescription()
                });
                return json;
            }
            catch (Exception ex)
            {
                // On failure data is null, the Exception code is returned, and the error is
                // logged.
                var simple = new FenviviaPlusBaseResponse();
                simple.data = null;
                simple.rspCode = ((int)EAppSolaceRspCode.Exception).ToString();
                simple.rspMsg = EAppSolaceRspCode.Exception.GetEnumDescription();
                _applogger?.Error($"ProcessAPPQuery[ConnectState] Error:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
                return JsonHelper.Serialize(simple);
            }
        }
        #endregion ConnectState

        /// <summary>
        /// Array results are wrapped in FenviviaPlusBaseResponse_Array. When serialization fails,
        /// an empty array replaces the data so the reply keeps its array shape.
        /// </summary>
        public string ProcessAPPBasicQuery(string type, Object[] arg)
        {
            try
            {


                var simple = new FenviviaPlusBaseResponse_Array()
                {
                    data = arg,
                    rspCode = ((int)EAppSolaceRspCode.Success).ToString(),
                    rspMsg = EAppSolaceRspCode.Success.GetEnumDescription()
                };
                var json = JsonHelper.Serialize(simple);
                return json;
            }
            catch (Exception ex)
            {
                var simple = new FenviviaPlusBaseResponse_Array();
                simple.data = new string[0];
                simple.rspCode = ((int)EAppSolaceRspCode.Exception).ToString();
                simple.rspMsg = EAppSolaceRspCode.Exception.GetEnumDescription();
                _applogger?.Error($"ProcessAPPQuery[{type}] Error:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
                return JsonHelper.Serialize(simple);
            }
        }
        /// <summary>
        /// Non-array results, and arrays the caller cast to object, go into
        /// FenviviaPlusBaseResponse; on failure data becomes an empty string.
        /// </summary>
        private string ProcessAPPBasicQuery(string type, Object arg)
        {
            try
            {
                var simple = new FenviviaPlusBaseResponse()
                {
                    data = arg,
                    rspCode = ((int)EAppSolaceRspCode.Success).ToString(),
                    rspMsg = EAppSolaceRspCode.Success.GetEnumDescription()
                };
                var json = JsonHelper.Serialize(simple);
                return json;
            }
            catch (Exception ex)
            {
                var simple = new FenviviaPlusBaseResponse();
                simple.data = "";
                simple.rspCode = ((int)EAppSolaceRspCode.Exception).ToString();
                simple.rspMsg = EAppSolaceRspCode.Exception.GetEnumDescription();
                _applogger?.Error($"ProcessAPPQuery[{type}] Error:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
                return JsonHelper.Serialize(simple);
            }
        }
    }
}
