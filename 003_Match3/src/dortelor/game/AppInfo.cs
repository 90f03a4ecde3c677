namespace dortelor.game
{
    public static class AppInfo
    {
        public const string COMPANY_NAME = "Example Games, Inc.";
        public const string LONG_GAME_NAME = "Puzzle Hospital";
        public const string ICON_NAME = "Puzzle Hospital";
        public const string SHORT_GAME_NAME = "puzzlehospital";
        public const string VERSION_NUMBER = "0.1.1";

        public const string BUNDLE_IDENTIFIER_AMAZON = "com.examplegames.amazon.puzzlehospital";
        public const string BUNDLE_IDENTIFIER_GOOGLE = "com.examplegames.android.free.puzzlehospital";
        public const string BUNDLE_IDENTIFIER_IOS = "com.examplegames.ios.puzzlehospital";
        public const string BUNDLE_IDENTIFIER_UNITY = "com.examplegames.unity.puzzlehospital";

        // DO NOT EDIT THIS
        public const string BUNDLE_IDENTIFIER = "com.examplegames.android.free.puzzlehospital";

        public static string GetAppRatingURL()
        {
            return "https://play.google.com/store/apps/details?id=com.examplegames.android.free.puzzlehospital";
        }

        public static string[] EnabledLanguages = { "English" };
        public static string[] AsianLanguages = { "Japanese", "Korean", "Russian", "Chinese_Simplified", "Chinese_Traditional" };
    }
}
