/*
 * Card kinds are numbered 1 to 6, so no member has the enum default value 0.
 */
namespace NorlaTia
{
    public enum EnumCardType
    {
        MorningGlow = 1,
        OK = 2,
        YesNo=3,
        TextInput=4,
        DayEnd=5,
        TextDisplay=6,
    }
}
