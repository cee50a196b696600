/*
 * Maps Card to the MorningGlowDT table; MorningGlowDT itself is an empty class.
 */
using Newtonsoft.Json;

using SQLite;

namespace NorlaTia
{
    [Table("MorningGlowDT")]
    public class MorningCard : Card
    {
    }

    public class MorningGlowDT
    {
    }
}
