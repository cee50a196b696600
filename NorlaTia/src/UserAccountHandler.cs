/*
 * Four static calls (login, registration, password reset, profile update) each post a payload to a
 * URL from AppConfig through a new ConnectionManager and return without waiting. A ContinueWith
 * continuation reads the TaskResult, parses its data with User.UserSerializerSettings and reports
 * the outcome to the listener. Login and registration store the returned user's token in
 * AppConfig.AuthorizationToken before notifying. The profile update reports through the same login
 * callback.
 */
using System;
using NorlaTia.Network;
using Newtonsoft.Json;
using System.Net.Http;

namespace NorlaTia
{
    public class UserAccountHandler
    {
        /// <summary>
        /// Each path through the continuation ends in one UpdateUIAfterLogin call: a User with the
        /// service's message and code on success, otherwise a null User.
        /// </summary>
        public static  void LoginUser(LoginRequestPayloadModel model, UserAccountUIHandler listener)
        {
            ConnectionManager dataManager = new ConnectionManager();

            dataManager.SendHttpRequest(AppConfig.LoginUrl, model, HttpMethod.Post).ContinueWith(task =>
            {
                Network.TaskResult result = task.Result;
                // When status is false, the transport step failed and its own message is passed on
                // with code 0.
                var isSuccess = result.status;

                if (isSuccess)
                {
                    if (result.data != null)
                    {
                        // Convert.ToString turns the raw data object into JSON text. The same
                        // response model as registration is used, so both calls share one reply
                        // shape.
                        var payModel = JsonConvert.DeserializeObject<RegisterUserResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);

                        // Only code 200 with a non-null user counts as signed in; any other code,
                        // or 200 without a user, is reported as a failure with null user and the
                        // service's message and code.
                        // An empty body parses to null: a failure with no message of the service's.
                        if (payModel == null)
                        {
                            listener.UpdateUIAfterLogin(null, null, 0);
                        }
                        else if (payModel.code == 200 && payModel.user != null)
                        {
                            User user = payModel.user;
                            // The token is stored before the listener is called, so code run from
                            // the callback already sees the new token.
                            AppConfig.AuthorizationToken = user.Token;
                            listener.UpdateUIAfterLogin(user, payModel.message, payModel.code);
                        }
                        else if (payModel.code == AppConstants.CODE_USER_NOT_EXIST)
                        {
                            // For this code the message is dropped and only the code reaches the
                            // UI, so any text shown must be chosen from the code.
                            listener.UpdateUIAfterLogin(null, null, payModel.code);
                        }
                        else
                        {
                            listener.UpdateUIAfterLogin(null, payModel.message, payModel.code);
                        }
                    }
                    else
                    {
                        // A successful call with no data still counts as a failure. It carries the
                        // transport message and code 0.
                        listener.UpdateUIAfterLogin(null, result.message, 0);
                    }
                }
                else
                {
                    listener.UpdateUIAfterLogin(null, result.message, 0);
                }
            });
        }
        /// <summary>
        /// A null model returns at once and the listener is never called. Results are reported
        /// through UpdateUIAfterLogin, as login's are. There is no separate user-not-exist branch,
        /// so that code would arrive with its message.
        /// </summary>
        public static void RegisterUser(RegisterUserRequestPayloadModel model, UserAccountUIHandler listener)
        {
            if (model == null)
                return;

            ConnectionManager dataManager = new ConnectionManager();

            dataManager.SendHttpRequest(AppConfig.RegisterUrl, model, HttpMethod.Post).ContinueWith(task =>
            {
                Network.TaskResult result = task.Result;
                var isSuccess = result.status;

                if (isSuccess)
                {
                    if (result.data != null)
                    {
                        var payModel = JsonConvert.DeserializeObject<RegisterUserResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);

                        if (payModel == null)
                        {
                            listener.UpdateUIAfterLogin(null, null, 0);
                        }
                        else if (payModel.code == 200 && payModel.user != null)
                        {
                            User user = payModel.user;
                            // As in login, a successful registration replaces
                            // AppConfig.AuthorizationToken with the new user's token.
                            AppConfig.AuthorizationToken = user.Token;
                            listener.UpdateUIAfterLogin(user, payModel.message, payModel.code);
                        }
                        else
                        {
                            listener.UpdateUIAfterLogin(null, payModel.message, payModel.code);
                        }
                    }
                    else
                    {
                        listener.UpdateUIAfterLogin(null, result.message, 0);
                    }
                }
                else
                {
                    listener.UpdateUIAfterLogin(null, result.message, 0);
                }
            });
        }
        /// <summary>
        /// The email is wrapped in ResetPasswordPayloadModel with no null check. The outcome is
        /// reported as a success flag plus a message.
        /// </summary>
        public static void ResetPassword(string email, ResetPasswordUIHandler listener)
        {
            ConnectionManager dataManager = new ConnectionManager();

            var passwordModel = new ResetPasswordPayloadModel(email);
            dataManager.SendHttpRequest(AppConfig.ResetPasswordUrl, passwordModel, HttpMethod.Post).ContinueWith(task =>
            {
                Network.TaskResult result = task.Result;
                var isSuccess = result.status;

                if (isSuccess)
                {
                    if (result.data != null)
                    {
                        var payModel = JsonConvert.DeserializeObject<ResetPasswordResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);
                        // Success needs both a parsed reply and its status set. A null parse gives
                        // (false, null), and status false gives (false, message from the service).
                        listener.UpdateUIAfterPasswordReset(payModel != null && payModel.status, payModel?.message);
                    }
                    else
                    {
                        listener.UpdateUIAfterPasswordReset(false, result.message);
                    }
                }
                else
                {
                    // Unlike the other calls, a failed send reports a null message rather than the
                    // transport's message.
                    listener.UpdateUIAfterPasswordReset(false, null);
                }
            });
        }
        /// <summary>
        /// The whole User object is the request body. A null user returns with no callback.
        /// </summary>
        public static void UpdateProfile(User user, UserAccountUIHandler listener)
        {
            if (user == null)
                return;

            ConnectionManager dataManager = new ConnectionManager();

            dataManager.SendHttpRequest(AppConfig.UpdateProfile, user, HttpMethod.Post).ContinueWith(task =>
            {
                Network.TaskResult result = task.Result;
                var isSuccess = result.status;

                if (isSuccess)
                {
                    if (result.data != null)
                    {
                        var payModel = JsonConvert.DeserializeObject<RegisterUserResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);

                        if (payModel == null)
                        {
                            listener.UpdateUIAfterLogin(null, null, 0);
                        }
                        else if (payModel.code == 200 && payModel.user != null)
                        {
                            // AppConfig.AuthorizationToken is left unchanged here; only the
                            // returned user goes to the listener.
                            User _user = payModel.user;
                            listener.UpdateUIAfterLogin(_user, payModel.message, payModel.code);
                        }
                        else
                        {
                            listener.UpdateUIAfterLogin(null, payModel.message, payModel.code);
                        }
                    }
                    else
                    {
                        listener.UpdateUIAfterLogin(null, result.message, 0);
                    }
                }
                else
                {
                    listener.UpdateUIAfterLogin(null, result.message, 0);
                }
            });
        }
    }
}
