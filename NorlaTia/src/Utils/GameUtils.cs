/*
 * Picks a random game category from a list and builds a progress sentence from answered
 * categories. A null or empty list gives null or an empty string respectively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaTia.Models;

namespace NorlaTia.Utils
{
    public class GameUtils
    {
        public static GameCategory GetRandomGame(List<GameCategory> list)
        {
            if (list == null || list.Count == 0)
                return null;

            var rnd = new System.Random();
            // Next(count) yields 0 to count-1, so every index can be chosen.
            int random = rnd.Next(list.Count);
            return list[random];
        }

        public static string GetAnsweredQuestionsCountDesc(List<AnsweredCategory> answeredGameList)
        {
            if (answeredGameList == null || answeredGameList.Count == 0)
                return string.Empty;

            int gameCount = answeredGameList.Count;
            int questCount = 0;
            int totalQuestions = 0;
            for (int i = 0; i < gameCount; i++)
            {
                // Each entry's answers must be non-null. For example, answer counts 2, 0, 5 with
                // questions_count 10, 8, 12 give 30 total questions in 3 games, with 7 completed.
                questCount = questCount + answeredGameList[i].answers.Count;
                totalQuestions = totalQuestions + answeredGameList[i].questions_count;
            }

            return String.Format("There are {0} total questions in {1} Games and you have completed {2} questions moving you one step closer to the Midas Touch!", totalQuestions, gameCount, questCount);
        }
    }
}
