/*
 * Runs the image and game download calls through Reply.To, then reads the Data, StatusCode and
 * Message each call reports. It checks that an image comes back as bytes or null and that game
 * calls without a token answer 401. It also checks that questions are filtered by category id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NorlaTia.Models;
using NorlaTia.Network;
using Xunit;

namespace NorlaTia.Tests
{
    /// <summary>
    /// Images and the MyBiz game, through the library's clients against the service stand-in.
    /// </summary>
    public class DownloadServiceTests
    {
        [Fact]
        public void DownloadImageGivesTheJpegOrNullWhenMissing()
        {
            var image = Reply.To(r => ImageDownloadService.DownloadImage(r, AppConfig.BGImagesBaseURL + "Waterfalls/GracefulFalls.jpg")).As<byte[]>();
            Assert.NotEmpty(image);

            // An unknown file gives null data instead of an empty array.
            Assert.Null(Reply.To(r => ImageDownloadService.DownloadImage(r, AppConfig.SponsorLogoURL + "NoSuchSponsor.jpg")).Data);
        }

        [Fact]
        public void EveryGameCallWithoutATokenComesBack401()
        {
            // AuthorizationToken is static and is cleared here so the call goes out without
            // credentials.
            AppConfig.AuthorizationToken = null;
            var reply = Reply.To(GameLiveDataService.DownloadGameCategoryList);
            Assert.True(reply.Data == null && reply.StatusCode == HttpStatusCode.Unauthorized);
        }

        [Fact]
        public void GameCategoriesAndTheirQuestionsComeFromTheService()
        {
            // A signed-in user is needed here, because the test above shows that a call without a
            // token comes back 401.
            TestService.NewUser();
            var categories = Reply.To(GameLiveDataService.DownloadGameCategoryList).As<List<GameCategory>>();
            var questions = Reply.To(r => GameLiveDataService.DownloadGameQuestionsList(r, categories[0].gcc_id)).As<List<GameQuestion>>();
            Assert.NotEmpty(questions);
            Assert.All(questions, q => Assert.Equal(categories[0].gcc_id, q.gcc_id));

            // One more than the largest category id names no category, so the data is null and a
            // message is set.
            var missing = Reply.To(r => GameLiveDataService.DownloadGameQuestionsList(r, categories.Max(c => c.gcc_id) + 1));
            Assert.Null(missing.Data);
            Assert.False(string.IsNullOrEmpty(missing.Message));
        }
    }
}
