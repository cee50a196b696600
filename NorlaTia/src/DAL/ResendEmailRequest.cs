/*
 * An ApiBaseRequest carrying one email address, set through the constructor.
 */
namespace NorlaTia.DAL
{
    public class ResendEmailRequest : ApiBaseRequest
    {
        public ResendEmailRequest(string email)
        {
            this.email = email;
        }

        public string email { get; set; }
    }
}
