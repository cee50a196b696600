/*
 * Password-reset reply with a numeric code, a success flag and a message.
 */
namespace NorlaTia
{
    public class ResetPasswordResponseModel
    {
        public int code { get; set; }
        public bool status { get; set; }
        public string message { get; set; }
    }
}
