/*
 * Card stored in table OKTextDT; its private Answer shadows Card.Answer only inside this class.
 */
using Newtonsoft.Json;
using SQLite;

namespace NorlaTia
{
    [Table("OKTextDT")]
    public class OKCard : Card
    {
        //question 2 answer
        private string Answer
        {
            get;
            set;
        }
    }
}
