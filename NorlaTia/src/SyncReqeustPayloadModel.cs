/*
 * Builds the body of a sync request: the user ID, the platform, and one entry per rule. Each entry
 * carries the rule's CardID, Date, userStatistics and six response cards taken directly from the
 * rule.
 */
using System.Collections.Generic;
using NorlaTia.Models;

namespace NorlaTia
{
    public class SyncReqeustPayloadModel
    {
        public int UserId { get; set; }
        public string Platform { get; set; }
        public List<UserResponsedCardstPayloadModel> ResponseCardsList { get; set; }

        public SyncReqeustPayloadModel(int userId, List<RulesInfo> list, string platform)
        {
            this.UserId = userId;
            this.Platform = platform;
        
            this.ResponseCardsList = new List<UserResponsedCardstPayloadModel>();

            // Throws if list is null; an empty list gives an empty ResponseCardsList.
            for (int i = 0; i < list.Count; i++)
            {
                // The order is fixed: YesNo, OK, text response, then the insight, perspective and
                // awareness inputs. Null cards are added as null entries, so every entry keeps six
                // slots.
                List<Card> list1 = new List<Card>();
                list1.Add(list[i].RandomYesNo);
                list1.Add(list[i].RandomOK);
                list1.Add(list[i].RandomTextResponse);
                list1.Add(list[i].InsightInput);
                list1.Add(list[i].PerspectiveInput);
                list1.Add(list[i].AwarenessInput);
 
                // The card list and statistics object are the rule's own references, not copies.
                // Later changes to the rule's cards therefore show in the payload.
                UserResponsedCardstPayloadModel model = new UserResponsedCardstPayloadModel(list[i].CardID, list[i].Date, list1, list[i].userStatistics);
                this.ResponseCardsList.Add(model);
            }
        }
    }

    public class UserResponsedCardstPayloadModel
    {
        /// <summary>
        /// Gets or sets the card identifier.
        /// </summary>
        /// <value>The card identifier.</value>
        public int CardId { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        public string Date { get; set; }

        public UserStatistics userStatistics { get; set; }

        /// <summary>
        /// Gets or sets the user responses.
        /// </summary>
        /// <value>The user responses.</value>
        public List<Card> UserResponses { get; set; }

        public UserResponsedCardstPayloadModel(int cardId,string date, List<Card> cardsList, UserStatistics statistics)
        {
            this.CardId = cardId;
            this.Date = date;
            this.UserResponses = cardsList;
            this.userStatistics = statistics;
        }
    }
}
