/*
 * Maps a color label to one of ten hex color codes by the number inside it. GetBGColor keeps only
 * the label's digit characters, in order, and looks up that digit string. Anything other than "1"
 * to "10" yields an empty string.
 */
namespace NorlaTia
{
    public class CardSolidColorSelector
    {
        /// <summary>
        /// These are ten fixed codes, chosen by number from 1 (this one) up to 10 (Violet).
        /// </summary>
        private const string Red        = "#a9173e";    //Strawberry
        private const string Orange     = "#ff9901";    //Tangerine
        private const string Yellow     = "#ffea05";    //Lemon
        private const string LightGreen = "#a5ff00";    //Lime
        private const string DarkGreen  = "#23ae6b";    //Basil
        private const string LightBlue  = "#49f6ff";    //Cornflower
        private const string TQBlue     = "#0061f2";    //Peacock
        private const string DarkBlue   = "#2a01cc";    //Blueberry
        private const string Purple     = "#c336f2";    //Grape   
        private const string Violet     = "#ff00e4";    //Sparkle


        public static string GetBGColor(string todayColor)
        {
            string selectedColorCode = string.Empty;

            string DigitString = string.Empty;
            // Digits are joined wherever they appear, so "Color10" gives "10" and "a1b0" also
            // gives "10". A null label throws when the loop enumerates it.
            foreach (var digit in todayColor)
            {
                if (char.IsNumber(digit))
                {
                    DigitString += digit;
                }
            }

            // There is no default case. An empty digit string, or one such as "0" or "11", leaves
            // selectedColorCode empty, and that empty string is returned.
            switch (DigitString)
            {
                case "1":
                    selectedColorCode = CardSolidColorSelector.Red;
                    break;
                case "2":
                    selectedColorCode = CardSolidColorSelector.Orange;
                    break;
                case "3":
                    selectedColorCode = CardSolidColorSelector.Yellow;
                    break;
                case "4":
                    selectedColorCode = CardSolidColorSelector.LightGreen;
                    break;
                case "5":
                    selectedColorCode = CardSolidColorSelector.DarkGreen;
                    break;
                case "6":
                    selectedColorCode = CardSolidColorSelector.LightBlue;
                    break;
                case "7":
                    selectedColorCode = CardSolidColorSelector.TQBlue;
                    break;
                case "8":
                    selectedColorCode = CardSolidColorSelector.DarkBlue;
                    break;
                case "9":
                    selectedColorCode = CardSolidColorSelector.Purple;
                    break;
                case "10":
                    selectedColorCode = CardSolidColorSelector.Violet;
                    break;
            }
            return selectedColorCode;
        }
    }
}
