/*
 * Unit checks of the plain helpers behind cards, games and sync. They cover text sizing by length
 * and longest word, colour lookup from a rule's colour name, question answer texts, game picking
 * and progress text, the sync payload built from rules, user defaults with lenient JSON reading,
 * and the screen stopwatch. Only the stopwatch test touches shared static state. It stops the
 * watch first and ends with the watch stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using NorlaTia.Models;
using NorlaTia.Utils;
using Xunit;

namespace NorlaTia.Tests
{
    public class ModelRulesTests
    {
        [Fact]
        public void CardTextSizesFollowLengthAndLongestWord()
        {
            // The size steps at 48 characters: 48 still gives 26 and 49 drops to 17.
            Assert.Equal(26, CardsUIHelper.GetCardTextSize(new string('a', 48)));
            Assert.Equal(17, CardsUIHelper.GetCardTextSize(new string('a', 49)));
            // At 91 characters the size falls again, to 13.
            Assert.Equal(13, CardsUIHelper.GetCardTextSize(new string('a', 91)));
            // A null text gets the mid size 17 rather than throwing.
            Assert.Equal(17, CardsUIHelper.GetCardTextSize(null));
            // Both calls size the same phrase, whose longest word has 15 letters. The general size
            // is 40 and the iOS size is 36.
            Assert.Equal(40, CardsUIHelper.GetTextSize("Extraordinarily good"));
            Assert.Equal(36, CardsUIHelper.GetTextSize_iOS("Extraordinarily good"));
            // For a single 100-letter word, the iOS size is 28 and the smallest-device variant
            // gives the smaller 22.
            Assert.Equal(28, CardsUIHelper.GetTextSize_iOS(new string('a', 100)));
            Assert.Equal(22, CardsUIHelper.GetTextSize_iOS_SmallestDevice(new string('a', 100)));
            // Both "three" and "seven" have five letters, so ties go to the first longest word.
            // The empty piece between the double spaces never wins.
            Assert.Equal("three", CardsUIHelper.GetLongestWord("one  three seven"));
            // Leading, trailing and doubled spaces make no extra words, so the count is 3.
            Assert.Equal(3, CardsUIHelper.GetNoOfWords(" a  b c "));
            // An empty text gives a null word list, not an empty one. A null text gives a
            // longest-word length of 0.
            Assert.Null(CardsUIHelper.GetWordsList(""));
            Assert.Equal(0, CardsUIHelper.GetLargestWordLength(null));
        }

        [Fact]
        public void CardColourComesFromTheNumberInTheRulesColour()
        {
            // The colour is picked by the number after "Color ". Numbers 1, 4 and 10 map to
            // values, while 11 or a name with no number give an empty string.
            Assert.Equal("#a9173e", CardSolidColorSelector.GetBGColor("Color 1"));
            Assert.Equal("#a5ff00", CardSolidColorSelector.GetBGColor("Color 4"));
            Assert.Equal("#ff00e4", CardSolidColorSelector.GetBGColor("Color 10"));
            Assert.Equal("", CardSolidColorSelector.GetBGColor("Color 11"));
            Assert.Equal("", CardSolidColorSelector.GetBGColor("Blue"));
        }

        [Fact]
        public void QuestionTextsForTrueFalseAndMultipleChoice()
        {
            // The question type is stored as the enum's name text. True/false answers are the
            // letters "t" and "f".
            var tf = new GameQuestion { gc_type = QuestionType.TF.ToString(), gc_answer = "t", user_answer = "f" };
            var mcq = new GameQuestion { gc_type = QuestionType.MCQ.ToString(), gc_answer = "b", gc_a = "Plan", gc_b = "Act", gc_c = "Wait", user_answer = "c" };

            // The letter "t" reads back as "True" for both the option and the answer text, and "f"
            // reads back as "False".
            Assert.Equal("True", tf.GetCorrectOption());
            Assert.Equal("False", tf.GetUserSelectedOption());
            Assert.Equal("True", tf.GetQuestionCorrectAnswerText());
            // A multiple-choice letter reads back as its capital for the option and as the
            // matching gc_ field for the text. For example, "b" gives "B" and "Act", and "c" gives
            // "C" and "Wait".
            Assert.Equal("B", mcq.GetCorrectOption());
            Assert.Equal("Act", mcq.GetQuestionCorrectAnswerText());
            Assert.Equal("C", mcq.GetUserSelectedOption());
            Assert.Equal("Wait", mcq.GetUserSelectedAnswer());
            // With no user answer, both user texts become empty strings instead of throwing.
            mcq.user_answer = null;
            Assert.Equal("", mcq.GetUserSelectedOption());
            Assert.Equal("", mcq.GetUserSelectedAnswer());
        }

        [Fact]
        public void GameUtilsPickAndDescribe()
        {
            var games = new List<GameCategory> { new GameCategory { gcc_id = 1 }, new GameCategory { gcc_id = 2 } };
            var answered = new List<AnsweredCategory>
            {
                new AnsweredCategory { questions_count = 10, answers = new List<GameQuestion> { new GameQuestion(), new GameQuestion(), new GameQuestion() } },
                new AnsweredCategory { questions_count = 5, answers = new List<GameQuestion> { new GameQuestion(), new GameQuestion() } },
            };

            // GetRandomGame returns an element of the list, and null for an empty list.
            Assert.Contains(GameUtils.GetRandomGame(games), games);
            Assert.Null(GameUtils.GetRandomGame(new List<GameCategory>()));
            // Totals add across categories. Questions are 10 + 5 = 15 and answers are 3 + 2 = 5,
            // spread over 2 games.
            Assert.StartsWith("There are 15 total questions in 2 Games and you have completed 5 questions", GameUtils.GetAnsweredQuestionsCountDesc(answered));
            // A null list gives an empty description.
            Assert.Equal("", GameUtils.GetAnsweredQuestionsCountDesc(null));
            // The upper bound is exclusive, so (1, 3) gives only 1 or 2.
            Assert.InRange(GeneralUtils.GetRandomNo(1, 3), 1, 2);
        }

        [Fact]
        public void SyncPayloadHoldsEachDaysAnswerableCardsInOrder()
        {
            // Each answerable card holds a different answer, so the order of the day's responses
            // can be checked.
            var rule = new RulesInfo
            {
                CardID = 1013, Date = "12/13/2026", userStatistics = new UserStatistics { NoOfShares = 2 },
                RandomYesNo = new Card { Answer = "Yes" }, RandomOK = new Card { Answer = "OK" }, RandomTextResponse = new Card { Answer = "text" },
                InsightInput = new Card { Answer = "i" }, PerspectiveInput = new Card { Answer = "p" }, AwarenessInput = new Card { Answer = "a" },
            };

            // OS_Android must serialize as "Droid" under the Platform key.
            var payload = new SyncReqeustPayloadModel(5, new List<RulesInfo> { rule, new RulesInfo { Date = "12/14/2026" } }, AppConstants.OS_Android);

            Assert.Equal(2, payload.ResponseCardsList.Count);
            var day = payload.ResponseCardsList[0];
            // Responses follow a fixed order: yes/no, OK, text response, then the insight,
            // perspective and awareness inputs.
            Assert.Equal(new[] { "Yes", "OK", "text", "i", "p", "a" }, day.UserResponses.Select(c => c.Answer));
            // The day entry copies the rule's card id, date and share count.
            Assert.Equal((1013, "12/13/2026", 2), (day.CardId, day.Date, day.userStatistics.NoOfShares));
            // A rule with no cards set still gets a day entry, with null in every response slot.
            Assert.All(payload.ResponseCardsList[1].UserResponses, Assert.Null);
            Assert.Contains("\"Platform\":\"Droid\"", JsonConvert.SerializeObject(payload));
        }

        [Fact]
        public void UserDefaultsAndTolerantReading()
        {
            // The start and end times are replaced with the app defaults even though a start time
            // was given. Gender is kept, and a missing DOB becomes the text "null".
            var user = User.SetUserDefaultValues(new User { StartTime = "9:00 AM", Gender = "Female" });
            // The JSON lacks most fields, but UserSerializerSettings still reads it. ScreenEffect
            // then has its default value.
            var read = JsonConvert.DeserializeObject<User>("{\"id\":\"abc\",\"first_name\":\"Ann\",\"token\":\"t1\"}", User.UserSerializerSettings);

            Assert.Equal((AppConfig.DefaultDayStartTime, AppConfig.DefaultDayEndTime), (user.StartTime, user.EndTime));
            Assert.Equal(("Female", "null"), (user.Gender, user.DOB));
            // A null user gets the default start time, and a user with a start time gets that time
            // back.
            Assert.Equal("6:30 AM", User.GetUserStartDayTime(null));
            Assert.Equal("9:15 AM", User.GetUserStartDayTime(new User { StartTime = "9:15 AM" }));
            Assert.Equal(("Ann", "t1", "Fade Transformer"), (read.FirstName, read.Token, read.ScreenEffect));
        }

        [Fact]
        public void ScreenStopWatchPausesOnReadAndRestartsAfterStop()
        {
            // The stopwatch is static, so stopping it first clears any time left running by
            // another test.
            CardScreenStopWatch.StopTimer();
            CardScreenStopWatch.StartTimer();
            Thread.Sleep(30);

            // Reading the time pauses the watch: 30 ms later the same value comes back.
            long first = CardScreenStopWatch.GetTime();
            Thread.Sleep(30);
            Assert.True(first >= 30);
            Assert.Equal(first, CardScreenStopWatch.GetTime());

            // Stopping resets the reading to 0.
            CardScreenStopWatch.StopTimer();
            Assert.Equal(0, CardScreenStopWatch.GetTime());
        }
    }
}
