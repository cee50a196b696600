/*
 * Callback through which UserAccountManager reports login and registration outcomes: the user, a
 * message and a code.
 */
namespace NorlaTia
{
    public interface UserAccountUIHandler
    {
        void UpdateUIAfterLogin(User user, string message, int code);
    }
}
