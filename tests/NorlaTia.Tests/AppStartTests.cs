using System;
using System.IO;
using NorlaTia.Droid;
using Xunit;

namespace NorlaTia.Tests
{
    /// <summary>
    /// The app started as the phone starts it (stubs/Device), against the service stand-in.
    /// </summary>
    public class AppStartTests
    {
        public static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "norlatia-" + Guid.NewGuid().ToString("N"));

        static string SavedTodayRule() => new UserDataHandler().getStringValue(LocalConstants.TodayRuleKey);

        [Fact]
        public void NewInstallShowsTheLoginScreenAndCreatesTheDatabase()
        {
            var device = Device.Device.Boot(NewDataFolder());

            Assert.IsType<LoginActivity>(device.TopActivity);
            Assert.Contains("btn_Login", device.Screen());
            Assert.True(device.WaitFor(() => File.Exists(Path.Combine(device.DataFolder, AppConstants.APPDB))));
            Assert.Empty(device.Errors);
        }

        [Fact]
        public void SavedUserOpensMainActivityOnProfileOrOnMyDayWhenTodaysRuleIsLoaded()
        {
            var user = TestService.NewUser();
            string folder = NewDataFolder();
            var device = Device.Device.Boot(folder);
            device.Do("type edt_Logemail " + user.Email);
            device.Do("type edt_Logpassword secret");
            device.Do("tap btn_Login");
            Assert.True(device.WaitFor(() => device.TopActivity is MainActivity && !string.IsNullOrEmpty(SavedTodayRule())));

            // Today's rule not loaded yet: the Profile tab, and the rule is loaded meanwhile.
            new UserDataHandler().saveStringValue(LocalConstants.TodayRuleKey, "");
            device = Device.Device.Boot(folder);
            Assert.IsType<MainActivity>(device.TopActivity);
            Assert.Contains("tvProfileEmail", device.Screen());
            Assert.True(device.WaitFor(() => !string.IsNullOrEmpty(SavedTodayRule())));

            device = Device.Device.Boot(folder);
            Assert.IsType<MainActivity>(device.TopActivity);
            Assert.Contains("txt_done", device.Screen()); // the My Day tab, whose cards may not be due yet
            Assert.Empty(device.Errors);
        }
    }
}
