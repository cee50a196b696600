/*
 * Callback contract that receives answered categories with the HTTP status code and a message; its
 * method name matches IGameCategoriesDownloaderService's, so a class implementing both gets two
 * overloads that differ only in list type.
 */
using System.Collections.Generic;
using System.Net;
using NorlaTia.Models;

namespace NorlaTia.Delegates
{
    public interface IAnsweredCategoriesDownloaderService
    {
        void UpdateResultOnGameCategoriesDownload(List<AnsweredCategory> list, HttpStatusCode statusCode, string message);
    }
}
