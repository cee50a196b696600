/*
 * Callback contract that receives a PostFunctionResponseModel together with the HTTP status code
 * and a message.
 */
using System.Net;
using NorlaTia.Models;

namespace NorlaTia.Delegates
{
   public interface IFunctionPostService
    {
        void UpdateResultAfterPostingQuickStrat(PostFunctionResponseModel obj, HttpStatusCode statusCode, string message);
    }
}
