/*
 * Registration reply holding a code, a status as text, a message, an error and the returned User.
 */
namespace NorlaTia
{
    public class RegisterUserResponseModel
    {
        public int code { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public string error { get; set; }
        public User user { get; set; }
    }
}
