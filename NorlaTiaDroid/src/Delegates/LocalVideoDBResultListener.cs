/*
 * Callback contract through which a local database lookup hands back a video record.
 */
using NorlaTia.Models;

namespace NorlaTia.Droid.Delegates
{
    public interface LocalVideoDBResultListener
    {
        void ContinueResultWithVideo(VideoInfo video);
    }
}
