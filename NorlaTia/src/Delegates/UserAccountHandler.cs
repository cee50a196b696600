/*
 * Callback contract that reports a login's success flag, a message and the resulting user.
 */
namespace NorlaTia.Delegates
{
    public interface UserAccountHandler
    {
        void UpdateResultAfterLogin(bool status, string message, User user);
    }
}
