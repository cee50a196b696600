/*
 * Carries the email and password for a login request; the constructor sets both, and both stay
 * writable.
 */
namespace NorlaTia
{
    public class LoginRequestPayloadModel
    {
        public LoginRequestPayloadModel(string email, string password)
        {
            this.email = email;
            this.password = password;
        }

        public string email { get; set; }
        public string password { get; set; }
    }
}
