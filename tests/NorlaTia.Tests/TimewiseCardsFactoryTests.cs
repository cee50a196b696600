/*
 * Tests how today's rule is turned into the fifteen cards of a day and how those cards are
 * filtered by time. Each test loads the 121 rules into a new database and takes the card for the
 * same date through Rule, then builds the cards from a start time. The tests check the time
 * offsets, card types and which cards play video. They also check that answers written on cards
 * reach the rule's own objects, and which cards are due or still to come.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace NorlaTia.Tests
{
    public class TimewiseCardsFactoryTests
    {
        /// <summary>
        /// Each call creates its own database file, so tests share no state.
        /// </summary>
        static async Task<RulesInfo> Rule()
        {
            var connection = await TestDatabase.WithRules();
            return await new DBManager().GetTodayCard(connection, "12/13/2026", true);
        }

        [Fact]
        public async Task FifteenCardsAreTimedFromTheUsersStart()
        {
            var rule = await Rule();

            var cards = TimewiseCardsFactory.GetAllCardsList(rule, "7:00 AM");

            var start = new DateTime(2026, 12, 13, 7, 0, 0);
            // Hour offsets from the start, one for each card; for example index 10 is 8.5 hours
            // after 7:00 AM, which is 3:30 PM.
            double[] hours = { 0, 0.5, 1, 2, 3, 4, 5, 6, 7, 8, 8.5, 9, 10, 11, 12 };
            Assert.Equal(hours.Select(h => start.AddHours(h)), cards.Select(c => c.dateTime));
            Assert.Equal(Enumerable.Range(1, 15), cards.Select(c => (int)c.cardType));
            Assert.Equal(rule.WarmupScreen1 + rule.IdeaScreen2, cards[6].card.Screen1Text + cards[6].card.Screen2Text);
            // The indexes of the cards that play video.
            Assert.Equal(new[] { 0, 2, 3, 9, 10, 11, 14 }, Enumerable.Range(0, 15).Where(i => cards[i].card.IsVideoPlayerEnabled));
            Assert.Equal(EnumCardType.TextDisplay, cards[13].card.CardType);
        }

        [Fact]
        public async Task AnswersLandOnTheRulesOwnCardsAndSurviveARebuild()
        {
            var rule = await Rule();

            var cards = TimewiseCardsFactory.GetAllCardsList(rule, "6:30 AM");
            // Setting an answer on a built card must change the rule's own object, as the first
            // assertion below checks.
            cards.Single(c => c.cardType == TimewiseCardType.RandomYesNo).card.Answer = "Yes";
            cards.Single(c => c.cardType == TimewiseCardType.Choice2).card.Answer = "Calm";
            var again = TimewiseCardsFactory.GetAllCardsList(rule, "6:30 AM");

            Assert.Equal("Yes", rule.RandomYesNo.Answer);
            Assert.Equal("Calm", again.Single(c => c.cardType == TimewiseCardType.Choice2).card.Answer);
            // Assert.Same shows that rebuilding reuses the rule's object rather than a copy.
            Assert.Same(rule.RandomTextResponse, again.Single(c => c.cardType == TimewiseCardType.RandomText).card);
        }

        [Fact]
        public async Task ASavedRuleWithoutChoiceCardsGetsThemFromItsColumns()
        {
            // A JSON round trip gives a rule detached from the one in the database; InsightInput
            // is then cleared to stand for a saved row without that card.
            var saved = JsonConvert.DeserializeObject<RulesInfo>(JsonConvert.SerializeObject(await Rule()));
            saved.InsightInput = null;

            var cards = TimewiseCardsFactory.GetAllCardsList(saved, "6:30 AM");

            Assert.Equal(saved.Choice1Screen1, cards[9].card.Screen1Text);
            // The factory creates the card from the Choice1 columns and stores it back into the
            // rule.
            Assert.Same(saved.InsightInput, cards[9].card);
            Assert.Equal(EnumCardType.TextInput, saved.InsightInput.CardType);
        }

        [Fact]
        public async Task FiltersSplitTheDayAtTheGivenTime()
        {
            var cards = TimewiseCardsFactory.GetAllCardsList(await Rule(), "6:30 AM");
            // A start an hour in the past puts the current time after the day's start.
            string start = DateTime.Now.AddHours(-1).ToString("h:mm tt", CultureInfo.InvariantCulture);

            var due = TimewiseCardsFactory.FilterCardsWithTimeLimit(cards, "12/13/2026 9:30 AM", start);
            var later = TimewiseCardsFactory.FilterCardsAfterTime(cards, "12/13/2026 9:30 AM");

            // From 6:30 AM the first five cards fall at 6:30, 7:00, 7:30, 8:30 and 9:30, all at or
            // before the 9:30 AM limit.
            Assert.Equal(new[] { TimewiseCardType.MorningGlow, TimewiseCardType.Challegne, TimewiseCardType.Lesson, TimewiseCardType.BigIdea, TimewiseCardType.RandomText }, due.Select(c => c.cardType));
            Assert.Equal(11, later.Count);
            // A null card list gives an empty result rather than an exception.
            Assert.Empty(TimewiseCardsFactory.FilterCardsWithTimeLimit(null, "12/13/2026 9:30 AM", start));
        }

        [Fact]
        public async Task NoCardIsDueInTheHalfHourBeforeTheDayStarts()
        {
            // Ten minutes ahead puts the current time inside the half hour before this start.
            var soon = DateTime.Now.AddMinutes(10);
            var cards = TimewiseCardsFactory.GetAllCardsList(await Rule(), "6:30 AM");

            var due = TimewiseCardsFactory.FilterCardsWithTimeLimit(cards, "12/31/2030 11:00 PM", soon.ToString("MM/dd/yyyy h:mm tt", CultureInfo.InvariantCulture));

            Assert.Empty(due);
        }
    }
}
