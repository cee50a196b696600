/*
 * Request body holding only the email for a password reset.
 */
namespace NorlaTia
{
    public class ResetPasswordPayloadModel
    {
        public ResetPasswordPayloadModel(string email)
        {
            this.email = email;
        }

        public string email { get; set; }
    }
}
