/*
 * Declares two private screen-text properties that no code outside this class can reach.
 */
namespace NorlaTia
{
    public class CardTextInfo
    {      
        private string Screen1Text
        {
            get;
            set;
        }

        private string Screen2Text
        {
            get;
            set;
        }
    }
}
