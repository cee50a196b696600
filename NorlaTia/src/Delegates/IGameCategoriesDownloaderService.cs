/*
 * Callback contract that receives a list of GameCategory items with the HTTP status code and a
 * message.
 */
using System.Collections.Generic;
using System.Net;
using NorlaTia.Models;

namespace NorlaTia.Delegates
{
    public interface IGameCategoriesDownloaderService
    {
        void UpdateResultOnGameCategoriesDownload(List<GameCategory> list, HttpStatusCode statusCode, string message);
    }
}
