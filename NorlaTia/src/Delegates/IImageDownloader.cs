/*
 * Callback contract that receives downloaded image bytes, with no status code or message.
 */
namespace NorlaTia.Delegates
{
    public interface IImageDownloader
    {
        void UpdateResultOnImageDownload(byte[] data);
    }
}
