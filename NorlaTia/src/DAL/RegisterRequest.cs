/*
 * Bundles registration data, an email address, a nickname and two title strings, into an
 * ApiBaseRequest; the constructor copies each argument to its same-named property.
 */
namespace NorlaTia.DAL
{
    public class RegisterRequest : ApiBaseRequest
    {
        public RegisterRequest(string email_address, string nickname, string servant_title, string norlatia_title)
        {
            this.email_address = email_address;
            this.nickname = nickname;
            this.servant_title = servant_title;
            this.norlatia_title = norlatia_title;
        }

        public string email_address { get; set; }
        public string nickname { get; set; }
        public string servant_title { get; set; }
        public string norlatia_title { get; set; }
    }
}
