/*
 * Stores and reads single values in the app's private shared preferences file named by AppName.
 * Each call opens the preferences anew, and writes use Commit, which completes the write before
 * returning. Reads return a fixed default when the key is absent.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace NorlaTia.Droid
{
    public class UserDataHandler
    {
        /// <summary>
        /// Every method uses this file name, so all values share one preferences store.
        /// </summary>
        static String AppName = "NORLATIA";

        public void saveStringValue(String key, string value)
        {
            ISharedPreferences sharedPref = Application.Context.GetSharedPreferences(AppName, FileCreationMode.Private);
            ISharedPreferencesEditor editor = sharedPref.Edit();
            // Android treats putting a null string as removing the key, which is how callers clear
            // BackgroundKey.
            editor.PutString(key, value);
            editor.Commit();
        }

        public string getStringValue(String key)
        {
            ISharedPreferences sharedPref = Application.Context.GetSharedPreferences(AppName, FileCreationMode.Private);
            // An absent key gives null.
            String str = sharedPref.GetString(key, null);
            return str;
        }

        public void saveIntValue(String key, int value)
        {
            ISharedPreferences sharedPref = Application.Context.GetSharedPreferences(AppName, FileCreationMode.Private);
            ISharedPreferencesEditor editor = sharedPref.Edit();
            editor.PutInt(key, value);
            editor.Commit();
        }

        public int getIntValue(String key)
        {
            ISharedPreferences sharedPref = Application.Context.GetSharedPreferences(AppName, FileCreationMode.Private);
            // An absent key gives -1, so a stored -1 cannot be told apart from no value.
            int num = sharedPref.GetInt(key, -1);
            return num;
        }

        public void saveBoolValue(String key, bool value)
        {
            ISharedPreferences sharedPref = Application.Context.GetSharedPreferences(AppName, FileCreationMode.Private);
            ISharedPreferencesEditor editor = sharedPref.Edit();
            editor.PutBoolean(key, value);
            editor.Commit();
        }

        public bool getBoolValue(string key)
        {
            ISharedPreferences sharedPref = Application.Context.GetSharedPreferences(AppName, FileCreationMode.Private);
            Boolean isTrue = sharedPref.GetBoolean(key, false);
            return isTrue;
        }

        /// <summary>
        /// Same as getBoolValue, except an absent key reads as true.
        /// </summary>
        public bool getBoolDefaultTrueValue(string key)
        {
            ISharedPreferences sharedPref = Application.Context.GetSharedPreferences(AppName, FileCreationMode.Private);
            Boolean isTrue = sharedPref.GetBoolean(key, true);
            return isTrue;
        }


    }
}
