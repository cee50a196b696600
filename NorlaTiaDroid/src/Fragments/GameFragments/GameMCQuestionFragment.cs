/*
 * Shows one multiple-choice or true/false question card, lets the user pick an option and submit
 * it, then records the outcome. initViews fills the card from selectedQuestion and
 * selectedGameCategory, so both must be set before the view is created. Submit runs
 * SaveGameResponse. It validates the pick, writes the answer fields onto the question, updates the
 * shared AppContext.UserGameStats and starts an asynchronous database update. It then hands the
 * same question object to the parent GamePlayCardsFragment for upload and for the review screen.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Graphics;
using System.IO;

namespace NorlaTia.Droid.Fragments.GameFragments
{
	using SQLite;

	using System;
	using AppContext = NorlaTia.Droid.AppContext;
	using System.Linq;
	using NorlaTia.Droid.Utils;
	using NorlaTia.Models;
	using static Android.Graphics.Paint;

    using Android.Text;

    public class GameMCQuestionFragment : BaseFragment
    {
        private View parentView;
        private RadioGroup rgOptions;
		/// <summary>
		/// initViews reads the text, type and options from this object, and IsInputValidated writes
		/// the user's answer back onto it; that same instance is then saved, uploaded and reviewed.
		/// </summary>
		public GameQuestion selectedQuestion { get; set; }
		/// <summary>
		/// gcc_score is both the worth shown on the card and the amount added or subtracted from
		/// the user's total.
		/// </summary>
		public GameCategory selectedGameCategory { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
			base.OnCreate(savedInstanceState);
        }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
			parentView = inflater.Inflate(Resource.Layout.game_mc_question, container, false);
			initViews();
	        return parentView;
        }

		private void initViews()
        {
			LinearLayout ll = parentView.FindViewById<LinearLayout>(Resource.Id.parent_container);
			rgOptions = parentView.FindViewById<RadioGroup>(Resource.Id.rg_options);

			// When nested in a parent fragment it uses the inherited PersonalCatgBitmap;
			// standalone, it loads the personal image only if the selected background category
			// name contains "Personal", and otherwise passes null.
			if (ParentFragment != null)
				SetParentContainerBG(Activity, ll, PersonalCatgBitmap);
			else
			{
				Bitmap persCatgBitmap = null;
				if (AppContext.selectedBgCategory != null && AppContext.selectedBgCategory.CName.Contains("Personal"))
					persCatgBitmap = BitmapHelper.GetPersonalCatgImage(Activity.ApplicationContext);
				SetParentContainerBG(Activity.ApplicationContext, ll, persCatgBitmap);
			}

			TextView tvQuestion = parentView.FindViewById<TextView>(Resource.Id.tv_question);
			SetCardTextWithProperties(tvQuestion, selectedQuestion.gc_question);

            TextView tvAnswerScore = parentView.FindViewById<TextView>(Resource.Id.tv_answer_score);
            tvAnswerScore.Text = "Answer Worth $" + this.selectedGameCategory.gcc_score + " Biz Bucks!";

			// TF questions reuse the first two buttons as True and False and hide the third, which
			// is why IsInputValidated maps those buttons to "t" and "f".
			if (selectedQuestion.gc_type.Equals(QuestionType.TF.ToString()))
			{
                ((RadioButton)rgOptions.GetChildAt(0)).Text = "True";
				((RadioButton)rgOptions.GetChildAt(1)).Text = "False";
				rgOptions.GetChildAt(2).Visibility = ViewStates.Gone;
			}
			else
			{
				((RadioButton)rgOptions.GetChildAt(0)).Text = selectedQuestion.gc_a;
				((RadioButton)rgOptions.GetChildAt(1)).Text = selectedQuestion.gc_b;
				((RadioButton)rgOptions.GetChildAt(2)).Text = selectedQuestion.gc_c;
			}

			Button btnSubmit = parentView.FindViewById<Button>(Resource.Id.btn_submit);
			btnSubmit.Click += (object send, EventArgs e) =>
			{
				this.SaveGameResponse();
			};

			ImageView ivSponser = parentView.FindViewById<ImageView>(Resource.Id.iv_sponser);
			// The hosting activity must be a BaseActivity, or this cast throws
			// InvalidCastException.
			SetSponserLogo(ivSponser, ((BaseActivity)Activity).SponsorImage);

			//show user Total coins
			if (AppContext.UserGameStats != null)
			{
				// These views appear only when stats are loaded; otherwise they keep the
				// visibility the layout gives them.
				TextView tvLevelDesc = parentView.FindViewById<TextView>(Resource.Id.tv_level_desc);
				ImageView ivCoinImage = parentView.FindViewById<ImageView>(Resource.Id.iv_game_coin);
				tvLevelDesc.Visibility = ViewStates.Visible;
				ivCoinImage.Visibility = ViewStates.Visible;

				tvLevelDesc.Text = MyBizGameUtils.GetUserCurrentLevelDesc(AppContext.UserGameStats);
				MyBizGameUtils.SetCoinImage(AppContext.UserGameStats, ivCoinImage);
			}
        }

		private void SaveGameResponse()
		{
			// The order matters: validation sets is_correct and score before UpdateUserScore reads
			// is_correct and before the question is saved and uploaded.
			if (this.IsInputValidated())
			{
                UpdateUserScore();
				// The database update is started but not awaited, so the parent calls below run
				// without waiting for it. Submitting also requires ParentFragment to be a
				// GamePlayCardsFragment, or the casts below fail.
				this.MarkQuestionAsAnsweredInDB(this.selectedQuestion);
                ((GamePlayCardsFragment)ParentFragment).UploadGameResponses(this.selectedQuestion);
				((GamePlayCardsFragment)ParentFragment).LoadResponseReviewFragment(this.selectedQuestion);
			}
		}

		private bool IsInputValidated()
        {
			// An empty string stands for "nothing selected"; with no button checked,
			// CheckedRadioButtonId is -1 and matches no case.
			String answer = string.Empty;
			switch (rgOptions.CheckedRadioButtonId)
			{
				case Resource.Id.rb_a:
				// For an MCQ the first button gives "a"; for any other type it gives "t", so True
				// on a TF card yields "t".
				answer = selectedQuestion.gc_type.Equals(NorlaTia.Models.QuestionType.MCQ.ToString())?"a":"t";
				break;
				case Resource.Id.rb_b:
                answer = selectedQuestion.gc_type.Equals(NorlaTia.Models.QuestionType.MCQ.ToString()) ? "b" : "f";
				break;
				// Only reachable when the third button is visible, which initViews hides for the
				// TF (true/false) type.
				case Resource.Id.rb_third:
                answer = "c";
				break;
			}
			if (String.IsNullOrEmpty(answer))
			{
				Toast.MakeText(this.Activity, "Please select some option to submit your response.", ToastLength.Long).Show();
				return false;
			}

            selectedQuestion.isAnswered = true;
			// This is an exact, case-sensitive comparison: a gc_answer of "A" would not match "a".
			selectedQuestion.is_correct = this.selectedQuestion.gc_answer.Equals(answer)? 1 : 0;
			selectedQuestion.user_answer = answer;
			// The category worth is recorded whether or not the answer is right.
			selectedQuestion.score = this.selectedGameCategory.gcc_score;
			// The time is the device's local time, in month/day/year form with a 24-hour clock.
			selectedQuestion.answer_date = DateTime.Now.ToString("MM/dd/yyyy HH:mm");
			return true;
        }

        private void UpdateUserScore()
        {
            if (AppContext.UserGameStats == null)
                return;

			// GetUserNextLevel adds the question's score itself, so it is asked before the balance changes, for a right answer.
			int newLevel = selectedQuestion.is_correct == 1 ? MyBizGameUtils.GetUserNextLevel(AppContext.UserGameStats, this.selectedQuestion) : 0;
            if (selectedQuestion.is_correct == 1)
            {
                // A right answer adds the category worth, so a total of 40 with a worth of 10
                // becomes 50.
                AppContext.UserGameStats.total_score = AppContext.UserGameStats.total_score + this.selectedGameCategory.gcc_score;
				AppContext.UserGameStats.total_correct_answers_questions++;
            }else
            {
                // A wrong answer subtracts the worth but is clamped at zero, so a total of 5 with
                // a worth of 10 goes to -5 and then to 0.
                AppContext.UserGameStats.total_score = AppContext.UserGameStats.total_score - this.selectedGameCategory.gcc_score;
				if (AppContext.UserGameStats.total_score < 0)
				   AppContext.UserGameStats.total_score = 0;
            }
			// This counts every submitted answer, right or wrong.
			AppContext.UserGameStats.total_answers_questions++;

			//Check for level uppgrade
			// The level only rises, never falls; the flag is reset on every answer so a stale true
			// from an earlier question is not reused.
			if (newLevel > AppContext.UserGameStats.current_level)
			{
				// The flag is static on GamePlayActivity, so it is shared beyond this fragment
				// instance.
				GamePlayActivity.IsNextLevelReached = true;
				AppContext.UserGameStats.current_level = newLevel;
			}
            else
            {
                GamePlayActivity.IsNextLevelReached = false;
            }
				
        }

		private void MarkQuestionAsAnsweredInDB(GameQuestion question)
        {
            // The database file sits in the Personal special folder. If the file is absent,
            // nothing is updated and no message is shown.
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string dataBasePath = System.IO.Path.Combine(documentsPath, AppConstants.APPDB);

            if (File.Exists(dataBasePath))
            {
                try
                {
                    // A new connection is opened on every call.
                    SQLiteAsyncConnection dataBase = new SQLiteAsyncConnection(dataBasePath);

                    //Update the question with some new values
					AppContext.gameDBManager.MarkQuestionAsAnswered(dataBase, question).ContinueWith(task =>
                    {
						// A failed update is told as the catch below tells it.
						if (task.IsFaulted)
						{
							Activity.RunOnUiThread(() => Toast.MakeText(Activity, "Record not updated.", ToastLength.Long).Show());
							return;
						}
						var records = task.Result;
                        // records is the number of rows updated; zero shows no message.
                        if (records > 0)
						   Activity.RunOnUiThread(() => Toast.MakeText(Activity, "Record updated.", ToastLength.Long).Show());
                    });

                }
                catch (SQLiteException)
                {
					// This catches only exceptions thrown synchronously while the connection is
					// created or the call starts; failures inside the task take the IsFaulted
					// branch.
					Toast.MakeText(Activity, "Record not updated.", ToastLength.Long).Show();
                }
            }
        }

		private bool IsSelectedAnswerCorrect(GameQuestion question, String answer)
        {
			if (question.gc_answer.Equals(answer))
				return true;

			return false;
        }

		/// <summary>
		/// A global-layout listener that passes a fixed message and TextView to the fragment's
		/// updateText.
		/// </summary>
		public class MyLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
		{
			private TextView tv;
			private String message;
			private BaseFragment frag;

			public MyLayoutListener(TextView textView, Android.App.Activity context, String msg, BaseFragment frg)
			{
				tv = textView;
				message = msg;
				frag = frg;
			}

			public void OnGlobalLayout()
			{
				// This runs on every global layout pass of the observed tree, not once.
				frag.updateText(message, tv);
			}

		}
	}
}
