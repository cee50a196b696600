/*
 * Callback contract that reports a data sync's success flag and a message.
 */
namespace NorlaTia
{
    public interface SyncDataListener
    {
        void UpdateAfterSyncData(bool status, string message);
    }
}
