/*
 * Carries a request outcome: status and statusCode from the response or the failure path, a
 * message, and the body in data. code starts as CODE_FAILURE, and ConnectionManager never changes
 * it.
 */
using System.Net;

namespace NorlaTia.Network
{
    public class TaskResult
    {
        public static int CODE_FAILURE = 1;
        public static int CODE_SUCCESS = 2;
        public static int CODE_INVALID_KEY = 3;
        public static int CODE_NO_INTERNET_CONNECTION = 4;

        public static string MSG_NO_INTERNET_CONNECTION = "No internet connection";

        public HttpStatusCode statusCode { get; set; }

        public string message { get; set; }

        public bool status { get; set; }

        public object data { get; set; }

        public int code = CODE_FAILURE;
    }
}
