/*
 * Runs the quiz and leaderboard requests: category and question downloads, answer upload,
 * leaderboard pages, the user's answered categories, the user's own score and a quick-strat post.
 * Every method follows the same path. It builds a URL or request model, sends it through a new
 * ConnectionManager and returns at once, and a ContinueWith continuation later parses the body and
 * calls the listener. Transport failure and an empty body both report result.message. A parsed
 * body that fails the method's success test reports response.message instead. The methods share no
 * state, so they can be called in any order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using NorlaTia.Delegates;
using NorlaTia.Models;

namespace NorlaTia.Network
{
    /// <summary>
    /// Quiz and leaderboard calls. Each method reports exactly once on every branch, passing the
    /// transport status code with either the payload or null.
    /// </summary>
    public class GameLiveDataService
    {
        /// <summary>
        /// Fetches every quiz category. A null list means failure in one of three ways: a transport
        /// failure, no body, or a body that fails the code and categories test. The statusCode
        /// passed is always the transport's, even when the body code differs. For example, an HTTP
        /// 200 carrying a body code of 401 reports an OK status with a null list.
        /// </summary>
        public static void DownloadGameCategoryList(IGameCategoriesDownloaderService listener)
        {
            ConnectionManager manager = new ConnectionManager();
            // The method returns before the listener is called. The callback runs on whatever
            // thread executes the continuation, so a listener that touches UI must switch threads
            // itself.
            manager.SendHttpRequest(AppConfig.GameCategoryListURL, null, System.Net.Http.HttpMethod.Get).ContinueWith(task =>
            {
                TaskResult result = task.Result;
                if (result.status)
                {
                    if (result.data != null)
                    {
                        // result.data is turned into text with Convert.ToString and parsed as JSON
                        // with the shared User.UserSerializerSettings. The same parsing step
                        // appears in every method here.
                        GameCategoryResponseModel response = JsonConvert.DeserializeObject<GameCategoryResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);

                        // A list is passed on only for body code 200 with categories present. Any
                        // other case passes null with the server's message.
                        if (response.code == 200 && response.categories != null)
                        {
                            // The list object from the parsed response is handed over as it is,
                            // with no copy or filtering.
                            List<GameCategory> list = response.categories;
                            listener.UpdateResultOnGameCategoriesDownload(list, result.statusCode, response.message);
                        }
                        else
                        {
                            listener.UpdateResultOnGameCategoriesDownload(null, result.statusCode, response.message);
                        }
                    }
                    else
                    {
                        listener.UpdateResultOnGameCategoriesDownload(null, result.statusCode, result.message);
                    }
                }
                else
                {
                    listener.UpdateResultOnGameCategoriesDownload(null, result.statusCode, result.message);
                }
            });
        }

        /// <summary>
        /// Fetches the questions for one game. It uses the same three failure paths and the same
        /// success test as the category download, with questions in place of categories.
        /// </summary>
        public static void DownloadGameQuestionsList(IGameQuestionsDownloaderService listener, int gameID)
        {
            ConnectionManager manager = new ConnectionManager();
            // The gameID is appended straight after the base URL. For id 7 this gives "...URL" +
            // "7/questions", so the base must end with a slash.
            string URL = AppConfig.GameCategoryQuestionsListURL + gameID.ToString() + "/questions";
            manager.SendHttpRequest(URL, null, System.Net.Http.HttpMethod.Get).ContinueWith(task =>
            {
                TaskResult result = task.Result;
                if (result.status)
                {
                    if (result.data != null)
                    {
                        GameQuestionsResponseModel response = JsonConvert.DeserializeObject<GameQuestionsResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);

                        // Code 200 with a null questions list is treated the same as a non-200
                        // code: the listener gets null together with the server's message.
                        if (response.code == 200 && response.questions != null)
                        {
                            List<GameQuestion> list = response.questions;
                            listener.UpdateResultOnGameQuestionDownload(list, result.statusCode, response.message);
                        }
                        else
                        {
                            listener.UpdateResultOnGameQuestionDownload(null, result.statusCode, response.message);
                        }
                    }
                    else
                    {
                        listener.UpdateResultOnGameQuestionDownload(null, result.statusCode, result.message);
                    }
                }
                else
                {
                    listener.UpdateResultOnGameQuestionDownload(null, result.statusCode, result.message);
                }
            });
        }

        /// <summary>
        /// Sends the answered questions with the platform and the user's level, and returns the
        /// updated stats.
        /// </summary>
        public static void UploadGameResponse(IGameResponseService listener, List<GameQuestion> answers, string platform, int userCurrentLevel)
        {
            ConnectionManager manager = new ConnectionManager();

            // The request model carries the platform string, the level number and the caller's
            // answers list exactly as given. None of them is checked before sending.
            GameAnswersRequestModel model = new GameAnswersRequestModel();
            model.Platform = platform;
            model.current_level = userCurrentLevel;
            model.answers = answers;

            // This is the only POST with a quiz body. The model object is passed to
            // ConnectionManager as the request payload.
            manager.SendHttpRequest(AppConfig.SaveGameQuestionsResponse, model, System.Net.Http.HttpMethod.Post).ContinueWith(task =>
            {
                TaskResult result = task.Result;
                if (result.status)
                {
                    if (result.data != null)
                    {
                        GameAnswerResponseModel response = JsonConvert.DeserializeObject<GameAnswerResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);

                        // Success here needs both the body code 200 and the boolean status.
                        // leaderboard may still be null.
                        if (response.code == 200 && response.status)
                        {
                            // Code 200, a true status and an absent leaderboard give a null
                            // gameResult with response.message. That looks the same as a
                            // body-level failure, so a listener cannot tell the two apart from
                            // gameResult alone.
                            GameStats gameResult = response.leaderboard;
                            listener.UpdateResultAfterGameResponseUpload(gameResult, result.statusCode, response.message);
                        }
                        else
                        {
                            listener.UpdateResultAfterGameResponseUpload(null, result.statusCode, response.message);
                        }
                    }
                    else
                    {
                        listener.UpdateResultAfterGameResponseUpload(null, result.statusCode, result.message);
                    }
                }
                else
                {
                    listener.UpdateResultAfterGameResponseUpload(null, result.statusCode, result.message);
                }
            });
        }

        /// <summary>
        /// Fetches one page of leaderboard entries. Neither limit nor pageNo is checked, so zero or
        /// negative values go into the query text unchanged. For example, limit 0 gives "_limit=0".
        /// </summary>
        public static void DownloadGameLeaders(ILeadersboardDownloadService listener, int limit, int pageNo)
        {
            ConnectionManager manager = new ConnectionManager();
            // The limit and page go in the query string. With limit 20 and page 2 this gives
            // "?_limit=20&_page=2".
            string URL = AppConfig.LeadersboardURL + "?_limit=" + limit.ToString() + "&_page=" + pageNo.ToString();
            manager.SendHttpRequest(URL, null, System.Net.Http.HttpMethod.Get).ContinueWith(task =>
            {
                TaskResult result = task.Result;
                if (result.status)
                {
                    if (result.data != null)
                    {
                        LeadersboardResponseModel response = JsonConvert.DeserializeObject<LeadersboardResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);

                        // A page is passed on only for body code 200 with leaderboards present. An
                        // empty but present list still counts as success and is passed through.
                        if (response.code == 200 && response.leaderboards != null)
                        {
                            List<GameStats> list = response.leaderboards;
                            listener.UpdateResultOnLeadersboardDownload(list, result.statusCode, response.message);
                        }
                        else
                        {
                            listener.UpdateResultOnLeadersboardDownload(null, result.statusCode, response.message);
                        }
                    }
                    else
                    {
                        listener.UpdateResultOnLeadersboardDownload(null, result.statusCode, result.message);
                    }
                }
                else
                {
                    listener.UpdateResultOnLeadersboardDownload(null, result.statusCode, result.message);
                }
            });
        }

        /// <summary>
        /// Fetches the categories the user has already answered. The listener method has the same
        /// name as the category download's callback, but it belongs to
        /// IAnsweredCategoriesDownloaderService and receives AnsweredCategory items.
        /// </summary>
        public static void GetMyAnsweredCategories(IAnsweredCategoriesDownloaderService listener)
        {
            ConnectionManager manager = new ConnectionManager();

            manager.SendHttpRequest(AppConfig.UserRespondedGameCategoriesURL, null, System.Net.Http.HttpMethod.Get).ContinueWith(task =>
            {
                TaskResult result = task.Result;
                if (result.status)
                {
                    if (result.data != null)
                    {
                        // The body is parsed into AnsweredGameResponseModel. The success test
                        // reads its categories field, which here holds answered categories.
                        AnsweredGameResponseModel response = JsonConvert.DeserializeObject<AnsweredGameResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);

                        if (response.code == 200 && response.categories != null)
                        {
                            List<AnsweredCategory> list = response.categories;
                            listener.UpdateResultOnGameCategoriesDownload(list, result.statusCode, response.message);
                        }
                        else
                        {
                            listener.UpdateResultOnGameCategoriesDownload(null, result.statusCode, response.message);
                        }
                    }
                    else
                    {
                        listener.UpdateResultOnGameCategoriesDownload(null, result.statusCode, result.message);
                    }
                }
                else
                {
                    listener.UpdateResultOnGameCategoriesDownload(null, result.statusCode, result.message);
                }
            });
        }
        /// <summary>
        /// Reuses IGameResponseService, so the same callback serves both the upload result and a
        /// plain score fetch.
        /// </summary>
        public static void GetLeaderboardScore(IGameResponseService listener)
        {
            ConnectionManager manager = new ConnectionManager();

            // A plain GET with no body. The reply is parsed as GameAnswerResponseModel, the same
            // type the upload uses, so the same test applies: code 200 and status true, with the
            // leaderboard field passed as the stats.
            manager.SendHttpRequest(AppConfig.MyLeaderboardScore, null, System.Net.Http.HttpMethod.Get).ContinueWith(task =>
            {
                TaskResult result = task.Result;
                if (result.status)
                {
                    if (result.data != null)
                    {
                        // Because both methods share this response type and callback, a listener
                        // that has both calls pending cannot tell from the arguments which one a
                        // callback belongs to.
                        GameAnswerResponseModel response = JsonConvert.DeserializeObject<GameAnswerResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);

                        if (response.code == 200 && response.status)
                        {
                            GameStats gameResult = response.leaderboard;
                            listener.UpdateResultAfterGameResponseUpload(gameResult, result.statusCode, response.message);
                        }
                        else
                        {
                            listener.UpdateResultAfterGameResponseUpload(null, result.statusCode, response.message);
                        }
                    }
                    else
                    {
                        listener.UpdateResultAfterGameResponseUpload(null, result.statusCode, result.message);
                    }
                }
                else
                {
                    listener.UpdateResultAfterGameResponseUpload(null, result.statusCode, result.message);
                }
            });
        }

        /// <summary>
        /// Posts only fkc_id. Success depends on the body status alone; the code is not checked.
        /// </summary>
        public static void PostQuickStrat(IFunctionPostService listener, string fkc_id)
        {
            ConnectionManager manager = new ConnectionManager();

            // Only fkc_id is set on the request model. Any other fields keep their default values
            // when the model is sent.
            FunctionPostRequestModel model = new FunctionPostRequestModel();
            model.fkc_id = fkc_id;

            manager.SendHttpRequest(AppConfig.PostFunctionURL, model, System.Net.Http.HttpMethod.Post).ContinueWith(task =>
            {
                TaskResult result = task.Result;
                if (result.status)
                {
                    if (result.data != null)
                    {
                        PostFunctionResponseModel response = JsonConvert.DeserializeObject<PostFunctionResponseModel>(Convert.ToString(result.data), User.UserSerializerSettings);

                        // For example, a body with status true and code 500 still counts as
                        // success and reaches the listener with the full response.
                        if (response.status)
                        {
                            // Passes the whole response object on success, not just a field of it.
                            listener.UpdateResultAfterPostingQuickStrat(response, result.statusCode, response.message);
                        }
                        else
                        {
                            // When the body status is false, the listener still receives the
                            // server's message from the parsed body, not the transport message.
                            listener.UpdateResultAfterPostingQuickStrat(null, result.statusCode, response.message);
                        }
                    }
                    else
                    {
                        listener.UpdateResultAfterPostingQuickStrat(null, result.statusCode, result.message);
                    }
                }
                else
                {
                    listener.UpdateResultAfterPostingQuickStrat(null, result.statusCode, result.message);
                }
            });
        }
    }
}
