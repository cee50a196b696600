using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NorlaTia.Models;
using NorlaTia.Network;
using Xunit;

namespace NorlaTia.Tests
{
    /// <summary>
    /// Videos, phrases, images and the MyBiz game, through the library's clients against the
    /// service stand-in.
    /// </summary>
    public class DownloadServiceTests
    {
        [Fact]
        public void DownloadVideosDataGivesTheServiceListAndVersion()
        {
            var reply = Reply.To(r => VideoDataDownloadService.DownloadVideosData(r, 0));
            var videos = reply.As<List<VideoInfo>>();

            Assert.True(reply.Code > 0);
            Assert.NotEmpty(videos);
            Assert.All(videos, v => Assert.False(string.IsNullOrEmpty(v.TypeCode) || string.IsNullOrEmpty(v.URL) || v.Id == 0));
            Assert.Contains(videos, v => v.TypeCode == "Factor" && !string.IsNullOrEmpty(v.Factor));
        }

        [Fact]
        public void DownloadPhraseListSplitsOnBlankLinesAfterRandomThoughts()
        {
            var phrases = Reply.To(BreatherPhrasesDownloaderService.DownloadPhraseList).As<string[]>();

            Assert.Equal(AppConstants.Randome_Thougts, phrases[0]);
            Assert.True(phrases.Length > 2);
            Assert.All(phrases, p => Assert.DoesNotContain(Environment.NewLine + Environment.NewLine, p));
        }

        [Fact]
        public void DownloadImageGivesTheJpegOrNullWhenMissing()
        {
            var image = Reply.To(r => ImageDownloadService.DownloadImage(r, AppConfig.BGImagesBaseURL + "Waterfalls/GracefulFalls.jpg")).As<byte[]>();
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.Take(2));
            Assert.Equal(new byte[] { 0xFF, 0xD9 }, image.Skip(image.Length - 2));

            Assert.Null(Reply.To(r => ImageDownloadService.DownloadImage(r, AppConfig.SponsorLogoURL + "NoSuchSponsor.jpg")).Data);
        }

        [Fact]
        public void EveryGameCallWithoutATokenComesBack401()
        {
            AppConfig.AuthorizationToken = null;
            var calls = new Action<Reply>[]
            {
                GameLiveDataService.DownloadGameCategoryList,
                r => GameLiveDataService.DownloadGameQuestionsList(r, 1),
                r => GameLiveDataService.UploadGameResponse(r, new List<GameQuestion>(), AppConstants.OS_Android, 0),
                r => GameLiveDataService.DownloadGameLeaders(r, 10, 1),
                GameLiveDataService.GetMyAnsweredCategories,
                GameLiveDataService.GetLeaderboardScore,
                r => GameLiveDataService.PostQuikStrat(r, "K"),
            };
            Assert.All(calls.Select(Reply.To), reply => Assert.True(reply.Data == null && reply.StatusCode == HttpStatusCode.Unauthorized));
        }

        [Fact]
        public void GameCategoriesAndTheirQuestionsComeFromTheService()
        {
            TestService.NewUser();
            var categories = Reply.To(GameLiveDataService.DownloadGameCategoryList).As<List<GameCategory>>();
            Assert.True(categories.Count >= 3);
            Assert.All(categories, c => Assert.True(!string.IsNullOrEmpty(c.gcc_title) && c.gcc_score > 0));

            foreach (var category in categories)
            {
                var questions = Reply.To(r => GameLiveDataService.DownloadGameQuestionsList(r, category.gcc_id)).As<List<GameQuestion>>();
                Assert.True(questions.Count >= 2);
                Assert.All(questions, q => Assert.Equal(category.gcc_id, q.gcc_id));
                Assert.All(questions, q => Assert.Contains(q.GetQuestionCorrectAnswerText(), q.gc_type == "TF" ? new[] { "True", "False" } : new[] { q.gc_a, q.gc_b, q.gc_c }));
            }

            var missing = Reply.To(r => GameLiveDataService.DownloadGameQuestionsList(r, categories.Max(c => c.gcc_id) + 1));
            Assert.Null(missing.Data);
            Assert.False(string.IsNullOrEmpty(missing.Message));
        }

        [Fact]
        public void UploadedAnswersUpdateTheStatsAnsweredCategoriesAndLeaderboard()
        {
            var user = TestService.NewUser();
            var category = Reply.To(GameLiveDataService.DownloadGameCategoryList).As<List<GameCategory>>()[0];
            var questions = Reply.To(r => GameLiveDataService.DownloadGameQuestionsList(r, category.gcc_id)).As<List<GameQuestion>>();
            questions[0].user_answer = questions[0].gc_answer;
            questions[1].user_answer = (questions[1].gc_type == "TF" ? new[] { "t", "f" } : new[] { "a", "b", "c" }).First(o => o != questions[1].gc_answer);

            var stats = Reply.To(r => GameLiveDataService.UploadGameResponse(r, questions.Take(2).ToList(), AppConstants.OS_Android, 0)).As<GameStats>();
            Assert.Equal((user.UserId, 2, 1), (stats.user_id, stats.total_answers_questions, stats.total_correct_answers_questions));

            var mine = Reply.To(GameLiveDataService.GetLeaderboardScore).As<GameStats>();
            Assert.Equal((stats.total_score, 2), (mine.total_score, mine.total_answers_questions));

            var answered = Reply.To(GameLiveDataService.GetMyAnsweredCategories).As<List<AnsweredCategory>>().Single();
            Assert.Equal((category.gcc_title, questions.Count), (answered.gcc_title, answered.questions_count));
            Assert.Equal(questions.Take(2).Select(q => q.user_answer), answered.answers.Select(a => a.user_answer));
            Assert.Equal(new[] { 1, 0 }, answered.answers.Select(a => a.is_correct));

            var leaders = Reply.To(r => GameLiveDataService.DownloadGameLeaders(r, 1000, 1)).As<List<GameStats>>();
            Assert.Contains(leaders, s => s.user_id == user.UserId);
            Assert.Equal(leaders.OrderByDescending(s => s.total_score).Select(s => s.user_id), leaders.Select(s => s.user_id));
            Assert.Equal(leaders.Take(1).Select(s => s.user_id), Reply.To(r => GameLiveDataService.DownloadGameLeaders(r, 1, 1)).As<List<GameStats>>().Select(s => s.user_id));
        }

        [Fact]
        public void PostQuikStratTakesOnlyAQuestionsKeyCode()
        {
            TestService.NewUser();
            var question = Reply.To(GameLiveDataService.DownloadGameCategoryList).As<List<GameCategory>>()
                .SelectMany(c => Reply.To(r => GameLiveDataService.DownloadGameQuestionsList(r, c.gcc_id)).As<List<GameQuestion>>()).First(q => q.fkc_id != null);

            var added = Reply.To(r => GameLiveDataService.PostQuikStrat(r, question.fkc_id));
            Assert.True(added.As<PostFunctionResponseModel>().status);

            var unknown = Reply.To(r => GameLiveDataService.PostQuikStrat(r, question.fkc_id + "-none"));
            Assert.Null(unknown.Data);
            Assert.False(string.IsNullOrEmpty(unknown.Message));
        }
    }
}
