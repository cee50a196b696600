/*
 * Adds no fields to ApiBaseRequest; its type alone sets it apart.
 */
namespace NorlaTia.DAL
{
    public class GirlHeartsRequest : ApiBaseRequest
    {
        public GirlHeartsRequest()
        {
        }
    }
}
