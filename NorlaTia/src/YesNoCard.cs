/*
 * Card stored in table YesNoTextDT; its private bool Answer shadows Card.Answer only inside this
 * class.
 */
using Newtonsoft.Json;
using SQLite;


namespace NorlaTia
{
    [Table("YesNoTextDT")]
    public class YesNoCard : Card
    {
        //question 1 answer
        private bool Answer
        {
            get;
            set;
        }

    }
}
