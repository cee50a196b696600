/*
 * Drives the MyBiz game on a device signed in as a new TestService user, through text commands and
 * view lookups. Do runs a command and fails on an error reply. Text and Shown read views by id,
 * Saved reads stored preferences, and Stored queries the app's SQLite file directly. Play opens a
 * category and waits until a question is shown and its category's questions are stored. Answer
 * then checks an option, submits, and waits for the stored row to be marked answered. The tests
 * cover the category list, offline and rejected-token handling, scoring, the upload queue,
 * level-up, the answered games and the leaderboard.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using NorlaTia.Droid;
using NorlaTia.Droid.Utils;
using NorlaTia.Models;
using SQLite;
using Xunit;

namespace NorlaTia.Tests
{
    /// <summary>
    /// The MyBiz game on the device, signed in on the service stand-in: categories, play, upload,
    /// review, result, answered games and leaderboard.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Replaced on each SignIn. Every helper below acts on the current device.
        /// </summary>
        Device.Device device;

        string Do(string command)
        {
            string screen = device.Do(command);
            // A reply starting with "! " reports a failed command, and the screen text becomes the
            // assertion message.
            Assert.False(screen.StartsWith("! "), screen);
            return screen;
        }

        /// <summary>
        /// Returns null when the view is missing or is not a TextView.
        /// </summary>
        string Text(string id) => (device.Find(id) as TextView)?.Text;

        /// <summary>
        /// Returns false when the view is missing.
        /// </summary>
        bool Shown(string id) => device.Find(id)?.Visibility == ViewStates.Visible;

        /// <summary>
        /// Reads through the process-wide AppContext.userDataHandler, so it sees what the app
        /// saved.
        /// </summary>
        static string Saved(string key) => AppContext.userDataHandler.getStringValue(key);

        List<GameQuestion> Stored(int category)
        {
            // Opens its own connection to the app database under device.DataFolder and disposes it
            // after the query, so each call sees the latest writes.
            using var db = new SQLiteConnection(Path.Combine(device.DataFolder, AppConstants.APPDB));
            return db.Query<GameQuestion>("select * from GameQuestion where gcc_id = ?", category);
        }

        void SignIn()
        {
            // A fresh user per test keeps scores, answered questions and queued responses from
            // carrying over between tests.
            device = AccountTests.LogIn(TestService.NewUser());
        }

        void OpenMyBiz()
        {
            Do("tap btnMyBiz");
            // GetLeaderboardScore replaces AppContext.UserGameStats; tests change the stats only after it.
            Assert.True(device.WaitFor(() => Text("myButton#2") == "Team Leadership" && Saved(AppConstants.UserGameStatsKey) != ""));
        }

        /// <summary>Opens a category, plays and waits for an unanswered question.</summary>
        GameQuestion Play(string category)
        {
            OpenMyBiz();
            Do("tap text:" + category);
            // Checks that the category screen opened for the tapped name before play starts.
            Assert.Equal(category, Text("tv_category_title"));
            Do("tap btn_play");
            var question = Question();
            // The download's insert is not awaited; an answer saved before it lands is lost.
            Assert.True(device.WaitFor(() => Stored(question.gcc_id).Count > 0));
            return question;
        }

        GameQuestion Question()
        {
            GameQuestion question = null;
            // Waits until the options group exists and the play fragment has a selectedQuestion.
            // The assignment inside the lambda captures that question for the return.
            Assert.True(device.WaitFor(() => device.Find("rg_options") != null
                && (question = ((GamePlayCardsFragment)((GamePlayActivity)device.TopActivity).SupportFragmentManager.FindFragmentByTag("GamePlayCardsFragment")).selectedQuestion) != null));
            Assert.False(question.isAnswered);
            // Only MCQ questions show a third option. A TF question has two options, and the first
            // is labelled "True".
            Assert.Equal(question.gc_type == "MCQ", Shown("rb_third"));
            Assert.Equal(question.gc_type == "MCQ" ? question.gc_a : "True", Text("rb_a"));
            return question;
        }

        /// <summary>Checks the right or a wrong option, submits, and waits for the database update.</summary>
        void Answer(GameQuestion question, bool right)
        {
            string answer = question.gc_answer;
            // Answer "a" or "t" is the first button, "c" is the third, and anything else is the
            // second. A wrong pick is the second button when the right one is first, otherwise the
            // first. For example, answer "f" picks rb_b when right and rb_a when wrong.
            Do("check " + (right ? (answer == "a" || answer == "t" ? "rb_a" : answer == "c" ? "rb_third" : "rb_b") : (answer == "a" || answer == "t" ? "rb_b" : "rb_a")));
            Do("tap btn_submit");
            // Waits for the submit to reach the database, so later reads see the answered row.
            Assert.True(device.WaitFor(() => Stored(question.gcc_id).Single(q => q.gc_id == question.gc_id).isAnswered));
        }

        [Fact]
        public void MyBizTabListsAndKeepsTheServiceCategories()
        {
            SignIn();
            OpenMyBiz();

            // The id suffix after "#" selects the i-th button, which lists the categories in
            // service order.
            Assert.Equal(new[] { "Sales Basics", "Money Matters", "Team Leadership" }, Enumerable.Range(0, 3).Select(i => Text("myButton#" + i)));
            var kept = JsonConvert.DeserializeObject<List<GameCategory>>(Saved(AppConstants.GAME_CATEGORY_LIST_KEY));
            // The list is kept as JSON, so it carries each category's score along with its name.
            Assert.Equal(new[] { 100, 200, 300 }, kept.Select(c => c.gcc_score));
            // device.Errors collects errors raised while the test ran, and must be empty at the
            // end.
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void OfflineMyBizToastsAndARejectedTokenGoesToLogin()
        {
            SignIn();
            OpenMyBiz();
            Do("offline");
            Do("tap btnMyBiz");
            // Offline, tapping the tab shows a toast and keeps the category list already on
            // screen.
            Assert.Contains("Network unavailable. Please check your connection.", device.Toasts);
            Assert.Equal("Sales Basics", Text("myButton#0"));
            Do("online");

            // The kept list still opens a category; the questions' download is refused.
            AppConfig.AuthorizationToken = "rejected";
            Do("tap text:Money Matters");
            Do("tap btn_play");
            // The rejected token on the question download sends the app to LoginActivity.
            Assert.True(device.WaitFor(() => device.TopActivity is LoginActivity));

            // A new sign-in then checks that the tab's own category download redirects the same
            // way.
            SignIn();
            AppConfig.AuthorizationToken = "rejected";
            Do("tap btnMyBiz");
            Assert.True(device.WaitFor(() => device.TopActivity is LoginActivity));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void PlayStoresTheQuestionsScoresTheChoiceAndUploadsIt()
        {
            SignIn();
            var question = Play("Team Leadership");
            // Team Leadership's two questions are stored under gcc_id 3.
            Assert.Equal(2, Stored(3).Count);

            Do("tap btn_submit");
            // Submitting with nothing checked shows a toast and leaves the options on screen for
            // another try.
            Assert.Contains("Please select some option to submit your response.", device.Toasts);
            Assert.True(Shown("rg_options"));

            Answer(question, true);
            // A right answer earns the category's score, 300 for Team Leadership.
            Assert.Equal("You have earned $300 Biz Bucks", Text("tv_user_balance"));
            Assert.Equal("Your choice: \"" + question.GetUserSelectedOption() + "\"", Text("tv_result"));
            Assert.Equal("A: " + question.GetQuestionCorrectAnswerText(), Text("tv_user_choice"));
            // The user's own answer is shown only after a wrong answer.
            Assert.False(Shown("tv_user_ans"));
            // An empty response queue means the upload finished.
            Assert.True(device.WaitFor(() => Saved(AppConstants.GameQuestionResponseListKey) == ""));
            var stats = JsonConvert.DeserializeObject<GameStats>(Saved(AppConstants.UserGameStatsKey));
            // The stats saved after the upload show one answered and one correct question, worth
            // 300.
            Assert.Equal((300, 1, 1, "Test User"), (stats.total_score, stats.total_answers_questions, stats.total_correct_answers_questions, stats.name));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void WrongAnswersAreReviewedKeepTheBalanceAtZeroAndTheCategoryEndsThePlay()
        {
            SignIn();
            // Sales Basics is category 1, and its three questions are all played below.
            var question = Play("Sales Basics");
            var answered = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                Answer(question, false);
                answered.Add(question.gc_id);
                // The balance stays at $0 even though each wrong answer shows -$100.
                Assert.Equal("You have earned $0 Biz Bucks", Text("tv_user_balance"));
                // The user's chosen answer text appears only for MCQ questions.
                Assert.Equal(question.gc_type == "MCQ", Shown("tv_user_ans"));
                if (question.gc_type == "MCQ")
                    Assert.Equal(question.GetUserSelectedAnswer(), Text("tv_user_ans"));
                Assert.NotEqual(question.gc_answer, question.user_answer);

                Do("tap btn_next");
                Assert.Equal("Sorry, that is not the right answer.", Text("tv_result"));
                Assert.Equal("-$100 Biz Bucks", Text("tv_points"));
                // AppContext.UserGameStats counts each answered question locally, right or wrong.
                Assert.Equal(i + 1, AppContext.UserGameStats.total_answers_questions);
                Do("tap btn_next_question");
                // After the third question none remain, so no next question is awaited.
                if (i < 2)
                {
                    question = Question();
                    // No question is shown twice within a play.
                    Assert.DoesNotContain(question.gc_id, answered);
                }
            }
            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity));
            // Finishing the category deletes its stored rows.
            Assert.Empty(Stored(1));

            // Opened again, the finished category has no question left to play.
            OpenMyBiz();
            Do("tap text:Sales Basics");
            Do("tap btn_play");
            // Play on a finished category has no question to show and returns to MainActivity.
            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void OfflineAnswerStaysQueuedAndGoesWithTheNextUpload()
        {
            SignIn();
            var question = Play("Money Matters");
            Do("offline");
            Answer(question, true);
            // While offline, the answer is queued as a JSON list holding one response.
            Assert.Single(JsonConvert.DeserializeObject<List<GameQuestion>>(Saved(AppConstants.GameQuestionResponseListKey)));
            Do("online");

            Do("tap btn_next");
            Do("tap btn_next_question");
            Answer(Question(), true);
            // The next upload online sends both responses. The queue empties and the saved stats
            // count two answers.
            Assert.True(device.WaitFor(() => Saved(AppConstants.GameQuestionResponseListKey) == ""));
            Assert.Equal(2, JsonConvert.DeserializeObject<GameStats>(Saved(AppConstants.UserGameStatsKey)).total_answers_questions);
        }

        [Fact]
        public void ResultShowsLevelUpAddsToQuickStratAndPlaysARandomGame()
        {
            SignIn();
            var question = Play("Team Leadership");
            for (int i = 0; i < 2; i++)
            {
                // 650 + 300 stays below Prize Level 1; 950 + 300 reaches it.
                AppContext.UserGameStats.total_score = i == 0 ? 650 : 950;
                // The score is set before answering, so the level check sees the raised total.
                Answer(question, true);
                Do("tap btn_next");
                Assert.Equal("Correct!", Text("tv_result"));
                Assert.Equal("+$300 Biz Bucks", Text("tv_points"));
                // The level-up text appears only in the second round, when the total reaches Prize
                // Level 1.
                Assert.Equal(i == 1, Shown("tv_level_up"));
                if (i == 1)
                    Assert.Equal("Congratulations! You have reached Prize Level 1!", Text("tv_level_up"));
                // The Quick Strat button is shown only when the question has an fkc_id.
                Assert.Equal(question.fkc_id != null, Shown("btn_quick_strat"));
                if (question.fkc_id != null)
                {
                    Do("tap btn_quick_strat");
                    Assert.True(device.WaitFor(() => device.Toasts.Contains("Added to your Quick Strat.")));
                }
                if (i == 0)
                {
                    // Team Leadership has two questions, so the loop advances to a next question
                    // only once.
                    Do("tap btn_next_question");
                    question = Question();
                }
            }

            Do("tap btn_random_game");
            // A random game may open on a category screen or go straight to a question, so either
            // view is accepted.
            Assert.True(device.WaitFor(() => Text("tv_category_title") != null || device.Find("rg_options") != null));
            Assert.IsType<GamePlayActivity>(device.TopActivity);
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void MyBizTabShowsAnsweredGamesAndTheLeaderboard()
        {
            SignIn();
            Answer(Play("Team Leadership"), true);
            // Waits for the upload before leaving, so the tab shows the answered game and updated
            // stats.
            Assert.True(device.WaitFor(() => Saved(AppConstants.GameQuestionResponseListKey) == ""));
            Do("tap btn_next");
            Do("tap btn_done");
            OpenMyBiz();

            // The answered-games view, leaderboard and level text load separately, so all three
            // are waited for.
            Assert.True(device.WaitFor(() => Text("txtCategoryTitle") == "Team Leadership" && Text("atvUserScores") != null
                && Text("txt_user_Current_level_desc").Contains("$300 Biz Bucks")));
            // 1 of the category's 2 questions is answered.
            Assert.Equal("1 of 2 questions are answered", Text("txtQuestionCount"));
            Assert.StartsWith("There are 2 total questions in 1 Games and you have completed 1 questions", Text("txtUtilisationLabel"));
            // Reads up to ten leaderboard rows and stops at the first missing one. The score is
            // the number after the row's first eight characters.
            var scores = Enumerable.Range(0, 10).Select(i => Text("atvUserScores#" + i)).TakeWhile(s => s != null).Select(s => int.Parse(s.Substring(8))).ToList();
            Assert.NotEmpty(scores);
            // The leaderboard lists scores from highest to lowest.
            Assert.Equal(scores.OrderByDescending(s => s), scores);
            Assert.Equal(MyBizGameUtils.GetUserCurrentLevelDesc(AppContext.UserGameStats), Text("txt_user_Current_level_desc"));
            Assert.Empty(device.Errors);
        }
    }
}
