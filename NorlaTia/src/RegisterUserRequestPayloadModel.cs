/*
 * Bundles a User with the OS, source code and device strings for a registration request. The
 * constructor stores the four values without checking them.
 */
namespace NorlaTia
{
    public class RegisterUserRequestPayloadModel
    {
        public User user { get; set; }
        public string OS { get; set; }
        public string SourceCode { get; set; }
        public string Device { get; set; }

        public RegisterUserRequestPayloadModel(User user, string os, string sourceCode, string device)
        {
            this.user = user;
            this.OS = os;
            this.SourceCode = sourceCode;
            this.Device = device;
        }
    }
}
