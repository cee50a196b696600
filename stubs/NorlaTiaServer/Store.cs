// Stand-in for the NorlaTia web service: its data. Accounts, tokens, day records, game answers,
// stats and quick strats live in memory; categories, questions, videos and files come from data/.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NorlaTia.Server
{
    internal class Account
    {
        public int Id;
        public string Password;

        /// <summary>
        /// The profile fields the app sent, under their own JSON names.
        /// </summary>
        public JsonObject Profile = new JsonObject();

        /// <summary>
        /// Null until the first recorded answer; only accounts with stats are on the leaderboard.
        /// </summary>
        public GameStats Stats;
        public Dictionary<int, JsonObject> Answers = new Dictionary<int, JsonObject>();
        public HashSet<string> QuickStrat = new HashSet<string>();
        public Dictionary<string, JsonNode> DayRecords = new Dictionary<string, JsonNode>();
    }

    internal class GameStats
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int TotalScore { get; set; }
        public int TotalAnswersQuestions { get; set; }
        public int TotalCorrectAnswersQuestions { get; set; }
        public string CreatedAt { get; set; }
        public string UpdatedAt { get; set; }
        public string Name { get; set; }
        public int CurrentLevel { get; set; }
        public int NotifiedLevel { get; set; }
    }

    /// <summary>
    /// Every reply is HTTP 200 with the outcome in its body (code 200 for success), as the library
    /// reads it; the refusals use their own codes, 30001 being the app's "user does not exist".
    /// </summary>
    internal class Store
    {
        const int CodeOk = 200;
        const int CodeUserNotExist = 30001;
        const int CodeWrongPassword = 30002;
        const int CodeEmailTaken = 30003;
        const int CodeBadRequest = 30004;
        const int CodeNotFound = 30005;

        static readonly JsonSerializerOptions SnakeCase = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

        readonly object sync = new object();
        readonly List<Account> accounts = new List<Account>();
        readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
        readonly JsonArray categories;
        readonly Dictionary<int, (JsonObject Question, JsonObject Category)> questions = new Dictionary<int, (JsonObject, JsonObject)>();
        readonly JsonObject videos;
        readonly HashSet<string> files;

        public readonly string Meditations;
        public readonly byte[] Placeholder = BlankJpeg(360, 640);

        public Store(string dataFolder)
        {
            categories = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "game.json")))["categories"].AsArray();
            foreach (JsonObject category in categories)
            {
                foreach (JsonObject question in category["questions"].AsArray())
                    questions[(int)question["gc_id"]] = (question, category);
            }
            videos = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "videos.json"))).AsObject();
            files = new HashSet<string>(Lines(dataFolder, "images.txt").Select(l => l.Trim()).Where(l => l.Length > 0), StringComparer.OrdinalIgnoreCase);
            // One blank line between phrases, with \n line ends as the phone splits them.
            Meditations = string.Join("\n", Lines(dataFolder, "Meditations.txt")).Trim();
        }

        /// <summary>
        /// The lines of a text seed file, less its "#" comment lines.
        /// </summary>
        static IEnumerable<string> Lines(string dataFolder, string name)
        {
            return File.ReadAllLines(Path.Combine(dataFolder, name)).Where(l => !l.StartsWith("#"));
        }

        public static string Token(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }

        public Account Caller(string token)
        {
            lock (sync)
            {
                return token != null && tokens.TryGetValue(token, out Account account) ? account : null;
            }
        }

        public bool HasFile(string path)
        {
            return files.Contains(path);
        }

        /// <summary>
        /// createUser takes a RegisterUserRequestPayloadModel ({user, OS, SourceCode, Device}) or a
        /// bare User, as UserAccountManager sends it.
        /// </summary>
        public object Register(JsonObject body)
        {
            JsonObject user = body["user"] as JsonObject ?? body;
            string email = Text(user, "email");
            string password = Text(user, "password");
            if (email == null || password == null)
                return Refusal(CodeBadRequest, "An email and a password are required.");
            lock (sync)
            {
                if (Find(email) != null)
                    return Refusal(CodeEmailTaken, "An account with this email already exists.");
                var account = new Account { Id = accounts.Count + 1, Password = password };
                Merge(account.Profile, user);
                accounts.Add(account);
                return SignedIn(account, "Your account has been created.");
            }
        }

        /// <summary>
        /// Reads email and password, which LoginRequestPayloadModel and User both send under these
        /// names. Each login issues a new token; earlier ones stay valid.
        /// </summary>
        public object Login(JsonObject body)
        {
            lock (sync)
            {
                Account account = Find(Text(body, "email"));
                if (account == null)
                    return Refusal(CodeUserNotExist, "No account exists for this email.");
                if (account.Password != Text(body, "password"))
                    return Refusal(CodeWrongPassword, "The password is incorrect.");
                return SignedIn(account, "Logged in.");
            }
        }

        public object ResetPassword(JsonObject body)
        {
            string email = Text(body, "email");
            lock (sync)
            {
                if (Find(email) == null)
                    return new { code = CodeUserNotExist, status = false, message = "No account exists for this email." };
            }
            return new { code = CodeOk, status = true, message = "A link to reset your password has been sent to " + email + "." };
        }

        /// <summary>
        /// Sets each field sent; a password sent changes it. An email of another account is refused.
        /// </summary>
        public object UpdateProfile(Account account, JsonObject user, string token)
        {
            lock (sync)
            {
                Account owner = Find(Text(user, "email"));
                if (owner != null && owner != account)
                    return Refusal(CodeEmailTaken, "An account with this email already exists.");
                Merge(account.Profile, user);
                account.Password = Text(user, "password") ?? account.Password;
                return new { code = CodeOk, status = "success", message = "Your profile has been updated.", user = UserJson(account, token) };
            }
        }

        /// <summary>
        /// Keeps each day record of SyncReqeustPayloadModel under its card and date, so syncing the
        /// same day again replaces it.
        /// </summary>
        public object Sync(Account account, JsonObject body)
        {
            if (body["ResponseCardsList"] is not JsonArray list)
                return new { code = CodeBadRequest, status = false, message = "There are no records to sync." };
            lock (sync)
            {
                foreach (JsonObject record in list.OfType<JsonObject>())
                    account.DayRecords[record["CardId"] + "|" + record["Date"]] = record.DeepClone();
                return new { code = CodeOk, status = true, message = list.Count + " record(s) synced, " + account.DayRecords.Count + " kept." };
            }
        }

        public object Videos(int version)
        {
            int current = (int)videos["versionNumber"];
            string message = version < current ? "New videos are available." : "The videos are up to date.";
            return new { code = CodeOk, status = "success", message, versionNumber = current, videosList = videos["videosList"].DeepClone() };
        }

        public object Categories()
        {
            var list = new JsonArray();
            foreach (JsonObject category in categories)
            {
                var copy = (JsonObject)category.DeepClone();
                copy.Remove("questions");
                list.Add(copy);
            }
            return new { code = CodeOk, status = "success", message = (string)null, categories = list };
        }

        /// <summary>
        /// The category's questions, each carrying the caller's answer if there is one.
        /// </summary>
        public object Questions(Account account, int categoryId)
        {
            JsonObject category = categories.OfType<JsonObject>().FirstOrDefault(c => (int)c["gcc_id"] == categoryId);
            if (category == null)
                return new { code = CodeNotFound, status = "error", message = "There is no such category.", questions = (JsonArray)null };
            lock (sync)
            {
                var list = new JsonArray(category["questions"].AsArray().Select(q => (JsonNode)QuestionFor(account, (JsonObject)q)).ToArray());
                return new { code = CodeOk, status = "success", message = (string)null, questions = list };
            }
        }

        /// <summary>
        /// Marks each answer of GameAnswersRequestModel against the question's own answer: right adds
        /// the category's score, wrong takes it off (never below 0). A question counts once.
        /// </summary>
        public object Answer(Account account, JsonObject body)
        {
            if (body["answers"] is not JsonArray answers || answers.Count == 0)
                return new { code = CodeBadRequest, status = false, message = "No answers were sent.", leaderboard = (JsonNode)null };
            lock (sync)
            {
                GameStats stats = account.Stats ??= NewStats(account);
                int recorded = 0;
                foreach (JsonObject answer in answers.OfType<JsonObject>())
                {
                    int id = (int?)answer["gc_id"] ?? 0;
                    string given = Text(answer, "user_answer");
                    if (given == null || account.Answers.ContainsKey(id) || !questions.TryGetValue(id, out var known))
                        continue;
                    bool correct = given == (string)known.Question["gc_answer"];
                    int score = (int)known.Category["gcc_score"];
                    stats.TotalScore = correct ? stats.TotalScore + score : Math.Max(0, stats.TotalScore - score);
                    stats.TotalAnswersQuestions++;
                    stats.TotalCorrectAnswersQuestions += correct ? 1 : 0;
                    account.Answers[id] = new JsonObject
                    {
                        ["isAnswered"] = true,
                        ["user_answer"] = given,
                        ["is_correct"] = correct ? 1 : 0,
                        ["score"] = score,
                        ["answer_date"] = Text(answer, "answer_date") ?? Now()
                    };
                    recorded++;
                }
                stats.CurrentLevel = Math.Max(Math.Max(stats.CurrentLevel, (int?)body["current_level"] ?? 0), stats.TotalScore / 1000);
                stats.UpdatedAt = Now();
                return new { code = CodeOk, status = true, message = recorded + " answer(s) recorded.", leaderboard = StatsJson(account) };
            }
        }

        /// <summary>
        /// The categories where the caller has answered, with their answered questions.
        /// </summary>
        public object AnsweredCategories(Account account)
        {
            var list = new JsonArray();
            lock (sync)
            {
                foreach (JsonObject category in categories)
                {
                    JsonArray all = category["questions"].AsArray();
                    JsonNode[] answered = all.Where(q => account.Answers.ContainsKey((int)q["gc_id"])).Select(q => (JsonNode)QuestionFor(account, (JsonObject)q)).ToArray();
                    if (answered.Length > 0)
                        list.Add(new JsonObject { ["gcc_title"] = (string)category["gcc_title"], ["gc_title"] = (string)category["gc_title"], ["questions_count"] = all.Count, ["answers"] = new JsonArray(answered) });
                }
            }
            return new { code = CodeOk, status = "success", message = (string)null, categories = list };
        }

        public object MyStats(Account account)
        {
            lock (sync)
            {
                return new { code = CodeOk, status = true, message = (string)null, leaderboard = StatsJson(account) };
            }
        }

        /// <summary>
        /// Every player by score, highest first; page counts from 1.
        /// </summary>
        public object Leaders(int limit, int page)
        {
            limit = Math.Max(1, limit);
            page = Math.Max(1, page);
            lock (sync)
            {
                List<Account> players = accounts.Where(a => a.Stats != null).OrderByDescending(a => a.Stats.TotalScore).ThenBy(a => a.Id).ToList();
                var list = new JsonArray(players.Skip((page - 1) * limit).Take(limit).Select(StatsJson).ToArray());
                return new { code = CodeOk, status = "success", message = (string)null, totalCount = players.Count, leaderboards = list };
            }
        }

        /// <summary>
        /// Adds a question's key code (fkc_id) to the caller's quick strat.
        /// </summary>
        public object AddQuickStrat(Account account, JsonObject body)
        {
            string key = Text(body, "fkc_id");
            if (key == null || !questions.Values.Any(q => (string)q.Question["fkc_id"] == key))
                return new { code = CodeNotFound, status = false, message = "There is no key action with this code." };
            lock (sync)
            {
                bool added = account.QuickStrat.Add(key);
                return new { code = CodeOk, status = true, message = added ? "Added to your Quick Strat." : "It is already in your Quick Strat." };
            }
        }

        Account Find(string email)
        {
            return email == null ? null : accounts.FirstOrDefault(a => string.Equals(Text(a.Profile, "email"), email, StringComparison.OrdinalIgnoreCase));
        }

        object SignedIn(Account account, string message)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = account;
            return new { code = CodeOk, status = "success", message, user = UserJson(account, token) };
        }

        static object Refusal(int code, string message)
        {
            return new { code, status = "error", message, error = message };
        }

        static JsonObject UserJson(Account account, string token)
        {
            var user = (JsonObject)account.Profile.DeepClone();
            user["id"] = account.Id;
            user["token"] = token;
            return user;
        }

        /// <summary>
        /// Copies the fields that carry a value; id, token and password are the service's own.
        /// </summary>
        static void Merge(JsonObject profile, JsonObject user)
        {
            foreach (KeyValuePair<string, JsonNode> field in user)
            {
                if (field.Value != null && field.Key != "id" && field.Key != "token" && field.Key != "password")
                    profile[field.Key] = field.Value.DeepClone();
            }
        }

        JsonObject QuestionFor(Account account, JsonObject question)
        {
            var copy = (JsonObject)question.DeepClone();
            copy["gcc_id"] = (int)questions[(int)question["gc_id"]].Category["gcc_id"];
            if (account.Answers.TryGetValue((int)question["gc_id"], out JsonObject answer))
            {
                foreach (KeyValuePair<string, JsonNode> field in answer)
                    copy[field.Key] = field.Value.DeepClone();
            }
            return copy;
        }

        static GameStats NewStats(Account account)
        {
            return new GameStats { Id = account.Id, UserId = account.Id, CreatedAt = Now(), UpdatedAt = Now() };
        }

        static JsonNode StatsJson(Account account)
        {
            GameStats stats = account.Stats ?? NewStats(account);
            stats.Name = (Text(account.Profile, "first_name") + " " + Text(account.Profile, "last_name")).Trim();
            return JsonSerializer.SerializeToNode(stats, SnakeCase);
        }

        static string Text(JsonObject json, string name)
        {
            return json[name] is JsonValue value && value.TryGetValue(out string text) && text.Length > 0 ? text : null;
        }

        static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// A baseline greyscale JPEG of one flat mid-grey: every 8x8 block is "DC difference 0,
        /// end of block", each the one-bit code 0 of a one-entry Huffman table.
        /// </summary>
        static byte[] BlankJpeg(int width, int height)
        {
            var jpeg = new List<byte> { 0xFF, 0xD8, 0xFF, 0xDB, 0x00, 0x43, 0x00 };
            jpeg.AddRange(Enumerable.Repeat((byte)1, 64));
            jpeg.AddRange(new byte[] { 0xFF, 0xC0, 0x00, 0x0B, 0x08, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 0x01, 0x01, 0x11, 0x00 });
            foreach (byte tableClass in new byte[] { 0x00, 0x10 })
            {
                // One code of length 1, then fifteen zero counts and the symbol 0x00.
                jpeg.AddRange(new byte[] { 0xFF, 0xC4, 0x00, 0x14, tableClass, 0x01 });
                jpeg.AddRange(new byte[16]);
            }
            jpeg.AddRange(new byte[] { 0xFF, 0xDA, 0x00, 0x08, 0x01, 0x01, 0x00, 0x00, 0x3F, 0x00 });
            int bits = ((width + 7) / 8) * ((height + 7) / 8) * 2;
            jpeg.AddRange(new byte[bits / 8]);
            if (bits % 8 != 0)
                jpeg.Add((byte)(0xFF >> (bits % 8)));
            jpeg.AddRange(new byte[] { 0xFF, 0xD9 });
            return jpeg.ToArray();
        }
    }
}
