/*
 * Callback contract that receives a single GameStats result with the HTTP status code and a
 * message.
 */
using System.Net;
using NorlaTia.Models;

namespace NorlaTia.Delegates
{
    public interface IGameResponseService
    {
        void UpdateResultAfterGameResponseUpload(GameStats gameResult, HttpStatusCode statusCode, string message);
    }
}
