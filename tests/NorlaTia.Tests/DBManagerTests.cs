/*
 * Tests DBManager and GameDBManager against databases built by TestDatabase and the two seeding
 * helpers. WithCards and WithVideos each return a fresh connection, so no test shares rows with
 * another. The rule tests check how GetTodayCard builds Card objects from a rule's columns and
 * adds user statistics, and what the lighter lookups leave out. The card tests check that
 * ResetRecordsIfNeeded clears selection flags only for card types with nothing left to show. The
 * video tests cover matching by code and factor, sorting, grouping, and the null returned when a
 * code or category is absent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorlaTia.DAL;
using NorlaTia.Models;
using SQLite;
using Xunit;

namespace NorlaTia.Tests
{
    public class DBManagerTests
    {
        /// <summary>
        /// Shared by the rule tests. It must name a row that TestDatabase.WithRules inserts, since
        /// GetTodayCard is expected to return a rule whose Date equals it.
        /// </summary>
        const string Date = "12/13/2026";

        [Fact]
        public async Task GetTodayCardWrapsTheRulesAnswerableColumnsIntoCards()
        {
            // WithRules seeds the RulesInfo table, which holds 121 rows according to the count
            // checked in the next test.
            var connection = await TestDatabase.WithRules();
            var manager = new DBManager();

            var rule = await manager.GetTodayCard(connection, Date, true);

            Assert.Equal(Date, rule.Date);
            // Each card's text comes from its matching rule column. YesNo takes YesNoScreen1, OK
            // takes OKScreen2, DayEnd takes DayEndScreen1 and the text response takes
            // InputTextScreen1. The Choice columns fill the insight and awareness inputs.
            Assert.Equal(rule.YesNoScreen1, rule.RandomYesNo.Screen1Text);
            Assert.Equal(EnumCardType.YesNo, rule.RandomYesNo.CardType);
            Assert.Equal(rule.OKScreen2, rule.RandomOK.Screen2Text);
            Assert.Equal(rule.DayEndScreen1, rule.RandomDayEnd.Screen1Text);
            Assert.Equal(rule.InputTextScreen1, rule.RandomTextResponse.Screen1Text);
            Assert.Equal(rule.Choice1Screen2, rule.InsightInput.Screen2Text);
            Assert.Equal(rule.Choice3Screen1, rule.AwarenessInput.Screen1Text);
            // The three choice-based cards all get the TextInput type, unlike the other cards,
            // which keep their own types.
            Assert.All(new[] { rule.InsightInput, rule.PerspectiveInput, rule.AwarenessInput }, c => Assert.Equal(EnumCardType.TextInput, c.CardType));
            // Only GetTodayCard fills userStatistics. GetCardsList leaves it null, as the next
            // test checks.
            Assert.NotNull(rule.userStatistics);
            // A date with no rule returns null instead of throwing.
            Assert.Null(await manager.GetTodayCard(connection, "01/01/2020", true));
        }

        [Fact]
        public async Task OtherRuleLookupsLeaveOutWhatGetTodayCardAdds()
        {
            var connection = await TestDatabase.WithRules();
            await connection.CreateTableAsync<Card>();
            var manager = new DBManager();

            var plain = await manager.GetRuleWithoutRandomCards(connection, Date);
            var cards = await manager.GetCardsList(connection, Date);

            Assert.Equal(Date, plain.Date);
            // GetRuleWithoutRandomCards returns the bare row with no Card objects attached.
            Assert.Null(plain.RandomYesNo);
            // GetCardsList builds the same cards as GetTodayCard but stops short of the
            // statistics.
            Assert.Equal(plain.YesNoScreen1, cards.RandomYesNo.Screen1Text);
            Assert.Null(cards.userStatistics);
            Assert.Null(await manager.GetCardsList(connection, "01/01/2020"));
            // GetTotalCount takes a table name and returns an object whose count field holds that
            // table's row count.
            Assert.Equal(121, (await manager.GetTotalCount(connection, "RulesInfo")).count);
        }

        /// <summary>
        /// Inserts one Card per tuple and sets Screen1Text to the type's name, so each row says
        /// which type it is.
        /// </summary>
        static async Task<SQLiteAsyncConnection> WithCards(params (EnumCardType type, bool selected)[] cards)
        {
            var connection = TestDatabase.New();
            await connection.CreateTableAsync<Card>();
            await connection.InsertAllAsync(cards.Select(c => new Card { CardType = c.type, IsAlreadySelected = c.selected, Screen1Text = c.type.ToString() }));
            return connection;
        }

        [Fact]
        public async Task ResetRecordsIfNeededClearsOnlyTheTypesThatRanOut()
        {
            // MorningGlow has two cards, both shown, so it has run out. YesNo has one shown card
            // and one unshown card, so it still has a card left. OK, TextInput and DayEnd have no
            // shown cards.
            var connection = await WithCards((EnumCardType.MorningGlow, true), (EnumCardType.MorningGlow, true),
                (EnumCardType.YesNo, true), (EnumCardType.YesNo, false), (EnumCardType.OK, false), (EnumCardType.TextInput, false), (EnumCardType.DayEnd, false));

            // Returns true because at least one type had run out and was reset.
            Assert.True(await new DBManager().ResetRecordsIfNeeded(connection));

            Assert.Equal(0, await connection.ExecuteScalarAsync<int>("select count(*) from Card where CardType = 1 and IsAlreadySelected = 1"));
            // Only the shown YesNo card stays flagged, because its type still had an unshown card.
            // The two MorningGlow flags were cleared.
            Assert.Equal(1, await connection.ExecuteScalarAsync<int>("select count(*) from Card where IsAlreadySelected = 1"));
        }

        [Fact]
        public async Task ResetRecordsIfNeededClearsEveryCardWhenAllWereShown()
        {
            // Every card is already shown, so every type has run out.
            var connection = await WithCards((EnumCardType.OK, true), (EnumCardType.YesNo, true), (EnumCardType.DayEnd, true));

            // GameDBManager runs the same reset and returns the same result.
            Assert.True(await new GameDBManager().ResetRecordsIfNeeded(connection));

            Assert.Equal(0, await connection.ExecuteScalarAsync<int>("select count(*) from Card where IsAlreadySelected = 1"));
        }

        /// <summary>
        /// Six videos are inserted. Two share TypeCode Glow, and two share factor 4C under
        /// different type codes. One has an empty category, for testing the category lists.
        /// </summary>
        static async Task<SQLiteAsyncConnection> WithVideos()
        {
            var connection = TestDatabase.New();
            await connection.CreateTableAsync<VideoInfo>();
            var videos = new List<VideoInfo>
            {
                new VideoInfo { CategoryCode = "Daily", TypeCode = "Glow", Name = "Sunrise", Factor = "", URL = "u1" },
                new VideoInfo { CategoryCode = "Training", TypeCode = "Factor", Name = "Factor 4C", Factor = "4C", URL = "u2" },
                new VideoInfo { CategoryCode = "Daily", TypeCode = "Glow", Name = "Awake", Factor = "", URL = "u3" },
                new VideoInfo { CategoryCode = "Training", TypeCode = "Minute", Name = "Minute 4C", Factor = "4C", URL = "u4" },
                new VideoInfo { CategoryCode = "Daily", TypeCode = "Gratitude", Name = "Thanks", Factor = "", URL = "u5" },
                new VideoInfo { CategoryCode = "", TypeCode = "Relax", Name = "Calm", Factor = "", URL = "u6" },
            };
            await connection.InsertAllAsync(videos);
            return connection;
        }

        [Fact]
        public async Task GetVideoMatchesByCodeAndOrFactor()
        {
            var connection = await WithVideos();
            var manager = new DBManager();

            // Factor matching ignores case, so "4c" finds the row stored as "4C".
            Assert.Equal("u2", (await manager.GetVideo(connection, "Factor", "4c")).URL);
            // When two rows share a factor, the type code picks the Minute row over the Factor
            // row.
            Assert.Equal("u4", (await manager.GetVideo(connection, "Minute", "4C")).URL);
            // With an empty code only the factor is matched, and the result is u2 rather than u4.
            Assert.Equal("u2", (await manager.GetVideo(connection, "", "4c")).URL);
            // A null factor matches on the code alone. Either Glow video may come back, so both
            // URLs are accepted.
            Assert.Contains((await manager.GetVideo(connection, "Glow", null)).URL, new[] { "u1", "u3" });
            Assert.Null(await manager.GetVideo(connection, "Factor", "9B"));
            // A code that no row carries gives null.
            Assert.Null(await manager.GetVideo(connection, "Abundance", null));
            Assert.Equal("u5", (await manager.GetVideoWithCode(connection, "Gratitude")).URL);
            Assert.Equal("Thanks", (await manager.GetVideoWithURL(connection, "u5")).Name);
        }

        [Fact]
        public async Task VideoListsAreSortedGroupedAndNullWithoutACode()
        {
            var connection = await WithVideos();
            var manager = new DBManager();

            // Results are sorted by name, so Awake comes first even though it was inserted after
            // Sunrise.
            Assert.Equal(new[] { "Awake", "Sunrise" }, (await manager.GetSubVideosList(connection, "Glow")).Select(v => v.Name));
            // An empty code returns null rather than an empty list.
            Assert.Null(await manager.GetSubVideosList(connection, ""));
            // The names are distinct and sorted, and the empty category is left out.
            Assert.Equal(new[] { "Daily", "Training" }, await manager.GetDistinctVideoCategoryNames(connection));
            // Daily holds Sunrise, Awake and Thanks.
            Assert.Equal(3, (await manager.GetSelectedCategoryVideos(connection, "Daily")).Count);
            // A null category returns null, like the empty code above.
            Assert.Null(await manager.GetSelectedCategoryVideosList(connection, null));
            var types = await new GameDBManager().GetSelectedCategoryDistinctVideos(connection, "Daily");
            // Each TypeCode appears once per category, so the two Glow videos give one entry.
            Assert.Equal(new[] { "Glow", "Gratitude" }, types.Select(v => v.TypeCode));
        }

        [Fact]
        public async Task CategoryNamesAreNullWhenNoVideoHasACategory()
        {
            var connection = TestDatabase.New();
            await connection.CreateTableAsync<VideoInfo>();
            await connection.InsertAsync(new VideoInfo { CategoryCode = "", TypeCode = "Relax", Name = "Calm" });

            // When no video has a category, both managers return null instead of an empty list.
            Assert.Null(await new DBManager().GetDistinctVideoCategoryNames(connection));
            Assert.Null(await new GameDBManager().GetDistinctVideoCategoryNames(connection));
        }
    }
}
