// Stand-ins for the TestFairy and Firebase packages' start-up calls: plain no-ops that say so.
using System;
using Android.Content;

namespace Com.Testfairy
{
    public static class TestFairy
    {
        public static void Begin(Context context, string appToken)
        {
            Console.WriteLine("TestFairy stand-in: Begin does nothing");
        }
    }
}

namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp InitializeApp(Context context)
        {
            Console.WriteLine("Firebase stand-in: InitializeApp does nothing");
            return null;
        }
    }
}
