/*
 * One day's rule record stored through SQLite: the Date, card ID, factor, color, and a
 * screen-1/screen-2 text pair for each card of the day. Members marked Ignore are not stored as
 * columns. TimewiseCardsFactory.GetAllCardsList reads the Random and Input cards from them and
 * creates the three Input cards when null. SyncReqeustPayloadModel sends six of those cards
 * together with userStatistics.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

using SQLite;
using NorlaTia.Models;

namespace NorlaTia
{
    public class RulesInfo
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Not stored in the table; it is carried into each sync payload entry.
        /// </summary>
        [Ignore]
        public UserStatistics userStatistics { get; set; }
        public string Date { get; set; }
        public int CardID { get; set; }
        public string Factor { get; set; }
        public string Color { get; set; }

        /// <summary>
        /// GetAllCardsList copies these text pairs into new display cards. It does not read the
        /// Morning, InputText, YesNo, OK or DayEnd pairs, because those slots use the Random cards
        /// instead.
        /// </summary>
        public string MorningScreen1 { get; set; }
        public string MorningScreen2 { get; set; }
        public string ChallengeScreen1 { get; set; }
        public string ChallengeScreen2 { get; set; }
        public string InputTextScreen1 { get; set; }
        public string InputTextScreen2 { get; set; }
        public string LessonScreen1 { get; set; }
        public string LessonScreen2 { get; set; }
        public string BigIdea1 { get; set; }
        public string BigIdea2 { get; set; }
        public string AskYourselfScreen1 { get; set; }
        public string AskYourselfScreen2 { get; set; }
        public string WarmupScreen1 { get; set; }
        public string IdeaScreen2 { get; set; }
        public string WrapupBigPointScreen1 { get; set; }
        public string WrapupBigPointScreen2 { get; set; }
        public string YesNoScreen1 { get; set; }
        public string YesNoScreen2 { get; set; }
        public string Choice1Screen1 { get; set; }
        public string Choice1Screen2 { get; set; }
        public string Choice2Screen1 { get; set; }
        public string Choice2Screen2 { get; set; }
        public string Choice3Screen1 { get; set; }
        public string Choice3Screen2 { get; set; }
        public string OKScreen1 { get; set; }
        public string OKScreen2 { get; set; }
        public string QuoteScreen1 { get; set; }
        public string QuoteScreen2 { get; set; }
        public string DayEndScreen1 { get; set; }
        public string DayEndScreen2 { get; set; }

        [Ignore]
        public List<Card> RandomCardsList { get; set; }
        /// <summary>
        /// RandomMorningGlow, RandomTextResponse, RandomYesNo, RandomOK and RandomDayEnd must be
        /// non-null before GetAllCardsList runs. That method sets fields on each of them directly.
        /// </summary>
        [Ignore]
        public Card RandomMorningGlow { get; set; }
        [Ignore]
        public Card RandomTextResponse { get; set; }
        [Ignore]
        public Card RandomYesNo { get; set; }
        [Ignore]
        public Card RandomOK { get; set; }
        [Ignore]
        public Card RandomDayEnd { get; set; }
        /// <summary>
        /// GetAllCardsList creates these three from the Choice text pairs when they are null.
        /// Answers entered on them therefore stay on this rule for syncing.
        /// </summary>
        [Ignore]
        public Card InsightInput { get; set; }
        [Ignore]
        public Card PerspectiveInput { get; set; }
        [Ignore]
        public Card AwarenessInput { get; set; }
    }
}
