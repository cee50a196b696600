/*
 * Starts an image download without waiting for it. When DownloadImageAsync completes, a
 * continuation hands the listener the bytes, or null if the download failed or returned a status
 * other than 200, so the callback need not run on the caller's thread.
 */
using System.Threading.Tasks;
using NorlaTia.Delegates;

namespace NorlaTia.Network
{
    public class ImageDownloadService
    {
        public static void DownloadImage(IImageDownloader listener, string url)
        {
            var connectionManager = new ConnectionManager();
            Task<byte[]> task = connectionManager.DownloadImageAsync(url);

            task.ContinueWith((Task<byte[]> task1) =>
            {
                var data = task1.Result;
                if (data != null)
                {
                    listener.UpdateResultOnImageDownload(data);
                }
                else
                {
                    listener.UpdateResultOnImageDownload(null);
                }
            });


        }
    }
}
