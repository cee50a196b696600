/*
 * Reads and updates the SQLite data behind dated rule cards and videos through a caller-supplied
 * SQLiteAsyncConnection; the class keeps no fields, so each method works only on the connection
 * passed to it. Rule lookups find a RulesInfo row by its Date string, and two of them wrap the
 * row's paired screen texts into Card objects attached to that row. Card selection flags are
 * cleared per card type once no unselected card of that type remains. Video methods filter
 * VideoInfo rows by type code, category code, factor or URL, and some pick one match at random.
 * Most methods catch every exception and return null or false, so a null lookup result can mean
 * either no match or a failed query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using NorlaTia.Models;

namespace NorlaTia
{
    /// <summary>
    /// Has no state and no constructor logic, so one instance can serve any number of connections;
    /// callers own the connection and its lifetime.
    /// </summary>
    public class DBManager
    {
        /// <summary>
        /// Has no try/catch, unlike most methods here, so a missing table or closed connection
        /// throws to the caller. The name is wrapped in double quotes with inner quotes doubled, so
        /// a table named a"b is queried as "a""b" and read as one identifier.
        /// </summary>
        public async Task<DBTaskResult> GetTotalCount(SQLiteAsyncConnection connection, string table)
        {
            var count = await connection.ExecuteScalarAsync<int>("select count(*) from \"" + table.Replace("\"", "\"\"") + "\"");
            var result = new DBTaskResult
            {
                count = count
            };
            return result;
        }

        /// <summary>
        /// Returns one Date per RulesInfo row in query order, duplicates included. An empty table
        /// gives an empty list, while any exception gives null, so callers must check for both.
        /// </summary>
        public async Task<List<string>> GetDateColumn(SQLiteAsyncConnection connection) {
            try
            {
                var records = await connection.Table<RulesInfo>().ToListAsync();
                var dates = new List<string>();
                if (records.Count > 0)
                {
                    foreach (var rule in records)
                    {
                        dates.Add(rule.Date);
                    }
                }
                return dates;
            }
            catch (Exception er)
            {
                return null;
            }
        }


        /// <summary>
        /// Finds the first row whose Date string equals date exactly, with no parsing, so the
        /// stored and passed formats must match character for character. With no match, rule stays
        /// null and is returned without building any cards.
        /// </summary>
        public async Task<RulesInfo> GetTodayCard(SQLiteAsyncConnection connection, string date, bool isMarkAsSelected)
        {
            try
            {
                var rule = await connection.Table<RulesInfo>().Where(rule => rule.Date.Equals(date)).FirstOrDefaultAsync();

                if(rule!=null)
                {

                 
                // Each Card below pairs one Screen1/Screen2 column pair with a card type. These
                // cards are built in memory from the row's own columns and are not read from or
                // written to the Card table.
                var morningGlowCard = new Card
                {
                    Screen1Text = rule.MorningScreen1,
                    Screen2Text = rule.MorningScreen2,
                    CardType = EnumCardType.MorningGlow,
                };
                rule.RandomMorningGlow = morningGlowCard;

                var okCard = new Card
                {
                    Screen1Text = rule.OKScreen1,
                    Screen2Text = rule.OKScreen2,
                    CardType = EnumCardType.OK,
                };
                rule.RandomOK = okCard;

                var yesNoText = new Card
                {
                    Screen1Text = rule.YesNoScreen1,
                    Screen2Text = rule.YesNoScreen2,
                    CardType = EnumCardType.YesNo,
                };
                rule.RandomYesNo = yesNoText;

                var dayEndCard = new Card
                {
                    Screen1Text = rule.DayEndScreen1,
                    Screen2Text = rule.DayEndScreen2,
                    CardType = EnumCardType.DayEnd,
                };
                rule.RandomDayEnd = dayEndCard;

                var randomTextResponse = new Card
                {
                    Screen1Text = rule.InputTextScreen1,
                    Screen2Text = rule.InputTextScreen2,
                    CardType = EnumCardType.TextInput,
                };
                rule.RandomTextResponse = randomTextResponse;

                // The three choice cards reuse the TextInput type, so CardType alone does not tell
                // them apart from RandomTextResponse; callers must read the property a card is
                // attached to.
                var insightsText = new Card
                {
                    Screen1Text = rule.Choice1Screen1,
                    Screen2Text = rule.Choice1Screen2,
                    CardType = EnumCardType.TextInput,
                };
                rule.InsightInput = insightsText;

                var perspective = new Card
                {
                    Screen1Text = rule.Choice2Screen1,
                    Screen2Text = rule.Choice2Screen2,
                    CardType = EnumCardType.TextInput,
                };
                rule.PerspectiveInput = perspective;

              


                var awareness = new Card
                {
                    Screen1Text = rule.Choice3Screen1,
                    Screen2Text = rule.Choice3Screen2,
                    CardType = EnumCardType.TextInput
                };
                rule.AwarenessInput = awareness;
               
                // Always starts with empty statistics, so any earlier UserStatistics value on the
                // loaded row is replaced.
                rule.userStatistics = new UserStatistics();
                }

                return rule;
               
            }
            catch (Exception er)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the matching row as stored, leaving the card properties and userStatistics
        /// unset; null on no match or on any exception.
        /// </summary>
        public async Task<RulesInfo> GetRuleWithoutRandomCards(SQLiteAsyncConnection connection, string date)
        {

            try
            {
                var result = await connection.Table<RulesInfo>().Where(rule => rule.Date.Equals(date)).FirstOrDefaultAsync();
                return result;
            }
            catch(Exception er)
            {
                return null;
            }
        }

       /// <summary>
       /// Clears IsAlreadySelected for each card type that has no unselected card left, so every
       /// type keeps at least one card to choose from. Returns true after the updates and false on
       /// any exception. The updates run one after another, so a failure partway leaves the earlier
       /// resets in place.
       /// </summary>
       public async Task<bool> ResetRecordsIfNeeded(SQLiteAsyncConnection connection)
        {
            try
            {
                // Loads every unselected card in one query; the per-type checks below then work on
                // this in-memory list rather than querying again.
                var cards = await connection.Table<Card>().Where(card => card.IsAlreadySelected == false).ToListAsync();
                // No unselected card of any type, so one statement resets the whole table instead
                // of five typed updates.
                if (cards.Count == 0)
                {
                    string commandText = "UPDATE Card SET IsAlreadySelected = 0";
                    await connection.ExecuteAsync(commandText); ;
                }
                else
                {
                    // Example: if the unselected cards are two MorningGlow and one OK, then YesNo,
                    // TextInput and DayEnd have empty lists and only those three types are reset.
                    var morningGlows = cards.Where(card => (!card.IsAlreadySelected) && card.CardType == EnumCardType.MorningGlow).ToList();
                    var yesNos = cards.Where(card => (!card.IsAlreadySelected) && card.CardType == EnumCardType.YesNo).ToList();
                    var textInputs = cards.Where(card => (!card.IsAlreadySelected) && card.CardType == EnumCardType.TextInput).ToList();
                    var oks = cards.Where(card => (!card.IsAlreadySelected) && card.CardType == EnumCardType.OK).ToList();
                    var dayEnds = cards.Where(card => (!card.IsAlreadySelected) && card.CardType == EnumCardType.DayEnd).ToList();

                    if (morningGlows.Count == 0)
                    {
                        await ResetIsSelectedFlag(connection, (int)EnumCardType.MorningGlow);
                    }
                    if (yesNos.Count == 0)
                    {
                        await ResetIsSelectedFlag(connection, (int)EnumCardType.YesNo);
                    }
                    if (textInputs.Count == 0)
                    {
                        await ResetIsSelectedFlag(connection, (int)EnumCardType.TextInput);
                    }
                    if (oks.Count == 0)
                    {
                        await ResetIsSelectedFlag(connection, (int)EnumCardType.OK);
                    }
                    if (dayEnds.Count == 0)
                    {
                        await ResetIsSelectedFlag(connection, (int)EnumCardType.DayEnd);
                    }
                }

                return true;
            }
            catch (Exception er)
            {
                return false;
            }
        }

       /// <summary>
       /// Returns the number of rows updated, which the caller ignores. The value is an int taken
       /// from the enum, so the statement only ever contains digits; SQLite matches the column name
       /// cardType to CardType without regard to case.
       /// </summary>
       private async Task<int> ResetIsSelectedFlag(SQLiteAsyncConnection connection, int cardType)
        {
            string commandText = "UPDATE Card SET IsAlreadySelected = 0 Where cardType = " + cardType;
            var result = await connection.ExecuteAsync(commandText);
            return result;
        }

        /// <summary>
        /// Builds the same eight in-memory cards from the dated row as GetTodayCard, but leaves
        /// userStatistics unset. Returns null on no match or on any exception.
        /// </summary>
        public async Task<RulesInfo> GetCardsList(SQLiteAsyncConnection connection, string date)
        {
            try
            {
                var rule = await connection.Table<RulesInfo>().Where(rule => rule.Date.Equals(date)).FirstOrDefaultAsync();
                if (rule != null) {

                    var randomMorningGlow = await connection.Table<Card>().Where(card => (card.IsAlreadySelected == false)).ToListAsync();

                    var morningGlowCard = new Card
                    {
                        Screen1Text = rule.MorningScreen1,
                        Screen2Text = rule.MorningScreen2,
                        CardType = EnumCardType.MorningGlow,
                    };
                    rule.RandomMorningGlow = morningGlowCard;

                    var okCard = new Card
                    {
                        Screen1Text = rule.OKScreen1,
                        Screen2Text = rule.OKScreen2,
                        CardType = EnumCardType.OK,
                    };
                    rule.RandomOK = okCard;

                    var yesNoText = new Card
                    {
                        Screen1Text = rule.YesNoScreen1,
                        Screen2Text = rule.YesNoScreen2,
                        CardType = EnumCardType.YesNo,
                    };
                    rule.RandomYesNo = yesNoText;

                    var dayEndCard = new Card
                    {
                        Screen1Text = rule.DayEndScreen1,
                        Screen2Text = rule.DayEndScreen2,
                        CardType = EnumCardType.DayEnd,
                    };
                    rule.RandomDayEnd = dayEndCard;

                    var randomTextResponse = new Card
                    {
                        Screen1Text = rule.InputTextScreen1,
                        Screen2Text = rule.InputTextScreen2,
                        CardType = EnumCardType.TextInput,
                    };
                    rule.RandomTextResponse = randomTextResponse;

                    var insightsText = new Card
                    {
                        Screen1Text = rule.Choice1Screen1,
                        Screen2Text = rule.Choice1Screen2,
                        CardType = EnumCardType.TextInput,
                    };
                    rule.InsightInput = insightsText;

                    var perspective = new Card
                    {
                        Screen1Text = rule.Choice2Screen1,
                        Screen2Text = rule.Choice2Screen2,
                        CardType = EnumCardType.TextInput,
                    };
                    rule.PerspectiveInput = perspective;




                    var awareness = new Card
                    {
                        Screen1Text = rule.Choice3Screen1,
                        Screen2Text = rule.Choice3Screen2,
                        CardType = EnumCardType.TextInput
                    };
                    rule.AwarenessInput = awareness;

                }
                return rule;
            }
            catch (Exception er)
            {
                return null;
            }
        }
     
        /// <summary>
        /// Picks one video at random among those whose TypeCode equals code. With no match, Next(0)
        /// yields 0, indexing the empty list throws, and the catch returns null.
        /// </summary>
        public async Task<VideoInfo> GetVideoWithCode(SQLiteAsyncConnection connection, string code)
        {
            try
            {
               
                var videos = await connection.Table<VideoInfo>().Where(video => video.TypeCode.Equals(code)).ToListAsync();
                if (videos == null) {
                    return null;
                }
                // A new Random per call is seeded from the clock, and Next(n) returns 0 to n minus
                // 1, so three matches give index 0, 1 or 2.
                var randomNumber = new Random().Next(videos.Count);
                var video = videos[randomNumber];
                return video;
            }
            catch (Exception er) 
            {
                return null;
            }
        }

        /// <summary>
        /// Chooses a lookup by which arguments are present: with no code, the first video whose
        /// Factor matches factor in any letter case; with both, the first matching both; with a
        /// code only, a random video of that type code.
        /// </summary>
        public async Task<VideoInfo> GetVideo(SQLiteAsyncConnection connection, string code, string factor)
        {
            try
            {
                await connection.Table<VideoInfo>().ToListAsync();

                if (string.IsNullOrEmpty(code))
                {
                    // Both sides are lowered, so a factor of "Calm" matches a stored "calm" or
                    // "CALM".
                    var vsr = await connection.Table<VideoInfo>().Where(video => video.Factor.ToLower().Equals(factor.ToLower())).FirstOrDefaultAsync();
                    return vsr;
                }
                else
                {
                    if (!string.IsNullOrEmpty(factor))
                    {
                       
                        try
                        {
                            var vsr = await connection.Table<VideoInfo>().Where(video => video.TypeCode.Equals(code)&& video.Factor.ToLower().Equals(factor.ToLower())).FirstOrDefaultAsync();
                            return vsr;
                        }
                        catch (Exception xxr)
                        {
                            return null;
                        }


                    }
                    else
                    {
                        // Same random choice as GetVideoWithCode, including null through the catch
                        // when no video has this code.
                        var videos = await connection.Table<VideoInfo>().Where(video => video.TypeCode.Equals(code)).ToListAsync();
                        if (videos == null)
                        {
                            return null;
                        }
                        var randomNumber = new Random().Next(videos.Count);
                        var video = videos[randomNumber];
                        return video;
                    }
                }




            }
            catch (Exception er)
            {
                return null;
            }
        }
        /// <summary>
        /// Null or empty url returns null without querying; otherwise the first video whose URL
        /// matches exactly, or null on no match or any exception.
        /// </summary>
        public async Task<VideoInfo> GetVideoWithURL(SQLiteAsyncConnection connection, string url)
        {
            try
            {
                await connection.Table<VideoInfo>().ToListAsync();

                if (string.IsNullOrEmpty(url))
                {
                    return null;
                }

                try
                {
                    var vsr = await connection.Table<VideoInfo>().Where(video => video.URL.Equals(url)).FirstOrDefaultAsync();
                    return vsr;
                }
                catch (Exception xxr)
                {
                    return null;
                }


                

            }
            catch (Exception er)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns every video with this TypeCode, sorted by Name after loading; an empty or null
        /// code gives null rather than an empty list.
        /// </summary>
        public async Task<List<VideoInfo>> GetSubVideosList(SQLiteAsyncConnection connection, string code)
        {
            try
            {
                if (string.IsNullOrEmpty(code))
                {
                    return null;
                }
                var subVideosList = await connection.Table<VideoInfo>().Where(vod => vod.TypeCode.Equals(code)).ToListAsync();

                // OrderBy is stable, so videos with equal names keep the order the query returned
                // them in.
                return subVideosList.OrderBy(x => x.Name).ToList();
            }
            catch (Exception er)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns all videos whose CategoryCode equals categoryCode, unsorted; an empty or null
        /// code returns null, while a code with no videos gives an empty list.
        /// </summary>
        public async Task<List<VideoInfo>> GetSelectedCategoryVideos(SQLiteAsyncConnection connection, string categoryCode)
        {
            try
            {
                if (string.IsNullOrEmpty(categoryCode)) 
                {
                    return null;
                }
                var subVideosList = await connection.Table<VideoInfo>().Where(vod => vod.CategoryCode.Equals(categoryCode)).ToListAsync();

                return subVideosList;
            }
            catch (Exception er)
            {
                return null;
            }
        }
        /// <summary>
        /// Filters and returns results in the same way as GetSelectedCategoryVideos.
        /// </summary>
        public async Task<List<VideoInfo>> GetSelectedCategoryVideosList(SQLiteAsyncConnection connection, string categoryCode)
        {
            try
            {
                if (string.IsNullOrEmpty(categoryCode))
                {
                    return null;
                }
                var subVideosList = await connection.Table<VideoInfo>().Where(vod => vod.CategoryCode.Equals(categoryCode)).ToListAsync();

                return subVideosList;
            }
            catch (Exception er)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists each non-empty CategoryCode once, in the order its first video was returned.
        /// Example: rows with codes A, B, A give A then B. When no video has a category, the result
        /// is null, not an empty list.
        /// </summary>
        public async Task<List<string>> GetDistinctVideoCategoryNames(SQLiteAsyncConnection connection)
        {
            try
            {
                // Rows with a null or empty category are removed in the query, so they can never
                // form a group below.
                var videos = await connection.Table<VideoInfo>().Where(x=>x.CategoryCode!=null && x.CategoryCode!=string.Empty).ToListAsync();

                // Each group is keyed on CategoryCode alone and keeps only its first video, whose
                // code stands for the group.
                var distinct = videos.GroupBy(v => new { v.CategoryCode }).Select(mygroup => mygroup.FirstOrDefault()).ToList();
                if (distinct != null && distinct.Count > 0) {
                    var codes = new List<string>();
                    foreach (var video in distinct)
                    {
                        codes.Add(video.CategoryCode);
                    }
                    return codes;
                }
                
                return null;
                
               
            }
            catch (Exception er)
            {
                return null;
            }
        }
    }
}
