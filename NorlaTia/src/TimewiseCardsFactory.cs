/*
 * Builds a day's timeline of cards from one RulesInfo and filters it by time. GetAllCardsList
 * makes fifteen TimewiseCardModel entries, one per TimewiseCardType, each stamped with a time
 * stepped on from the day start. It mixes fresh display cards with the rule's own Random and Input
 * cards, and overwrites CardType and sometimes the video flag on the rule's cards.
 * FilterCardsWithTimeLimit keeps entries due by a given time, and FilterCardsAfterTime keeps those
 * due at or after one.
 */
using System;
using System.Collections.Generic;

namespace NorlaTia
{
    public class TimewiseCardsFactory
    {
        /// <summary>
        /// Gets all Timewise card records with respective timing on Daily Basis based on AppConfig user preferences
        /// </summary>
        /// <returns>The all cards list.</returns>
        public static List<TimewiseCardModel> GetAllCardsList(RulesInfo rule, string userDayStartTime)
        {
            // Entries are added in time order, so the list is sorted by dateTime and spans twelve
            // hours. For example, a 07:00 start gives 07:30, 08:00, then hourly to 15:00, then
            // 15:30, 16:00, 17:00, 18:00 and 19:00 for the last card.
            List<TimewiseCardModel> cardsList = new List<TimewiseCardModel>();

            TimewiseCardModel morningGlow = new TimewiseCardModel();
            morningGlow.cardType = TimewiseCardType.MorningGlow;
            // Uses and mutates the rule's own card, so a null RandomMorningGlow throws here.
            morningGlow.card = rule.RandomMorningGlow;
            morningGlow.card.CardType = EnumCardType.MorningGlow;

            // rule.Date and userDayStartTime are joined with a space and must match
            // AppConfig.RecordDateTimeFormat exactly in the invariant culture, or ParseExact
            // throws FormatException. Every later card time derives from this one.
            DateTime time = DateTime.ParseExact(rule.Date + " " + userDayStartTime, AppConfig.RecordDateTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
            morningGlow.dateTime = time;
            morningGlow.card.IsVideoPlayerEnabled = true;
            cardsList.Add(morningGlow);

            TimewiseCardModel challenge = new TimewiseCardModel();
            challenge.cardType = TimewiseCardType.Challegne;
            // Display-only cards are new objects on each call, built from the rule's text pair, so
            // changes to them are not kept on the rule.
            challenge.card = new Card();
            challenge.card.Screen1Text = rule.ChallengeScreen1;
            challenge.card.Screen2Text = rule.ChallengeScreen2;
            challenge.card.CardType = EnumCardType.TextDisplay;
            // time is cumulative: each AddHours moves on from the previous card. Inserting or
            // reordering a step shifts every later card.
            time = time.AddHours(0.5);
            challenge.dateTime = time;
            cardsList.Add(challenge);

            TimewiseCardModel lesson = new TimewiseCardModel();
            lesson.cardType = TimewiseCardType.Lesson;
            lesson.card = new Card();
            lesson.card.Screen1Text = rule.LessonScreen1;
            lesson.card.Screen2Text = rule.LessonScreen2;
            lesson.card.CardType = EnumCardType.TextDisplay;
            time = time.AddHours(0.5);
            lesson.dateTime = time;
            lesson.card.IsVideoPlayerEnabled = true;
            cardsList.Add(lesson);

            TimewiseCardModel bigIdea = new TimewiseCardModel();
            bigIdea.cardType = TimewiseCardType.BigIdea;
            bigIdea.card = new Card();
            bigIdea.card.Screen1Text = rule.BigIdea1;
            bigIdea.card.Screen2Text = rule.BigIdea2;
            bigIdea.card.CardType = EnumCardType.TextDisplay;
            time = time.AddHours(1);
            bigIdea.dateTime = time;
            bigIdea.card.IsVideoPlayerEnabled = true;
            cardsList.Add(bigIdea);

            //Add one text input card
            TimewiseCardModel randomText = new TimewiseCardModel();
            randomText.cardType = TimewiseCardType.RandomText;
            // The rule's own card, so answers land on the rule.
            randomText.card = rule.RandomTextResponse;
            // This overwrites CardType on the rule's RandomTextResponse itself, so the rule's
            // stored card is changed too.
            randomText.card.CardType = EnumCardType.TextInput;
            time = time.AddHours(1);
            randomText.dateTime = time;
            cardsList.Add(randomText);

            TimewiseCardModel askYourself = new TimewiseCardModel();
            askYourself.cardType = TimewiseCardType.AskYourself;
            askYourself.card = new Card();
            askYourself.card.Screen1Text = rule.AskYourselfScreen1;
            askYourself.card.Screen2Text = rule.AskYourselfScreen2;
            askYourself.card.CardType = EnumCardType.TextDisplay;
            time = time.AddHours(1);
            askYourself.dateTime = time;
            cardsList.Add(askYourself);

            TimewiseCardModel warmup = new TimewiseCardModel();
            warmup.cardType = TimewiseCardType.Warmup;
            warmup.card = new Card();
            warmup.card.Screen1Text = rule.WarmupScreen1;
            // Screen 2 comes from IdeaScreen2, paired with WarmupScreen1.
            warmup.card.Screen2Text = rule.IdeaScreen2;
            warmup.card.CardType = EnumCardType.TextDisplay;
            time = time.AddHours(1);
            warmup.dateTime = time;
            cardsList.Add(warmup);

            TimewiseCardModel bigPoint = new TimewiseCardModel();
            bigPoint.cardType = TimewiseCardType.WarmupBigPoint;
            bigPoint.card = new Card();
            bigPoint.card.Screen1Text = rule.WrapupBigPointScreen1;
            bigPoint.card.Screen2Text = rule.WrapupBigPointScreen2;
            bigPoint.card.CardType = EnumCardType.TextDisplay;
            time = time.AddHours(1);
            bigPoint.dateTime = time;
            cardsList.Add(bigPoint);

            TimewiseCardModel randomYesNo = new TimewiseCardModel();
            randomYesNo.cardType = TimewiseCardType.RandomYesNo;
            // Like the morning card, RandomYesNo, RandomOK and RandomDayEnd are taken from the
            // rule without a null check, and their CardType is overwritten.
            randomYesNo.card = rule.RandomYesNo;
            randomYesNo.card.CardType = EnumCardType.YesNo;
            time = time.AddHours(1);
            randomYesNo.dateTime = time;
            cardsList.Add(randomYesNo);

            TimewiseCardModel choice1 = new TimewiseCardModel();
            choice1.cardType = TimewiseCardType.Choice1;
            // The card is created only on first use, from the Choice1 pair, and stored back on the
            // rule. Later calls reuse the existing card and any answer it holds, while CardType is
            // still reset to TextInput.
            if (rule.InsightInput == null)
            {
                rule.InsightInput = new Card();
                rule.InsightInput.Screen1Text = rule.Choice1Screen1;
                rule.InsightInput.Screen2Text = rule.Choice1Screen2;
            }
            rule.InsightInput.CardType = EnumCardType.TextInput;

            choice1.card = rule.InsightInput;
            time = time.AddHours(1);
            choice1.dateTime = time;
            choice1.card.IsVideoPlayerEnabled = true;
            cardsList.Add(choice1);

            TimewiseCardModel choice2 = new TimewiseCardModel();
            choice2.cardType = TimewiseCardType.Choice2;
            if (rule.PerspectiveInput == null)
            {
                rule.PerspectiveInput = new Card();
                rule.PerspectiveInput.Screen1Text = rule.Choice2Screen1;
                rule.PerspectiveInput.Screen2Text = rule.Choice2Screen2;
            }
            rule.PerspectiveInput.CardType = EnumCardType.TextInput;
            choice2.card = rule.PerspectiveInput;
            // Choice2 and Choice3 follow only half an hour apart; after them the remaining cards
            // return to hourly steps.
            time = time.AddHours(0.5);
            choice2.dateTime = time;
            choice2.card.IsVideoPlayerEnabled = true;
            cardsList.Add(choice2);

            TimewiseCardModel choice3 = new TimewiseCardModel();
            choice3.cardType = TimewiseCardType.Choice3;
            if (rule.AwarenessInput == null)
            {
                rule.AwarenessInput = new Card();
                rule.AwarenessInput.Screen1Text = rule.Choice3Screen1;
                rule.AwarenessInput.Screen2Text = rule.Choice3Screen2;
            }
            rule.AwarenessInput.CardType = EnumCardType.TextInput;
            choice3.card = rule.AwarenessInput;
            time = time.AddHours(0.5);
            choice3.dateTime = time;
            choice3.card.IsVideoPlayerEnabled = true;
            cardsList.Add(choice3);

            //Add one Ok text input card
            TimewiseCardModel randomOk = new TimewiseCardModel();
            randomOk.cardType = TimewiseCardType.RandomOk;
            randomOk.card = rule.RandomOK;
            randomOk.card.CardType = EnumCardType.OK;
            time = time.AddHours(1);
            randomOk.dateTime = time;
            cardsList.Add(randomOk);

            TimewiseCardModel quote = new TimewiseCardModel();
            quote.cardType = TimewiseCardType.Quote;
            quote.card = new Card();
            quote.card.Screen1Text = rule.QuoteScreen1;
            quote.card.Screen2Text = rule.QuoteScreen2;
            quote.card.CardType = EnumCardType.TextDisplay;
            time = time.AddHours(1);
            quote.dateTime = time;
            cardsList.Add(quote);

            TimewiseCardModel randomDayEnd = new TimewiseCardModel();
            randomDayEnd.cardType = TimewiseCardType.RandomDayEnd;
            randomDayEnd.card = rule.RandomDayEnd;
            randomDayEnd.card.CardType = EnumCardType.DayEnd;
            time = time.AddHours(1);
            randomDayEnd.dateTime = time;
            randomDayEnd.card.IsVideoPlayerEnabled = true;
            cardsList.Add(randomDayEnd);

            return cardsList;
        }

        /// <summary>
        /// Filters the cards with respect to give time limit.
        /// </summary>
        /// <returns>The cards with time limit.</returns>
        /// <param name="cardsList">Cards list.</param>
        /// <param name="time">Time.</param>
        public static List<TimewiseCardModel> FilterCardsWithTimeLimit(List<TimewiseCardModel> cardsList, string time, string userDayStartTime)
        {
            List<TimewiseCardModel> filteredCards = new List<TimewiseCardModel>();

            // A null list returns an empty list rather than null.
            if (cardsList != null)
            {
                //This code is to check if cards list will not show any cards due to current time is 30 minute prior to Start of Day Time
                double diff = (DateTime.Parse(userDayStartTime) - DateTime.Now).TotalMinutes;
                // A time-only start string parses onto today's date. If the start is 0 to 30
                // minutes ahead of now, nothing is returned. For example, with a 07:00 start,
                // 06:45 gives diff 15 and an empty list, while 06:15 (diff 45) or 07:10 (diff -10)
                // carry on to filtering.
                if (diff >= 0 && diff <= 30)
                {
                    return filteredCards;
                }

                foreach (TimewiseCardModel model in cardsList)
                {
                    // Keeps entries whose full dateTime is at or before time, in list order. time
                    // is parsed again for each entry with the current culture, and a bad string
                    // throws FormatException.
                    if (model.dateTime <= DateTime.Parse(time))
                    {
                        filteredCards.Add(model);
                    }
                }
            }
            return filteredCards;
        }

        /// <summary>
        /// Filters the cards after respective time.
        /// </summary>
        /// <returns>The cards after time.</returns>
        /// <param name="cardsList">Cards list.</param>
        /// <param name="time">Time.</param>
        public static List<TimewiseCardModel> FilterCardsAfterTime(List<TimewiseCardModel> cardsList, string time)
        {
            List<TimewiseCardModel> filteredCards = new List<TimewiseCardModel>();

            if (cardsList != null)
            {
                foreach (TimewiseCardModel model in cardsList)
                {
                    // The bound is inclusive, so an entry stamped exactly at time appears here and
                    // also in FilterCardsWithTimeLimit for the same time.
                    if (model.dateTime >= DateTime.Parse(time))
                    {
                        filteredCards.Add(model);
                    }
                }
            }
            return filteredCards;
        }

    }
}
