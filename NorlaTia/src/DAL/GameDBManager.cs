/*
 * Runs game data queries over a SQLite connection the caller passes in: counting rows, recycling
 * shown cards by type, picking videos and questions, and deleting exhausted question categories.
 * The class keeps no state, so the caller owns the connection and its lifetime. Card rotation
 * depends on the IsAlreadySelected flag, which ResetRecordsIfNeeded clears for a card type once no
 * unflagged card of that type remains. Questions are drawn at random among rows whose isAnswered
 * is false; when none remain, GetRandomQuestionOfSelectedCategory deletes that category through
 * RemoveAllCompletedCategory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using NorlaTia.DAL;
using System.Net.Http.Headers;
using NorlaTia.Models;

namespace NorlaTia.DAL
{
    public class GameDBManager
    {
        public GameDBManager()
        {
        }

        /// <summary>
        /// Get the number of rows in a table
        /// </summary>
        public async Task<DBTaskResult> GetTotalCount(SQLiteAsyncConnection connection, string table)
        {
            DBTaskResult result = new DBTaskResult();
            // Quoting the name and doubling embedded quotes makes SQLite read it as one
            // identifier, e.g. my"t becomes "my""t". Only count is set on the result.
            int t = await connection.ExecuteScalarAsync<int>("select count(*) from \"" + table.Replace("\"", "\"\"") + "\"");
            result.count = t;
            return result;
        }

        /// <summary>
        /// Reset cards if all card has been displayed
        /// </summary>
        public async Task<bool> ResetRecordsIfNeeded(SQLiteAsyncConnection connection)
        {
            // One query loads every unflagged card; the five per-type lists below are split from
            // it in memory without further queries.
            List<Card> cards = await connection.Table<Card>().Where(card => card.IsAlreadySelected == false).ToListAsync();
            // No unflagged card of any type means every type is exhausted, so one UPDATE clears
            // the whole table instead of five per-type updates.
            if (cards.Count == 0)
            {
                //reset all style to 0
                var queryString = "UPDATE Card SET IsAlreadySelected = 0";
                await connection.ExecuteAsync(queryString);
                return true;
            }

            else
            {
                var morningGlowCards = cards.Where(card => card.IsAlreadySelected == false && card.CardType == EnumCardType.MorningGlow).ToList();

                var yesNoCards = cards.Where(card => card.IsAlreadySelected == false && card.CardType == EnumCardType.YesNo).ToList();

                var textInputCards = cards.Where(card => card.IsAlreadySelected == false && card.CardType == EnumCardType.TextInput).ToList();

                var okCards = cards.Where(card => card.IsAlreadySelected == false && card.CardType == EnumCardType.OK).ToList();

                var dayEndCards = cards.Where(card => card.IsAlreadySelected == false && card.CardType == EnumCardType.DayEnd).ToList();

                // Each type resets on its own: if only YesNo cards are all flagged, just those
                // rows return to 0 and other types keep their progress. A type with no rows at all
                // gets an update that touches nothing.
                if (morningGlowCards.Count == 0)
                {
                    await ResetIsSelectedFlag(connection, (int)EnumCardType.MorningGlow);
                }
                if (yesNoCards.Count == 0)
                {
                    await ResetIsSelectedFlag(connection, (int)EnumCardType.YesNo);
                }
                if (textInputCards.Count == 0)
                {
                    await ResetIsSelectedFlag(connection, (int)EnumCardType.TextInput);
                }
                if (okCards.Count == 0)
                {
                    await ResetIsSelectedFlag(connection, (int)EnumCardType.OK);
                }
                if (dayEndCards.Count == 0)
                {
                    await ResetIsSelectedFlag(connection, (int)EnumCardType.DayEnd);
                }
                // Both branches return true, so the result does not say whether any row was reset.
                return true;
            }
        }

        /// <summary>
        /// Reset a configured card type 
        /// </summary>
        private async Task<int> ResetIsSelectedFlag(SQLiteAsyncConnection connection, int cardType)
        {
            // The enum arrives as its int value and is concatenated into the SQL as a number;
            // ExecuteAsync returns how many rows changed.
            var queryString = "UPDATE Card SET IsAlreadySelected = 0 Where cardType = " + cardType;
            return await connection.ExecuteAsync(queryString);
        }

        /// <summary>
        /// get a random video info
        /// </summary>
        public async Task<VideoInfo> GetVideoWithCode(SQLiteAsyncConnection connection, string code)
        {
            // No match returns null; otherwise one match is picked uniformly, e.g. with 3 matches
            // rand.Next(3) gives index 0, 1 or 2.
            var videos = await connection.Table<VideoInfo>().Where(video => video.TypeCode.Equals(code)).ToListAsync();
            if (videos == null || videos.Count == 0)
            {
                return null;
            }
            Random rand = new Random();
            var index = rand.Next(videos.Count);

            var video = videos[index];

            return video;
        }

        /// <summary>
        /// The filters given pick the query: no code returns the first video with that Factor, code
        /// alone a random TypeCode match as in GetVideoWithCode, both the first video matching
        /// both. Each path yields null when nothing matches.
        /// </summary>
        public async Task<VideoInfo> GetVideo(SQLiteAsyncConnection connection, string code, string factor)
        {
            if (string.IsNullOrEmpty(code))
            {
                var video = await connection.Table<VideoInfo>().Where(video => video.Factor.Equals(factor)).FirstOrDefaultAsync();
                return video;
            }
            else
            {
                if (string.IsNullOrEmpty(factor))
                {
                    var videos = await connection.Table<VideoInfo>().Where(video => video.TypeCode.Equals(code)).ToListAsync();
                    if (videos == null || videos.Count == 0)
                    {
                        return null;
                    }
                    Random rand = new Random();
                    var index = rand.Next(videos.Count);

                    var video = videos[index];

                    return video;
                }
                else
                {
                    var video = await connection.Table<VideoInfo>().Where(video => video.TypeCode.Equals(code) && video.Factor.Equals(factor)).FirstOrDefaultAsync();
                    return video;
                }
            }
        }

        public async Task<List<VideoInfo>> GetSelectedCategoryVideos(SQLiteAsyncConnection connection, string categoryCode)
        {
            // A null or empty categoryCode returns null rather than an empty list, so callers must
            // check for null.
            if (!string.IsNullOrEmpty(categoryCode))
            {
                var videos = await connection.Table<VideoInfo>().Where(video => video.CategoryCode.Equals(categoryCode)).ToListAsync();
                return videos;
            }
            else
            {
                return null;
            }
        }

        public async Task<List<VideoInfo>> GetSelectedCategoryDistinctVideos(SQLiteAsyncConnection connection, string categoryCode)
        {
            if (!string.IsNullOrEmpty(categoryCode))
            {
                var videos = await connection.Table<VideoInfo>().Where(video => video.CategoryCode.Equals(categoryCode)).ToListAsync();
                
                // Grouping in memory by TypeCode keeps the first video of each type, so videos of
                // types A, A, B give two results, A then B, in first-seen order.
                var results = (from v in videos
                               group v by new
                               {
                                   v.TypeCode
                               }
                                   into mygroup
                               select mygroup.FirstOrDefault()).ToList();

                return results;
            }
            else
            {
                return null;
            }
        }

        public async Task<List<string>> GetDistinctVideoCategoryNames(SQLiteAsyncConnection connection)
        {
            // The query drops null and empty CategoryCode rows, so every name returned is
            // non-empty.
            var videos = await connection.Table<VideoInfo>().Where(video => video.CategoryCode!=null && video.CategoryCode!=string.Empty).ToListAsync();

            var results = (from v in videos
                           group v by new
                           {
                               v.CategoryCode
                           }
                    into mygroup
                           select mygroup.FirstOrDefault()).ToList();
            // One name per distinct CategoryCode in first-seen order; with no categorized videos
            // the method returns null, not an empty list.
            if (results!=null && results.Count>0)
            {
                var names = new List<string>();

                foreach(var video in results)
                {
                    names.Add(video.CategoryCode);
                }
                return names;
            }
            else
            {
                return null;
            }
        }

        public async Task<GameQuestion> GetRandomQuestionOfSelectedCategory(SQLiteAsyncConnection connection, int categoryID)
        {
            try
            {
                var results = await connection.Table<GameQuestion>().Where(question => question.gcc_id == categoryID && !question.isAnswered).ToListAsync();
                if (results!=null &&  results.Count != 0)
                {
                    Random rand = new Random();
                    var index = rand.Next(results.Count);

                    var question = results[index];
                    return question;
                }
                else
                {
                    // All questions answered, or none stored, for this gcc_id: its rows are
                    // deleted and null returned, so later calls for it also get null.
                    await RemoveAllCompletedCategory(connection, categoryID);
                    return null;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the delete, becomes null, the same result as
                // an exhausted category.
                return null;
            }
        }

        public async Task<int> RemoveAllCompletedCategory(SQLiteAsyncConnection connection, int categoryID)
        {
            // This read only decides whether to delete; a category with no rows returns 0 without
            // running the delete.
            var results = await connection.Table<GameQuestion>().Where(question => question.gcc_id == categoryID).ToListAsync();
            if (results != null && results.Count > 0)
            {
                // ExecuteAsync returns the number of rows the delete removed.
                var numRows = await connection.ExecuteAsync("delete from GameQuestion Where gcc_id == " + categoryID);
                return numRows;
            }
            else
            {
                return 0;
            }
        }

        public async Task<int> MarkQuestionAsAnswered(SQLiteAsyncConnection connection, GameQuestion question)
        {
            // UpdateAsync writes every column of the object by primary key, so isAnswered must
            // already be set on it; the result is rows updated, 0 when no row has that key.
            int result = await connection.UpdateAsync(question);
            return result;
        }
    }
}
