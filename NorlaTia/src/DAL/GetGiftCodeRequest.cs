/*
 * An ApiBaseRequest that adds no fields of its own.
 */
namespace NorlaTia.DAL
{
    public class GetGiftCodeRequest : ApiBaseRequest
    {
        public GetGiftCodeRequest()
        {
        }
    }
}
