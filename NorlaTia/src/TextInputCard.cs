/*
 * Card stored in table TextInputDT; its private Answer shadows Card.Answer only inside this class.
 */
using Newtonsoft.Json;
using SQLite;

namespace NorlaTia
{
    [Table("TextInputDT")]
    public class TextInputCard : Card
    {
        //question 3 answer
        private string Answer
        {
            get;
            set;
        }
    }
}
