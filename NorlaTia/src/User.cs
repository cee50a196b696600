/*
 * Account data exchanged as JSON, using snake_case names for fields marked JsonProperty and C#
 * names for the rest. UserSerializerSettings skips nulls and sends every serialization error to
 * HandleEventHandler, which marks the error handled so the operation continues.
 * SetUserDefaultValues and GetUserStartDayTime fill in start times and missing fields from
 * AppConfig.
 */
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Serialization;

namespace NorlaTia
{
    public class User
    {
        [JsonProperty(PropertyName = "id")]
        public int UserId { get; set; }

        [JsonProperty(PropertyName = "first_name")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "last_name")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "dob")]
        public string DOB { get; set; }

        /// <summary>
        /// These have no JsonProperty, so they serialize under their C# names, such as StartTime.
        /// </summary>
        public string StartTime { get; set; }
        public string EndTime { get; set; }

        [JsonProperty(PropertyName = "gender")]
        public string Gender { get; set; }

        public string Background { get; set; }
        public string BackgroundImageCategory { get; set; }
        public string BackgroundImagePath { get; set; }

        [JsonProperty(PropertyName = "mailchimp_subid")]
        public string MailchimpSubscriptionId { get; set; }

        [JsonProperty(PropertyName = "member_id")]
        public string MemberID { get; set; }

        [JsonProperty(PropertyName = "sponsor")]
        public string Sponsor { get; set; }

        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        /// <summary>
        /// Reads and writes the private field below, which starts as "Fade Transformer". A new User
        /// has that value until it is set.
        /// </summary>
        public string ScreenEffect
        {
            get { return DefaultScreenEffect; }
            set { DefaultScreenEffect = value; }
        }

        private string DefaultScreenEffect = "Fade Transformer";

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        /// <summary>
        /// User Object contains null values so we create an eventhandler to serialize the object 
        /// without getting exceptions
        /// </summary>
        public static JsonSerializerSettings UserSerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Error = new EventHandler<ErrorEventArgs>(HandleEventHandler)
        };

        /// <summary>
        /// Sets Handled before anything else, so the error is absorbed even for non-User objects.
        /// For a User whose failing member is named Password, Password is set to empty. A null
        /// Member makes ToString throw, which the empty catch absorbs.
        /// </summary>
        private static void HandleEventHandler(object sender, ErrorEventArgs errorArgs)
        {
            try
            {
                errorArgs.ErrorContext.Handled = true;

                User userObj = errorArgs.CurrentObject as User;
                if (userObj == null)
                {
                    return;
                }

                if (("Password" == (errorArgs.ErrorContext.Member).ToString()))
                {
                    userObj.Password = string.Empty;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Mutates and returns the same object, so a null user throws. Start and end times are
        /// reset to the AppConfig defaults on every call. An empty Gender or DOB becomes the
        /// literal text "null", not a JSON null.
        /// </summary>
        public static User SetUserDefaultValues(User user)
        {
            user.StartTime = AppConfig.DefaultDayStartTime;
            user.EndTime = AppConfig.DefaultDayEndTime;

            if (string.IsNullOrEmpty(user.Gender))
            {
                user.Gender = "null";
            }

            if (string.IsNullOrEmpty(user.DOB))
            {
                user.DOB = "null";
            }

            return user;
        }

        /// <summary>
        /// Falls back to the default day start when there is no user or no start time.
        /// </summary>
        public static string GetUserStartDayTime(User user)
        {
            string retValue = AppConfig.DefaultDayStartTime;
                
            if ((user != null) && (!string.IsNullOrEmpty(user.StartTime)))
            {
                retValue = user.StartTime;
            }

            return retValue;
        }

    }
}
