/*
 * Shows the review card after an answer: the category title, the question, the correct answer and
 * the user's choice. For a wrong multiple-choice answer it also shows the text of the picked
 * option, and it shows the user's total when stats are loaded. selectedCategory and
 * selectedQuestion must be set before the view is created, and the question must already carry the
 * answer fields written on submit. The Next button asks the parent GamePlayCardsFragment to load
 * the result fragment.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Graphics;
using Android.Content;

namespace NorlaTia.Droid.Fragments.GameFragments
{
	using System;
	using AppContext = NorlaTia.Droid.AppContext;
	using System.Linq;
	using System.Text;
	using NorlaTia.Models;
    using Android.Text;
    using NorlaTia.Droid.Utils;

    public class ResponseReviewFragment : BaseFragment
    {
        private View parentView;

		#region Serializable members
		public GameCategory selectedCategory { get; set; }
		public GameQuestion selectedQuestion { get; set; }
		#endregion

		public override void OnCreate(Bundle savedInstanceState)
        {
			base.OnCreate(savedInstanceState);
        }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            parentView = inflater.Inflate(Resource.Layout.game_answer_review, container, false);
			initViews();
	        return parentView;
        }

		private void initViews()
        {
			LinearLayout ll = parentView.FindViewById<LinearLayout>(Resource.Id.parent_container);
			// This uses the same background choice as the question card: the inherited bitmap when
			// nested, or the personal image only for a category whose name contains "Personal".
			if (ParentFragment != null)
				SetParentContainerBG(Activity, ll, PersonalCatgBitmap);
			else
			{
				Bitmap persCatgBitmap = null;
				if (AppContext.selectedBgCategory != null && AppContext.selectedBgCategory.CName.Contains("Personal"))
					persCatgBitmap = BitmapHelper.GetPersonalCatgImage(Activity.ApplicationContext);
				SetParentContainerBG(Activity.ApplicationContext, ll, persCatgBitmap);
			}

            TextView tvCategory = parentView.FindViewById<TextView>(Resource.Id.tv_category);
            TextView tvQuestion = parentView.FindViewById<TextView>(Resource.Id.tv_question);
			TextView tvCorrectAnswer = parentView.FindViewById<TextView>(Resource.Id.tv_correct_answer);
			TextView tvUserAnswer = parentView.FindViewById<TextView>(Resource.Id.tv_user_choice);
			TextView tvResult = parentView.FindViewById<TextView>(Resource.Id.tv_result);
            TextView tvUserAnsweredTxt = parentView.FindViewById<TextView>(Resource.Id.tv_user_ans);

			ImageView ivCoinImage = parentView.FindViewById<ImageView>(Resource.Id.iv_game_coin);
            TextView tvCoinBalance = parentView.FindViewById<TextView>(Resource.Id.tv_user_balance);
            
            tvCategory.Text = selectedCategory.gcc_title;

            // The question text is inserted into HTML before FromHtml runs, so any markup inside
            // it is rendered as well.
            String qHeader = @"<b>Q:</b> " + selectedQuestion.gc_question;
            tvQuestion.SetText(Android.Text.Html.FromHtml(qHeader), TextView.BufferType.Spannable);

            String answerHeader = "<b>A</b>: " + selectedQuestion.GetQuestionCorrectAnswerText();
            // The correct answer, labelled with a bold A, is written into the tv_user_choice view.
            tvUserAnswer.SetText(Android.Text.Html.FromHtml(answerHeader), TextView.BufferType.Spannable);

            // The user's chosen option is always shown in quotes, whether the answer was right or
            // wrong.
            tvResult.Text = this.GetString(Resource.String.txt_your_choice) + " \"" + selectedQuestion.GetUserSelectedOption() + "\"";
            // The extra line appears only for an MCQ answered wrongly; for TF or correct answers
            // it keeps the layout's visibility.
            if (selectedQuestion.gc_type.Equals(NorlaTia.Models.QuestionType.MCQ.ToString()) && selectedQuestion.is_correct != 1)
            {
                tvUserAnsweredTxt.Visibility = ViewStates.Visible;
                tvUserAnsweredTxt.Text = selectedQuestion.GetUserSelectedAnswer();
            }

            Button btnSubmit = parentView.FindViewById<Button>(Resource.Id.btn_next);
			// ParentFragment must be a GamePlayCardsFragment, or this cast fails when the button
			// is tapped.
			btnSubmit.Click += (object sender, EventArgs e) =>
			{
				((GamePlayCardsFragment)ParentFragment).LoadResultFragment();
			};

            //show user score
            if (AppContext.UserGameStats != null)
            {
                tvCoinBalance.Visibility = ViewStates.Visible;
                // The total already includes this answer, because the question card runs
                // UpdateUserScore before asking the parent to load this review.
                tvCoinBalance.Text = "You have earned $" + AppContext.UserGameStats.total_score + " Biz Bucks";
                MyBizGameUtils.SetCoinImage(AppContext.UserGameStats, ivCoinImage);
            }
        }

		/// <summary>
		/// Like the question card's listener, it passes its message and TextView to updateText on
		/// every layout pass.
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
				frag.updateText(message, tv);
			}

		}

    }
}
