/*
 * Callback contract that receives a list of GameQuestion items with the HTTP status code and a
 * message.
 */
using System.Collections.Generic;
using System.Net;
using NorlaTia.Models;

namespace NorlaTia.Delegates
{
    public interface IGameQuestionsDownloaderService
    {
        void UpdateResultOnGameQuestionDownload(List<GameQuestion> list, HttpStatusCode statusCode, string message);
    }
}
