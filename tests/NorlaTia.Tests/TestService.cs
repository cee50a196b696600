using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using NorlaTia.Delegates;
using NorlaTia.Models;
using Xunit;

namespace NorlaTia.Tests
{
    /// <summary>
    /// Starts the service stand-in on a free loopback port when the test assembly loads, before any
    /// AppConfig use, since AppConfig builds its URLs from the environment once.
    /// </summary>
    static class TestService
    {
        /// <summary>
        /// Held in a static field for the whole test run; nothing here stops it.
        /// </summary>
        static Microsoft.AspNetCore.Builder.WebApplication service;

#pragma warning disable CA2255
        /// <summary>
        /// Runs once when the module loads, ahead of any test code, so the environment variables
        /// are set before anything reads them.
        /// </summary>
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Start()
        {
            // The port is chosen here and the server is started on it afterwards.
            string url = "http://127.0.0.1:" + FreePort() + "/";
            Environment.SetEnvironmentVariable("NORLATIA_BASE_URL", url + "api/v1/");
            Environment.SetEnvironmentVariable("NORLATIA_IMAGES_URL", url + "data-importer/filemanager/repository/");
            service = NorlaTia.Server.NorlaTiaServer.Start(url);
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port, which is read back from the
            // bound endpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping releases the port so that the server, or a test wanting an address with no
            // listener, can use it.
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Signs a new account up through the library, which leaves its token in AppConfig.
        /// </summary>
        public static User NewUser(string password = "secret")
        {
            // A new GUID in the email makes each call register a distinct account, so repeated
            // sign-ups do not collide.
            var user = new User { FirstName = "Test", LastName = "User", Email = Guid.NewGuid().ToString("N") + "@test.example", Password = password };
            var model = new RegisterUserRequestPayloadModel(user, AppConstants.OS_Android, AppConstants.App_Source_Code, AppConstants.Device_Phone);
            // The reply's Data is cast to User, so a callback carrying anything else makes the
            // cast throw.
            return Reply.To(r => UserAccountHandler.RegisterUser(model, r)).As<User>();
        }
    }

    /// <summary>
    /// Every listener of the library's network clients in one: keeps the first callback's values;
    /// To waits for it.
    /// </summary>
    class Reply : UserAccountUIHandler, ResetPasswordUIHandler, SyncDataListener, IVideoDataDownloadService,
        IBreatherPhrasesDownloaderService, IImageDownloader, IGameCategoriesDownloaderService, IGameQuestionsDownloaderService,
        IGameResponseService, ILeadersboardDownloadService, IAnsweredCategoriesDownloaderService, IFunctionPostService
    {
        /// <summary>
        /// Completed by the first callback; To waits on its task.
        /// </summary>
        readonly System.Threading.Tasks.TaskCompletionSource<bool> done = new System.Threading.Tasks.TaskCompletionSource<bool>();
        public object Data;
        public string Message;
        public int Code;
        public bool Status;
        public HttpStatusCode StatusCode;

        /// <summary>
        /// The call may invoke the callback on any thread; To waits up to 20 seconds and fails the
        /// test with "no reply" if none arrives.
        /// </summary>
        public static Reply To(Action<Reply> call)
        {
            var reply = new Reply();
            call(reply);
            Assert.True(reply.done.Task.Wait(TimeSpan.FromSeconds(20)), "no reply");
            return reply;
        }

        /// <summary>
        /// A plain cast: a mismatched type throws, and null Data gives null for reference types.
        /// </summary>
        public T As<T>() => (T)Data;

        /// <summary>
        /// Values a callback does not pass stay at 0, false or 0, so a test reads only the fields
        /// its callback fills. TrySetResult lets later callbacks run without throwing once the task
        /// is complete.
        /// </summary>
        void Set(object data, string message, int code = 0, bool status = false, HttpStatusCode statusCode = 0)
        {
            Data = data;
            Message = message;
            Code = code;
            Status = status;
            StatusCode = statusCode;
            done.TrySetResult(true);
        }

        public void UpdateUIAfterLogin(User user, string message, int code) => Set(user, message, code);
        public void UpdateUIAfterPasswordReset(bool status, string message) => Set(null, message, status: status);
        public void UpdateAfterSyncData(bool status, string message) => Set(null, message, status: status);
        /// <summary>
        /// The version number goes into Code, where tests read it back as the list's version.
        /// </summary>
        public void UpdateResultAfterDownloadData(List<VideoInfo> list, string message, int versionNo) => Set(list, message, versionNo);
        public void UpdateResultOnPhrasesDownload(string[] array, string message) => Set(array, message);
        public void UpdateResultOnImageDownload(byte[] data) => Set(data, null);
        public void UpdateResultOnGameCategoriesDownload(List<GameCategory> list, HttpStatusCode statusCode, string message) => Set(list, message, statusCode: statusCode);
        public void UpdateResultOnGameQuestionDownload(List<GameQuestion> list, HttpStatusCode statusCode, string message) => Set(list, message, statusCode: statusCode);
        public void UpdateResultAfterGameResponseUpload(GameStats gameResult, HttpStatusCode statusCode, string message) => Set(gameResult, message, statusCode: statusCode);
        public void UpdateResultOnLeadersboardDownload(List<GameStats> list, HttpStatusCode statusCode, string message) => Set(list, message, statusCode: statusCode);
        /// <summary>
        /// Same method name as the game categories callback above; the list element type tells the
        /// two overloads apart.
        /// </summary>
        public void UpdateResultOnGameCategoriesDownload(List<AnsweredCategory> list, HttpStatusCode statusCode, string message) => Set(list, message, statusCode: statusCode);
        public void UpdateResultAfterPostingQuickStrat(PostFunctionResponseModel obj, HttpStatusCode statusCode, string message) => Set(obj, message, statusCode: statusCode);
    }
}
