/*
 * Callback contract that reports a password reset's success flag and a message.
 */
namespace NorlaTia
{
    public interface ResetPasswordUIHandler
    {
        void UpdateUIAfterPasswordReset(bool status, string message);
    }
}
