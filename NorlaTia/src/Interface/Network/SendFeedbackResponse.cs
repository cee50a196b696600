/*
 * Declares an empty class with no members and no explicit base type.
 */
namespace NorlaTia.Interface.Network
{
    public class SendFeedbackResponse
    {
    }
}
