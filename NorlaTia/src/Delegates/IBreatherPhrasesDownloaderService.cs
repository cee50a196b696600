/*
 * Callback through which BreatherPhrasesDownloaderService delivers the phrase array, or null,
 * along with a message.
 */
using NorlaTia.Models;

namespace NorlaTia.Delegates
{
    public interface IBreatherPhrasesDownloaderService
    {
        void UpdateResultOnPhrasesDownload(string[] array, string message);
    }
}
