/*
 * Requests the video list for a given data version by appending the version to the videos URL
 * path. It parses the body with User.UserSerializerSettings and reports the list, a message and
 * the server's versionNumber to the listener. A null list signals any outcome other than success.
 * When no response body could be read, the version is reported as 0.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using NorlaTia.Delegates;
using NorlaTia.Models;

namespace NorlaTia.Network
{
    public class VideoDataDownloadService
    {
        public static void DownloadVideosData(IVideoDataDownloadService listener, int currentVersion)
        {
            ConnectionManager manager = new ConnectionManager();
            // For example, a currentVersion of 3 produces AppConfig.VideosDataURL followed by
            // "/3".
            string URL = string.Format("{0}/{1}", AppConfig.VideosDataURL, currentVersion);
            manager.SendHttpRequest(URL, null, System.Net.Http.HttpMethod.Get).ContinueWith(task =>
            {
                TaskResult result = task.Result;
                if (result.status)
                {
                    if (result.data != null)
                    {
                        VideoResponseModel response = JsonConvert.DeserializeObject<VideoResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);

                        // A 200 code alone is not enough; a 200 response with a null videosList
                        // falls to the later branches and delivers a null list.
                        if (response.code == 200 && response.videosList != null)
                        {
                            List<VideoInfo> list = response.videosList;
                            listener.UpdateResultAfterDownloadData(list, response.message, response.versionNumber);

                        }
                        else if (response.code == AppConstants.CODE_USER_NOT_EXIST)
                        {
                            // Both list and message are passed as null here, unlike the else
                            // branch, which forwards response.message.
                            listener.UpdateResultAfterDownloadData(null, null, response.versionNumber);
                        }
                        else
                        {
                            listener.UpdateResultAfterDownloadData(null, response.message, response.versionNumber);
                        }
                    }
                    else
                    {
                        // With no response body there is no version to read, so 0 is reported
                        // along with the request's message.
                        listener.UpdateResultAfterDownloadData(null, result.message, 0);
                    }
                }
                else
                {
                    listener.UpdateResultAfterDownloadData(null, result.message, 0);
                }
            });
        }
    }
}
