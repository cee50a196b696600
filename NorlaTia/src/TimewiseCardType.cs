using System;

namespace NorlaTia
{
    /// <summary>
    /// Timewise card type.
    /// This Enum is an identifier of CardsView which is loaded on screen
    /// The numbers are explicit, so reordering the members keeps stored or sent values the same.
    /// </summary>
    public enum TimewiseCardType
    {
        MorningGlow = 1,
        Challegne = 2,
        Lesson = 3,
        BigIdea = 4,
        RandomText = 5,
        AskYourself = 6,
        Warmup = 7,
        WarmupBigPoint = 8,
        RandomYesNo = 9,
        Choice1 = 10,
        Choice2 = 11,
        Choice3 = 12,
        RandomOk = 13,
        Quote = 14,
        RandomDayEnd = 15
    }
}
