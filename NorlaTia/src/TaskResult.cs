using System.Net;

namespace NorlaTia
{
    /// <summary>
    /// Result of a network call; code starts at CODE_FAILURE until set otherwise.
    /// </summary>
    public class TaskResult
    {
        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>The status code.</value>
        public HttpStatusCode statusCode { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string message { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TaskResult"/> status.
        /// </summary>
        /// <value><c>true</c> if status; otherwise, <c>false</c>.</value>
        public bool status { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public object data { get; set; }

        /// <summary>
        /// Gets or sets the code of the operation performed
        /// </summary>
        /// <value>The data.</value>
        public int code = CODE_FAILURE;
        /// <summary>
        /// Static and not readonly, so any code can change these values for every caller.
        /// </summary>
        public static int CODE_FAILURE = 1;
        public static int CODE_SUCCESS = 2;
        public static int CODE_INVALID_KEY = 3;
        public static int CODE_NO_INTERNET_CONNECTION = 4;
        public static string MSG_NO_INTERNET_CONNECTION = "No internet connection";
    }
}
