/*
 * Turns a player's game stats into display values. These are a coin badge chosen by total score, a
 * sentence on progress toward the next prize level, and the level reached once a question's score
 * is added. Prize level targets step every 1000 points.
 */
using System;

using Android.App;
using Android.Content;
using NorlaTia.Network;
using NorlaTia.Models;
using NorlaTia.Delegates;
using Android.Widget;
using Android.Support.V7.App;

namespace NorlaTia.Droid.Utils
{
    public class MyBizGameUtils {
        public static void SetCoinImage(GameStats gameStats, ImageView image) {
            // With no stats, or below 100 points, the badge is hidden and no image is set.
            if (gameStats != null && gameStats.total_score >= 100) {
                image.Visibility = Android.Views.ViewStates.Visible;
            } else {
                image.Visibility = Android.Views.ViewStates.Gone;
                return; // we dont need image so return
            }

            // The bands are 100–999 bronze, 1000–1999 gold, 2000–2999 silver, 3000–3999 platinum,
            // and diamond from 4000 up. A score of 2500 shows the silver drawable.
            if (gameStats.total_score >= 100 && gameStats.total_score < 1000) {
                image.SetImageResource(Resource.Drawable.bronze);
            } else if (gameStats.total_score >= 1000 && gameStats.total_score < 2000) {
                image.SetImageResource(Resource.Drawable.gold);
            } else if (gameStats.total_score >= 2000 && gameStats.total_score < 3000) {
                image.SetImageResource(Resource.Drawable.silver);
            } else if (gameStats.total_score >= 3000 && gameStats.total_score < 4000) {
                image.SetImageResource(Resource.Drawable.platinum);
            } else if (gameStats.total_score >= 4000) {
                image.SetImageResource(Resource.Drawable.diamond);
            }
        }


        /// <summary>
        /// Get String that tell current user level e.g you user have got 1000 Biz Bucks as of "mm/dd/yyyy" and have only ${points} to Prize Level {level number}
        /// </summary>
        /// <returns>The user current level desc.</returns>
        /// <param name="gameStats">Game stats.</param>
        public static string GetUserCurrentLevelDesc(GameStats gameStats) {
            // Null stats give an empty string.
            if (gameStats == null) {
                return "";
            }
            int remaining = 0;
            var currLevelInWords = string.Empty;
            // The date comes from the device's current local time.
            string currentDate = DateTime.Now.ToString("MM/dd/yyyy");
            // Each level from 0 to 4 has a target of (level + 1) × 1000. For example, level 1 with
            // 1500 points leaves 500 to go toward level "Two".
            if (gameStats.current_level == 0) {
                remaining = 1000 - gameStats.total_score;
                currLevelInWords = "One";
            } else if (gameStats.current_level == 1) {
                remaining = 2000 - gameStats.total_score;
                currLevelInWords = "Two";
            } else if (gameStats.current_level == 2) {
                remaining = 3000 - gameStats.total_score;
                currLevelInWords = "Three";
            } else if (gameStats.current_level == 3) {
                remaining = 4000 - gameStats.total_score;
                currLevelInWords = "Four";
            } else if (gameStats.current_level == 4) {
                remaining = 5000 - gameStats.total_score;
                currLevelInWords = "Five";
            } else {
                // A level outside 0–4 gets a sentence with no remaining amount.
                return string.Format("You have earned ${0} Biz Bucks as of {1}. Keep it up", gameStats.total_score, currentDate);
            }
            var lastLineText = string.Format("You have earned ${0} Biz Bucks as of {1} and have only ${2} to Prize Level {3}! Keep it up",
                                             gameStats.total_score,
                                             currentDate,
                                             remaining,
                                             currLevelInWords);
            return lastLineText;
        }


        public static int GetUserNextLevel(GameStats gameStats, GameQuestion question) {
            // Missing stats or a missing question give level 0.
            if (gameStats == null || question == null) {
                return 0;
            }
            int score = gameStats.total_score + question.score;
            int nextLevel = 0;
            // Integer division rounds down. For example, 1950 points plus a 100-point question
            // makes 2050, which gives level 2.
            nextLevel = score / 1000; // 1000 ~ 1 level
            return nextLevel;
        }
    }
}
