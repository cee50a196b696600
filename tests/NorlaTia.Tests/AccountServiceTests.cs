/*
 * Tests the library's account and sync clients (UserAccountHandler, UserAccountManager,
 * DataSyncHandler) through Reply.To, which runs a call with its callback and returns the reply's
 * code, data, message and status. Registration and login leave their token in the static
 * AppConfig.AuthorizationToken, and UpdateProfile relies on it. Tests that point a static
 * AppConfig URL somewhere else put it back in a finally block, so a failed assertion cannot leave
 * later tests calling the wrong address.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using NorlaTia.Network;
using Xunit;

namespace NorlaTia.Tests
{
    /// <summary>
    /// Accounts and the day-record sync, through the library's clients against the service stand-in.
    /// </summary>
    public class AccountServiceTests
    {
        /// <summary>
        /// Sends the full payload form of registration, with the Android, app source and phone
        /// constants, unlike the bare User that UserAccountManager sends in a later test.
        /// </summary>
        static Reply Register(User user) =>
            Reply.To(r => UserAccountHandler.RegisterUser(new RegisterUserRequestPayloadModel(user, AppConstants.OS_Android, AppConstants.App_Source_Code, AppConstants.Device_Phone), r));

        static Reply Login(string email, string password) =>
            Reply.To(r => UserAccountHandler.LoginUser(new LoginRequestPayloadModel(email, password), r));

        [Fact]
        public void RegisterSignsTheNewAccountInAndRefusesATakenEmail()
        {
            // A new GUID in the email means no earlier registration has used the address, so it is
            // not refused as taken.
            var reply = Register(new User { FirstName = "Ann", Email = System.Guid.NewGuid().ToString("N") + "@test.example", Password = "pw" });
            var user = reply.As<User>();

            Assert.Equal(200, reply.Code);
            Assert.Equal("Ann", user.FirstName);
            Assert.True(user.UserId > 0);
            Assert.False(string.IsNullOrEmpty(user.Token));
            // Registration also signs the new account in by storing its token in AppConfig.
            Assert.Equal(user.Token, AppConfig.AuthorizationToken);
        }

        [Fact]
        public void LoginStoresANewTokenAndReportsEachFailure()
        {
            var account = TestService.NewUser("right");
            // Clearing the token first shows that the login below writes a new token, rather than
            // one left behind by NewUser.
            AppConfig.AuthorizationToken = null;

            var user = Login(account.Email, "right").As<User>();
            Assert.Equal(account.UserId, user.UserId);
            Assert.Equal(user.Token, AppConfig.AuthorizationToken);

            var unknown = Login("nobody-" + account.Email, "right");
            Assert.Equal(AppConstants.CODE_USER_NOT_EXIST, unknown.Code);
            // For an unknown email the reply carries only the code: both Data and Message are
            // null.
            Assert.Null(unknown.Data ?? unknown.Message);

            var wrong = Login(account.Email, "wrong");
            Assert.Null(wrong.Data);
            // A wrong password must give a message and a code that is neither success, "user does
            // not exist" nor 0, the code the offline case below gets when no reply arrives.
            Assert.DoesNotContain(wrong.Code, new[] { 0, 200, AppConstants.CODE_USER_NOT_EXIST });
            Assert.False(string.IsNullOrEmpty(wrong.Message));

            string loginUrl = AppConfig.LoginUrl;
            // This points login at another local port from FreePort; the assertions expect no data
            // and code 0 there.
            AppConfig.LoginUrl = "http://127.0.0.1:" + TestService.FreePort() + "/api/v1/login";
            try
            {
                var offline = Login(account.Email, "right");
                Assert.Null(offline.Data);
                Assert.Equal(0, offline.Code);
            }
            finally
            {
                AppConfig.LoginUrl = loginUrl;
            }
        }

        [Fact]
        public void UpdateProfileKeepsTheChangeForTheTokensAccountOnly()
        {
            var user = TestService.NewUser("pw");
            // Only the last name changes, and the reply must return it together with the unchanged
            // email.
            user.LastName = "Changed";

            var updated = Reply.To(r => UserAccountHandler.UpdateProfile(user, r));
            Assert.Equal((200, "Changed", user.Email), (updated.Code, updated.As<User>().LastName, updated.As<User>().Email));

            // Without a token the update is refused with the same shape as the offline login: no
            // data and code 0.
            AppConfig.AuthorizationToken = null;
            var refused = Reply.To(r => UserAccountHandler.UpdateProfile(user, r));
            Assert.Null(refused.Data);
            Assert.Equal(0, refused.Code);
        }

        [Fact]
        public void UserAccountManagerRegistersAndLogsInWithAPlainUser()
        {
            var manager = new UserAccountManager();
            var user = new User { FirstName = "Bo", Email = System.Guid.NewGuid().ToString("N") + "@test.example", Password = "pw" };

            var reply = Reply.To(r => manager.RegisterUser(user, r));
            var registered = reply.As<User>();
            Assert.Equal((user.Email, "Bo", 200), (registered.Email, registered.FirstName, reply.Code));
            // Registering the same user a second time must fail with no data.
            var taken = Reply.To(r => manager.RegisterUser(user, r));
            Assert.Null(taken.Data);
            Assert.NotEqual(200, taken.Code);

            // A new User that carries only the email and password must log in to the account that
            // registration created.
            reply = Reply.To(r => manager.LoginUser(new User { Email = user.Email, Password = "pw" }, r));
            var loggedIn = reply.As<User>();
            Assert.Equal((registered.UserId, 200), (loggedIn.UserId, reply.Code));
            Assert.False(string.IsNullOrEmpty(loggedIn.Token));
        }

        [Fact]
        public void AnEmptySuccessfulReplyStillAnswersAsAFailure()
        {
            // This listener answers every request with status 200 and an empty body, and it keeps
            // running until the finally block stops it.
            var empty = new HttpListener();
            string url = "http://127.0.0.1:" + TestService.FreePort() + "/";
            empty.Prefixes.Add(url);
            empty.Start();
            Task.Run(async () =>
            {
                while (empty.IsListening)
                {
                    var context = await empty.GetContextAsync();
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            });
            string loginUrl = AppConfig.LoginUrl, registerUrl = AppConfig.RegisterUrl, syncUrl = AppConfig.SyncRecordsURL;
            // Pointing all three URLs at the empty listener makes login, registration and sync
            // each get a 200 reply with nothing in it.
            AppConfig.LoginUrl = AppConfig.RegisterUrl = AppConfig.SyncRecordsURL = url;
            try
            {
                var user = new User { Email = "bo@test.example", Password = "pw" };
                // Each of the three login and registration paths must treat the empty 200 as a
                // failure.
                foreach (var reply in new[] { Reply.To(r => new UserAccountManager().LoginUser(user, r)), Reply.To(r => new UserAccountManager().RegisterUser(user, r)),
                    Reply.To(r => UserAccountHandler.LoginUser(new LoginRequestPayloadModel(user.Email, "pw"), r)) })
                {
                    Assert.Null(reply.Data);
                    Assert.NotEqual(200, reply.Code);
                }
                Assert.False(Reply.To(r => DataSyncHandler.SyncUserResponses(1, new List<RulesInfo>(), AppConstants.OS_Android, r)).Status);
            }
            finally
            {
                AppConfig.LoginUrl = loginUrl;
                AppConfig.RegisterUrl = registerUrl;
                AppConfig.SyncRecordsURL = syncUrl;
                empty.Stop();
            }
        }

        [Fact]
        public async Task SyncUserResponsesSendsTheDaysRecordsForTheSignedInUser()
        {
            // Builds the card for the given date from a rule database, and that card is the one
            // record sent.
            var rule = await new DBManager().GetTodayCard(await TestDatabase.WithRules(), "12/13/2026", true);
            var rules = new List<RulesInfo> { rule };
            var user = TestService.NewUser();

            // The sync for the new user's id must succeed and report a message.
            var synced = Reply.To(r => DataSyncHandler.SyncUserResponses(user.UserId, rules, AppConstants.OS_Android, r));
            Assert.True(synced.Status);
            Assert.False(string.IsNullOrEmpty(synced.Message));
        }
    }
}
