/*
 * Builds the result card for one answered question from selectedQuestion and the stats held in
 * AppContext, and wires the follow-up buttons. Next question and random game call back into
 * GamePlayActivity, and done closes it. Quick strat posts the question's fkc_id to the service,
 * and this fragment receives the reply. selectedQuestion must be set before the view is created.
 */
using System.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using NorlaTia.Delegates;
using NorlaTia.Droid.Utils;
using NorlaTia.Models;
using NorlaTia.Network;
using Plugin.Connectivity;

namespace NorlaTia.Droid.Fragments.GameFragments
{
    /// <summary>
    /// The outcome of an answered question: right or wrong, the points, the balance and level,
    /// and the ways on (quick strat, next question, random game, done).
    /// </summary>
    public class GameResultFragment : BaseFragment, IFunctionPostService
    {
        View parentView;
        public GameCategory selectedCategory { get; set; }
        public GameQuestion selectedQuestion { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            parentView = inflater.Inflate(Resource.Layout.game_result, container, false);
            initViews();
            return parentView;
        }

        void initViews()
        {
            SetParentContainerBG(Activity, parentView.FindViewById<LinearLayout>(Resource.Id.parent_container), PersonalCatgBitmap);
            // Only an is_correct of 1 counts as right. For a score of 5 the points read "+$5 Biz
            // Bucks", and any other is_correct value gives "-$5 Biz Bucks".
            bool isCorrect = selectedQuestion.is_correct == 1;
            parentView.FindViewById<TextView>(Resource.Id.tv_result).Text = isCorrect ? "Correct!" : "Sorry, that is not the right answer.";
            parentView.FindViewById<TextView>(Resource.Id.tv_points).Text = (isCorrect ? "+$" : "-$") + selectedQuestion.score + " Biz Bucks";

            GameStats gameStats = AppContext.UserGameStats;
            // With no stats loaded, the balance, level and coin views keep their layout defaults.
            // The level-up line appears only when GamePlayActivity.IsNextLevelReached is set, and
            // it uses the level from the same stats.
            if (gameStats != null)
            {
                parentView.FindViewById<TextView>(Resource.Id.tv_user_balance).Text = "You have earned $" + gameStats.total_score + " Biz Bucks";
                parentView.FindViewById<TextView>(Resource.Id.tv_level_desc).Text = MyBizGameUtils.GetUserCurrentLevelDesc(gameStats);
                MyBizGameUtils.SetCoinImage(gameStats, parentView.FindViewById<ImageView>(Resource.Id.iv_game_coin));
                if (GamePlayActivity.IsNextLevelReached)
                {
                    TextView tvLevelUp = parentView.FindViewById<TextView>(Resource.Id.tv_level_up);
                    tvLevelUp.Visibility = ViewStates.Visible;
                    tvLevelUp.Text = "Congratulations! You have reached Prize Level " + gameStats.current_level + "!";
                }
            }

            Button btnQuickStrat = parentView.FindViewById<Button>(Resource.Id.btn_quick_strat);
            // The quick strat button is shown only for questions that have an fkc_id. A tap while
            // offline shows a toast and sends nothing.
            if (!string.IsNullOrEmpty(selectedQuestion.fkc_id))
            {
                btnQuickStrat.Visibility = ViewStates.Visible;
                btnQuickStrat.Click += delegate
                {
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        Toast.MakeText(Activity, GetString(Resource.String.network_unavailable), ToastLength.Long).Show();
                        return;
                    }
                    GameLiveDataService.PostQuickStrat(this, selectedQuestion.fkc_id);
                };
            }
            parentView.FindViewById<Button>(Resource.Id.btn_next_question).Click += delegate { ((GamePlayActivity)Activity).PlayNextQuestion(); };
            parentView.FindViewById<Button>(Resource.Id.btn_random_game).Click += delegate { ((GamePlayActivity)Activity).PlayRandomGame(); };
            parentView.FindViewById<Button>(Resource.Id.btn_done).Click += delegate { Activity.Finish(); };
        }

        public void UpdateResultAfterPostingQuickStrat(PostFunctionResponseModel obj, HttpStatusCode statusCode, string message)
        {
            // A non-empty message from the service replaces the local text; otherwise a null reply
            // counts as failure. The toast is posted to the UI thread because the reply may arrive
            // on another thread.
            string text = obj != null ? "Added to my quick strat." : "Unable to add to my quick strat.";
            Activity.RunOnUiThread(() => Toast.MakeText(Activity, string.IsNullOrEmpty(message) ? text : message, ToastLength.Long).Show());
        }
    }
}
