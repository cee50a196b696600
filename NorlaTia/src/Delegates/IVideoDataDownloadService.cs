/*
 * Callback through which VideoDataDownloadService reports the video list, a message and the
 * server's version number.
 */
using System.Collections.Generic;
using NorlaTia.Models;

namespace NorlaTia.Delegates
{
    public interface IVideoDataDownloadService
    {
        void UpdateResultAfterDownloadData(List<VideoInfo> list, string message, int versionNo);
    }
}
