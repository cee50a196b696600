/*
 * LoginUser and RegisterUser each post the User to their own URL through a new ConnectionManager.
 * The response body is parsed into a RegisterUserResponseModel. Both report through
 * UpdateUIAfterLogin, so one handler serves login and registration. Calls return immediately, and
 * the handler runs in the request task's continuation.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace NorlaTia.Network
{
    public class UserAccountManager
    {
        public void LoginUser(User user, UserAccountUIHandler listener)
        {
            ConnectionManager manager = new ConnectionManager();
            manager.SendHttpRequest(AppConfig.LoginUrl, user, HttpMethod.Post).ContinueWith(task => {
                TaskResult result = task.Result;
                if (result.status)
                {
                    object data = result.data;
                    // The user, message and code are the service's, from the parsed response body.
                    // An empty body parses to null and is answered as a failure with no user.
                    RegisterUserResponseModel resp = JsonConvert.DeserializeObject<RegisterUserResponseModel>(Convert.ToString(data));
                    // The ?? takes effect only when resp is null, in which case the code reported
                    // is the request's own result.code.
                    listener.UpdateUIAfterLogin(resp?.user, resp?.message, resp?.code ?? result.code);
                }
                else
                {
                    // On request failure there is no parsed body, so the user is null and both the
                    // message and the code come from the TaskResult.
                    listener.UpdateUIAfterLogin(null, result.message, result.code);
                }
            });
        }

        /// <summary>
        /// Mirrors LoginUser with only the URL changed, and answers through the same
        /// UpdateUIAfterLogin callback.
        /// </summary>
        public void RegisterUser(User user, UserAccountUIHandler listener)
        {
            ConnectionManager manager = new ConnectionManager();
            manager.SendHttpRequest(AppConfig.RegisterUrl, user, HttpMethod.Post).ContinueWith(task => {
                TaskResult result = task.Result;
                if (result.status)
                {
                    object data = result.data;
                    RegisterUserResponseModel resp = JsonConvert.DeserializeObject<RegisterUserResponseModel>(Convert.ToString(data));
                    listener.UpdateUIAfterLogin(resp?.user, resp?.message, resp?.code ?? result.code);
                }
                else
                {
                    listener.UpdateUIAfterLogin(null, result.message, result.code);
                }
            });
        }
    }
}
