namespace NorlaTia
{
    /// <summary>
    /// Result of a local database operation; code starts at CODE_FAILURE until set.
    /// </summary>
    public class DBTaskResult
    {
        public int count { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string message { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the "status" is success/lcoal operation successfully executed.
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
    }
}
