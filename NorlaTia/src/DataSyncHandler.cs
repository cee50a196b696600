using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NorlaTia.Models;
using NorlaTia.Network;

namespace NorlaTia
{
    public class DataSyncHandler
    {
        /// <summary>
        /// Returns at once; the listener is called later on a continuation thread, not the caller's
        /// thread.
        /// </summary>
        public static void SyncUserResponses(int userId, List<RulesInfo> rulesList, string platform, SyncDataListener listener)
        {
            ConnectionManager connManager = new ConnectionManager();

            SyncReqeustPayloadModel payloadModel = new SyncReqeustPayloadModel(userId, rulesList, platform);
            connManager.SendHttpRequest(AppConfig.SyncRecordsURL, payloadModel, System.Net.Http.HttpMethod.Post).ContinueWith(task =>
            {
                // task.Result throws AggregateException here if the request faulted.
                Network.TaskResult result = task.Result;
                if (result.status)
                {
                    if (result.data != null)
                    {
                        // data is turned into a string and parsed again with the user settings, so
                        // errors are swallowed. Data that is not a JSON object parses to null and
                        // counts as a failed sync.
                        SyncDataResponseModel syncResponse = JsonConvert.DeserializeObject<SyncDataResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);
                        listener.UpdateAfterSyncData(syncResponse != null && syncResponse.status, syncResponse?.message ?? result.message);
                    }
                    else
                    {
                        listener.UpdateAfterSyncData(false, result.message);
                    }
                }
                else
                {
                    listener.UpdateAfterSyncData(false, result.message);
                }
            });
        }
    }
}
