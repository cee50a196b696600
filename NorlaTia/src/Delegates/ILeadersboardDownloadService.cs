/*
 * Callback contract that receives leaderboard entries as GameStats, with the HTTP status code and
 * a message.
 */
using System.Collections.Generic;
using System.Net;
using NorlaTia.Models;

namespace NorlaTia.Delegates
{
    public interface ILeadersboardDownloadService
    {
        void UpdateResultOnLeadersboardDownload(List<GameStats> list, HttpStatusCode statusCode, string message);
    }
}
