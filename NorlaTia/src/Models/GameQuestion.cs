/*
 * Defines the quiz data that is exchanged with the service and stored locally: categories,
 * questions, answer submissions, player statistics and the response wrappers that carry them.
 * GameCategory and GameQuestion carry SQLite PrimaryKey attributes, so they also serve as table
 * rows. Most wrappers share a code, status, message and error shape around a list payload.
 * GameQuestion adds helpers that turn the stored answer codes in gc_answer and user_answer into
 * display text. They choose between the true/false and lettered forms by comparing gc_type with
 * the QuestionType names.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace NorlaTia.Models
{
    public class GameCategory
    {
        /// <summary>
        /// gcc_id is the SQLite primary key, so it identifies a stored category row.
        /// </summary>
        [PrimaryKey]
        public int gcc_id { get; set; }
        public string gcc_title { get; set; }
        public bool IsSelected { get; set; }
        public int gcc_code { get; set; }
        [JsonProperty(PropertyName = "gcc_score")]
        public int gcc_score { get; set; }
        public string gc_title { get; set; }
    }

    public class GameCategoryResponseModel
    {
        public int code { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public string error { get; set; }
        public List<GameCategory> categories { get; set; }
    }

    public class GameQuestion
    {
        public int gcc_id { get; set; }
        /// <summary>
        /// gc_id, not gcc_id, is the primary key here, so a stored question row is identified by
        /// its own id.
        /// </summary>
        [PrimaryKey]
        public int gc_id { get; set; }
        public string gc_title { get; set; }
        public string gc_code { get; set; }
        public string gc_type { get; set; }
        public string gc_question { get; set; }
        public string gc_a { get; set; }
        public string gc_b { get; set; }
        public string gc_c { get; set; }
        public string gc_answer { get; set; }
        public bool isAnswered { get; set; }
        public int is_correct { get; set; }
        public int score { get; set; }
        public int point_multiplier { get; set; }
        public string user_answer { get; set; }
        public string answer_date { get; set; }
        public string key_action { get; set; }
        public string group_name { get; set; }
        public string function_name { get; set; }
        public string fkc_id { get; set; }

        /// <summary>
        /// Returns the correct option as a short label: "True" or "False" for TF questions,
        /// otherwise the upper-cased answer letter.
        /// </summary>
        public string GetCorrectOption()
        {
            string option = string.Empty;
            if (this != null)
            {
                // QuestionType.TF.ToString() yields "TF", and the comparison is case-sensitive;
                // any other gc_type, "MCQ" included, takes the lettered path.
                if (gc_type.Equals(QuestionType.TF.ToString()))
                {
                    // Only an exact lowercase "t" reads as true; any other value, "T" included,
                    // gives "False".
                    option = gc_answer.Equals("t") ? "True" : "False";
                }
                else
                {
                    // For example, a gc_answer of "b" is shown as "B".
                    option = gc_answer.ToUpper();
                }
            }
            return option;
        }

        /// <summary>
        /// Same mapping as GetCorrectOption, but applied to user_answer.
        /// </summary>
        public string GetUserSelectedOption()
        {
            // A null or empty user_answer returns "" before gc_type is read, so an unanswered
            // question yields an empty label.
            if (this != null && user_answer != null && !string.IsNullOrEmpty(user_answer))
            {
                if (gc_type.Equals(QuestionType.TF.ToString()))
                {
                    return user_answer.Equals("t") ? "True" : "False";
                }
                return user_answer.ToUpper();
            }
            return "";
        }

        /// <summary>
        /// Maps the user's letter to the option text, ignoring case: "a" gives gc_a and "B" gives
        /// gc_b. Any other non-empty value gives gc_c, and an empty answer gives string.Empty.
        /// gc_type is not consulted.
        /// </summary>
        public string GetUserSelectedAnswer()
        {
            string answer = string.Empty;
            if (this != null && !string.IsNullOrEmpty(user_answer))
            {
                if (user_answer.Equals("a", StringComparison.OrdinalIgnoreCase))
                {
                    answer = gc_a;
                }
                else if (user_answer.Equals("b", StringComparison.OrdinalIgnoreCase))
                {
                    answer = gc_b;
                }
                else
                {
                    answer = gc_c;
                }
            }
            return answer;
        }

        /// <summary>
        /// Returns the full text of the correct answer. A TF question gives "True" or "False". A
        /// lettered question gives the matching option text, ignoring case, so "B" returns gc_b and
        /// any letter other than a or b returns gc_c.
        /// </summary>
        public string GetQuestionCorrectAnswerText()
        {
            string answer = string.Empty;
            if (this != null)
            {
                if (gc_type.Equals(QuestionType.TF.ToString()))
                {
                    answer = gc_answer.Equals("t") ? "True" : "False";
                }
                else
                {
                    if (gc_answer.Equals("a", StringComparison.OrdinalIgnoreCase))
                    {
                        answer = gc_a;
                    }
                    else if (gc_answer.Equals("b", StringComparison.OrdinalIgnoreCase))
                    {
                        answer = gc_b;
                    }
                    else
                    {
                        answer = gc_c;
                    }
                }
            }
            return answer;
        }
    }

    public class GameQuestionsResponseModel
    {
        public int code { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public string error { get; set; }
        public List<GameQuestion> questions { get; set; }
    }

    /// <summary>
    /// Groups a platform name, a current level and a list of GameQuestion objects. Its answers
    /// therefore carry fields such as user_answer, is_correct and score.
    /// </summary>
    public class GameAnswersRequestModel
    {
        public string Platform { get; set; }
        public int current_level { get; set; }
        public List<GameQuestion> answers { get; set; }
    }

    /// <summary>
    /// One player's totals and levels; the same shape serves as a leaderboard entry and as the
    /// single result inside GameAnswerResponseModel.
    /// </summary>
    public class GameStats
    {
        public int id { get; set; }
        public int user_id { get; set; }
        public int total_score { get; set; }
        public int total_answers_questions { get; set; }
        public int total_correct_answers_questions { get; set; }
        public string created_at { get; set; }
        public string updated_at { get; set; }
        public string name { get; set; }
        public int current_level { get; set; }
        public int notified_level { get; set; }
    }

    public class LeadersboardResponseModel
    {
        public int code { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public string error { get; set; }
        public int totalCount { get; set; }
        public List<GameStats> leaderboards { get; set; }
    }

    /// <summary>
    /// Unlike the list wrappers, status here is a bool, and the payload is one GameStats rather
    /// than a list.
    /// </summary>
    public class GameAnswerResponseModel
    {
        public int code { get; set; }
        public bool status { get; set; }
        public string message { get; set; }
        public GameStats leaderboard { get; set; }
    }

    /// <summary>
    /// Groups answered questions under a category title and question title, with a separate
    /// questions_count field beside the answers list.
    /// </summary>
    public class AnsweredCategory
    {
        public string gcc_title { get; set; }
        public string gc_title { get; set; }
        public int questions_count { get; set; }
        public List<GameQuestion> answers { get; set; }
    }

    public class AnsweredGameResponseModel
    {
        public int code { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public string error { get; set; }
        public List<AnsweredCategory> categories { get; set; }
    }

    /// <summary>
    /// Carries only fkc_id, the same field name that GameQuestion exposes.
    /// </summary>
    public class FunctionPostRequestModel
    {
        public string fkc_id { get; set; }
    }

    /// <summary>
    /// status is a bool, as in GameAnswerResponseModel; this is the type IFunctionPostService
    /// receives.
    /// </summary>
    public class PostFunctionResponseModel
    {
        public int code { get; set; }
        public bool status { get; set; }
        public string message { get; set; }
    }
}
