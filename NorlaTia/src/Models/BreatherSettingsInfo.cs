/*
 * Holds the breather settings. The constructor fills only the hourly time, the per-session time,
 * the selected phrase and the started flag. PersonalPhrase stays null and IsDisabled and
 * IsPersonalPhrase stay false until they are set.
 */
namespace NorlaTia.Models
{
    public class BreatherSettingsInfo
    {
        public int TimePerHour { get; set; }

        public int TimePerSession { get; set; }

        public string SelectedPhrase { get; set; }

        public string PersonalPhrase { get; set; }

        public bool IsStarted { get; set; }

        public bool IsDisabled { get; set; }

        public bool IsPersonalPhrase { get; set; }

        public BreatherSettingsInfo(int timePerHour, int timePerSession, string selectedPhrase, bool isStarted)
        {
            this.TimePerHour = timePerHour;
            this.TimePerSession = timePerSession;
            this.SelectedPhrase = selectedPhrase;
            this.IsStarted = isStarted;
        }
    }
}
