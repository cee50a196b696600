/*
 * Names each kind of remote API call the app makes, from card and candidate lookups to
 * registration.
 */
namespace NorlaTia.DAL
{
    public enum EnumAPIType
    {
        GetCardList,
        GetCandidates,
        VoteCandidate,
        GetGirlProfile,
        SendToken,
        GetMovie,
        MarkVideoSeen,
        FatilVideoList,
        GetDateInfo,
        SendFeedBack,
        GetGameQuestions,
        GetQuestionDetail,
        GetGiftCode,
        GetTrophiesList,
        GetTrophy,
        GetGirlHearts,
        AddHeartUser,
        ResetGCCUsers,
        GetGirlConvos,
        ResendEmail,
        CheckEmailVerified,
        GetGCCMessages,
        GetUnreadConvosCount,
        /// <summary>
        /// Default is not first, so it is 23; a zero or default(EnumAPIType) value is GetCardList,
        /// and inserting members shifts all later values.
        /// </summary>
        Default,
        GetRegisterInfo,
        Register
    }
}
