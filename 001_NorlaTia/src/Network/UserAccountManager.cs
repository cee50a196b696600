using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace NorlaTia.Network
{
    /// <summary>
    /// Wraps the login and register calls. Each call reports back once, through UpdateUIAfterLogin,
    /// on the thread that runs the continuation.
    /// </summary>
    public class UserAccountManager
    {
        public void LoginUser(User user, UserAccountUIHandler listener)
        {
            ConnectionManager manager = new ConnectionManager();
            // task.Result is read with no fault check, so an exception thrown by the request
            // resurfaces here inside the continuation.
            manager.SendHttpReqeust(AppConfig.LoginUrl, user, HttpMethod.Post).ContinueWith(task => {
                TaskResult result = task.Result;
                if (result.status)
                {
                    object data = result.data;
                    // When the request succeeds but carries no data, the listener is never called,
                    // so a caller waiting on it gets no reply.
                    if (data != null)
                    {
                        RegisterUserResponseModel resp = JsonConvert.DeserializeObject<RegisterUserResponseModel>(data.ToString());
                        // On success the message and code come from the TaskResult, not from the
                        // parsed response body.
                        listener.UpdateUIAfterLogin(resp.user as User, result.message, result.code);
                    }
                }
                else
                {
                    listener.UpdateUIAfterLogin(null, result.message, result.code);
                }
            });
        }

        /// <summary>
        /// Shares its parsing and callback with LoginUser; only the URL differs.
        /// </summary>
        public void RegisterUser(User user, UserAccountUIHandler listener)
        {
            ConnectionManager manager = new ConnectionManager();
            manager.SendHttpReqeust(AppConfig.RegisterUrl, user, HttpMethod.Post).ContinueWith(task => {
                TaskResult result = task.Result;
                if (result.status)
                {
                    object data = result.data;
                    if (data != null)
                    {
                        RegisterUserResponseModel resp = JsonConvert.DeserializeObject<RegisterUserResponseModel>(data.ToString());
                        listener.UpdateUIAfterLogin(resp.user as User, result.message, result.code);
                    }
                }
                else
                {
                    listener.UpdateUIAfterLogin(null, result.message, result.code);
                }
            });
        }
    }
}
