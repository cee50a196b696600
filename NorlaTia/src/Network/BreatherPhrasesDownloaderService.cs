/*
 * Downloads the meditation phrase text file and splits it into phrases at blank lines. It puts
 * AppConstants.Random_Thoughts first and hands the array to the listener. The method returns at
 * once, and the listener is called later from the request task's continuation, not necessarily on
 * the caller's thread. Failed requests and empty text both report a null array with the request's
 * message.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using NorlaTia.Delegates;
using NorlaTia.Models;

namespace NorlaTia.Network
{
    public class BreatherPhrasesDownloaderService
    {
        public static void DownloadPhraseList(IBreatherPhrasesDownloaderService listener)
        {
            ConnectionManager manager = new ConnectionManager();
            // The request is sent with no body and is not awaited; ContinueWith runs once the task
            // completes.
            manager.SendHttpRequestForTxt(AppConfig.MeditationFileUrl, null, System.Net.Http.HttpMethod.Get).ContinueWith(task =>
            {
                TaskResult result = task.Result;
                if (result.status)
                {
                    if (result.data != null)
                    {
                        string data = Convert.ToString(result.data);
                        if (!string.IsNullOrEmpty(data))
                        {
                            // The split is on a blank line, with Windows or Unix line endings.
                            string[] arr = data.Split(new string[] { "\r\n\r\n", "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
                            // For example, "a\r\n\r\nb\n\nc" splits into three phrases, and runs
                            // of extra blank lines leave no empty entries.
                            List<string> list = new List<string>(arr);
                            // Random_Thoughts takes index 0, so the downloaded phrases start at
                            // index 1; three phrases yield a four-element array.
                            list.Insert(0, AppConstants.Random_Thoughts);
                            arr = list.ToArray();
                            listener.UpdateResultOnPhrasesDownload(arr, "Success");
                        }
                        else
                        {
                            // An empty text body is reported as a null array, carrying the
                            // request's message rather than "Success".
                            listener.UpdateResultOnPhrasesDownload(null, result.message);
                        }
                    }
                }
                else
                {
                    listener.UpdateResultOnPhrasesDownload(null, result.message);
                }
            });
        }
    }
}
