namespace NorlaTia.DAL
{
    /// <summary>
    /// Base of the requests sent to the web service.
    /// </summary>
    public class ApiBaseRequest
    {
    }
}
