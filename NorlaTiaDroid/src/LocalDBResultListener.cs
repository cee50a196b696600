/*
 * Callback contract through which a local database lookup hands back a rule record.
 */
namespace NorlaTia.Droid
{
    public interface LocalDBResultListener
    {
        void ContinueResultWithTodayRule(RulesInfo rule);
    }
}
