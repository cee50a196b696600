/*
 * An ApiBaseResponse extended with one string field, fri_id.
 */
namespace NorlaTia.DAL
{
    public class FeedbackResponse:ApiBaseResponse
    {
        public string fri_id { get; set; }
    }
}
