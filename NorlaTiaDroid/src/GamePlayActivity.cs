using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Newtonsoft.Json;
using NorlaTia.Models;
using NorlaTia.Utils;

namespace NorlaTia.Droid
{
    /// <summary>
    /// Plays the MyBiz game of the category in the "category" extra, one question at a time.
    /// </summary>
    [Activity(Icon = "@mipmap/icon", Label = "GamePlayActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class GamePlayActivity : BaseActivity
    {
        const string TAG_GamePlayFragment = "GamePlayCardsFragment";

        /// <summary>
        /// Set by the question screen when the last answer lifted the player to a new level.
        /// </summary>
        public static bool IsNextLevelReached;

        GameCategory selectedGameCategory;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_game_play);
            SetupStatusBar();
            LoadSponsorLogo();

            selectedGameCategory = JsonConvert.DeserializeObject<GameCategory>(Intent.GetStringExtra("category"));
            LoadGamePlayFragment(false, false);
        }

        void LoadGamePlayFragment(bool isReplay, bool isRandomPlay)
        {
            var fragment = new GamePlayCardsFragment();
            fragment.selectedGameCategory = selectedGameCategory;
            fragment.IsReplay = isReplay;
            fragment.IsRandomPlay = isRandomPlay;

            var transaction = SupportFragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.container, fragment, TAG_GamePlayFragment);
            transaction.Commit();
        }

        /// <summary>
        /// The next question of the same category; the activity closes when none is left.
        /// </summary>
        public void PlayNextQuestion()
        {
            LoadGamePlayFragment(true, false);
        }

        /// <summary>
        /// A question of a category picked at random from the stored list.
        /// </summary>
        public void PlayRandomGame()
        {
            string json = AppContext.userDataHandler.getStringValue(AppConstants.GAME_CATEGORY_LIST_KEY);
            GameCategory category = GameUtils.GetRandomGame(string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<List<GameCategory>>(json));
            if (category != null)
            {
                selectedGameCategory = category;
                LoadGamePlayFragment(true, true);
            }
        }
    }
}
