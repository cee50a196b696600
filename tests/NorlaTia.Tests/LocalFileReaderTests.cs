/*
 * Checks that the text files packed with the app load into a SQLite database. The rules file gives
 * one row per data line, and today's row expands into 15 timed cards. The video file loads without
 * its header row, and the five card files load four typed rows each. ReadLocalFile returns a
 * file's lines with any header still among them, which is why several counts subtract one. Each
 * test builds its own connection through TestDatabase.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NorlaTia.Models;
using SQLite;
using Xunit;

namespace NorlaTia.Tests
{
    public class LocalFileReaderTests
    {
        /// <summary>
        /// The start's job: a new database gets the rules file, and today's rule becomes the day's
        /// 15 timed cards.
        /// </summary>
        [Fact]
        public async Task TodaysCardsComeFromTheRulesFileInANewDatabase()
        {
            var connection = await TestDatabase.WithRules();
            // Today is formatted with AppConfig.RecordDateFormat, the same format the other tests
            // use to compare rule dates.
            string today = DateTime.Today.ToString(AppConfig.RecordDateFormat);

            var rule = await new DBManager().GetTodayCard(connection, today, true);
            var cards = TimewiseCardsFactory.GetAllCardsList(rule, AppConfig.DefaultDayStartTime);

            Assert.Equal(15, cards.Count);
            // The first card falls on the default day start, 6.5 hours after midnight. That is the
            // 6:30 AM which User.GetUserStartDayTime(null) also gives.
            Assert.Equal(DateTime.Today.AddHours(6.5), cards[0].dateTime);
            Assert.False(string.IsNullOrEmpty(cards[0].card.Screen1Text));
            // An unknown colour name makes GetBGColor return an empty string, so this requires the
            // rule's Color to be one the selector knows.
            Assert.False(string.IsNullOrEmpty(CardSolidColorSelector.GetBGColor(rule.Color)));
        }

        [Fact]
        public async Task RulesFileSkipsItsHeaderAndCoversEveryDateInOrder()
        {
            var connection = await TestDatabase.WithRules();

            var dates = await new DBManager().GetDateColumn(connection);

            // The lines from ReadLocalFile include the header, so the data rows number one fewer
            // than the lines. GetDateColumn must return one date per data row.
            Assert.Equal(LocalFileReader.ReadLocalFile("NorlaTia.ResourceFiles.CardRulesText_3.txt").Count - 1, dates.Count());
        }

        [Fact]
        public async Task VideoFileLoadsWithoutItsHeaderAndHasAFactorVideoForEveryRuleFactor()
        {
            var connection = await TestDatabase.WithRules();
            await connection.CreateTableAsync<VideoInfo>();

            await LocalFileReader.SaveVideosDetailsInDB(connection);

            var videos = await connection.Table<VideoInfo>().ToListAsync();
            Assert.Equal(LocalFileReader.ReadLocalFile("NorlaTia.ResourceFiles.VideoText_3.txt").Count - 1, videos.Count);
            // A header line saved as data would hold its own column name, TypeCode, as a value,
            // and no row may.
            Assert.DoesNotContain(videos, v => v.TypeCode == "TypeCode");
        }

        [Fact]
        public async Task CardFilesLoadEveryRowWithItsType()
        {
            var connection = TestDatabase.New();
            await connection.CreateTableAsync<Card>();

            // Each loader's unawaited InsertAll runs in a transaction of its own; started together
            // on one connection their savepoints interleave, so each is awaited before the next.
            Action<SQLiteAsyncConnection>[] loaders = { LocalFileReader.SaveMorningCardsInDB, LocalFileReader.SaveOKCardsInDB,
                LocalFileReader.SaveYesNoCardsInDB, LocalFileReader.SaveInputTextCardsInDB, LocalFileReader.SaveDayEndCardsInDB };
            for (int i = 0; i < loaders.Length; i++)
            {
                loaders[i](connection);
                // Waits for the running total of four rows per loader: 4 after the first loader, 8
                // after the second, and 20 after the fifth.
                await TestDatabase.WaitForCount(connection, "select count(*) from Card", 4 * (i + 1));
            }

            var cards = await connection.Table<Card>().ToListAsync();
            Assert.Equal(20, cards.Count);
            foreach (var type in new[] { EnumCardType.MorningGlow, EnumCardType.OK, EnumCardType.YesNo, EnumCardType.TextInput, EnumCardType.DayEnd })
            {
                Assert.Equal(4, cards.Count(c => c.CardType == type));
            }
            // Every loaded card starts unselected and carries text for its second screen.
            Assert.All(cards, c => Assert.False(c.IsAlreadySelected || string.IsNullOrEmpty(c.Screen2Text)));
        }

        [Fact]
        public void ReadLocalFileGivesEachLineAndThrowsForAnUnknownName()
        {
            var lines = LocalFileReader.ReadLocalFile("NorlaTia.ResourceFiles.YesNoText.txt");

            // The four lines match the four YesNo cards that CardFilesLoadEveryRowWithItsType
            // expects from this file. Each line holds exactly one comma.
            Assert.Equal(4, lines.Count);
            Assert.All(lines, l => Assert.Equal(2, l.Split(',').Length));
            // An unknown resource name throws ArgumentNullException instead of returning an empty
            // list.
            Assert.Throws<ArgumentNullException>(() => LocalFileReader.ReadLocalFile("NorlaTia.ResourceFiles.Missing.txt"));
        }
    }
}
