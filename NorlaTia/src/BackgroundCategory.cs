namespace NorlaTia
{
    /// <summary>
    /// Describes one background image category choice, with its selection flag and a camera image
    /// path.
    /// </summary>
    public class BackgroundCategory
    {
        /// <summary>
        /// Gets or sets the name of the backround image category.
        /// </summary>
        /// <value>The name of the backround image category.</value>
        public string CName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the res ID of the backround image category.
        /// </summary>
        /// <value>The res ID of the backround image category.</value>
        public int ResourceId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BackgroundCategory"/> is selected.
        /// </summary>
        /// <value><c>true</c> if is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the image object of the backround image category.
        /// </summary>
        /// <value>The image of the backround image category.</value>
        public object CImage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the camera image path.
        /// </summary>
        /// <value>The camera image path.</value>
        public string CameraImgPath
        {
            get;
            set;
        } 
    }
}
