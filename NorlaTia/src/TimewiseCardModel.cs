using System;
using System.Linq;

namespace NorlaTia
{
    /// <summary>
    /// Timewise card model.
    /// This model is used to keep each card record in the Rule list.
    /// One Rule goes through all the steps based upon inputs from AppConfig
    /// </summary>
    public class TimewiseCardModel
    {
        /// <summary>
        /// Gets or sets the card.
        /// </summary>
        /// <value>The card view.</value>
        public Card card { get; set; }  //Wrapper model to hold Card text,its type and its respective UI type and also measures

        /// <summary>
        /// Gets or sets the type of the card.
        /// </summary>
        /// <value>The type of the card.</value>
        public TimewiseCardType cardType { get; set; }

        /// <summary>
        /// Gets or sets the date time.
        /// </summary>
        /// <value>The date time.</value>
        public DateTime dateTime { get; set; }
    }
}
