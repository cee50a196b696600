/*
 * Carries a feedback subject and message as an ApiBaseRequest, both set through the constructor.
 */
namespace NorlaTia.DAL
{
    public class FeedbackRequest : ApiBaseRequest
    {
        public FeedbackRequest(string fri_subject, string fri_message)
        {
            this.fri_subject = fri_subject;
            this.fri_message = fri_message;
        }

        public string fri_subject { get; set; }
        public string fri_message { get; set; }
    }
}
