using System;

namespace NorlaTia
{
    /// <summary>
    /// Timewise card type.
    /// This Enum is an identifier of CardsView which is loaded on screen
    /// </summary>
    public enum TimewiseCardType
    {
        MorningGlow,
        Challegne,
        Lesson,
        BigIdea,
        RandomText,
        AskYourself,
        Warmup,
        WarmupBigPoint,
        RandomYesNo,
        Choice1,
        Choice2,
        Choice3,
        RandomOk,
        Quote,
        RandomDayEnd
    }
}
