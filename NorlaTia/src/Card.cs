/*
 * Base SQLite record for one card: an auto-incremented Id, two screen texts, a type, flags, and an
 * Answer that starts empty rather than null.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using SQLite;

namespace NorlaTia
{
    public class Card
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; } //Id represents card ID 

        public string Screen1Text { get; set; }
        public string Screen2Text { get; set; }
        public bool IsAlreadySelected { get; set; }
        public EnumCardType CardType { get; set; }
        public bool IsVideoPlayerEnabled { get; set; }
        [DefaultValue("")]
        public string Answer { get; set; } = string.Empty;

    }
}
