namespace NorlaTia.DAL
{
    /// <summary>
    /// Base of the replies from the web service.
    /// </summary>
    public class ApiBaseResponse
    {
    }
}
