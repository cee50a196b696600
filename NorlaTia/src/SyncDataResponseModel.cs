/*
 * Sync reply; DataSyncHandler reads its status and message.
 */
namespace NorlaTia
{
    public class SyncDataResponseModel
    {
        public int code { get; set; }
        public bool status { get; set; }
        public string message { get; set; }
    }
}
