// Stand-in for the NorlaTia web service: a minimal API on the address given with --urls that answers
// the library's clients under /api/v1/ and serves the file repository, working on Store's data.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;

namespace NorlaTia.Server
{
    public static class NorlaTiaServer
    {
        /// <summary>
        /// The path shapes of AppConfig's BaseUrl and ImagesBaseURL.
        /// </summary>
        const string Api = "/api/v1/";
        const string Repository = "/data-importer/filemanager/repository/";

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Starts the service on url and returns once it listens; tests host it in their process.
        /// </summary>
        public static WebApplication Start(string url)
        {
            WebApplication app = Build(new[] { "--urls", url });
            app.Start();
            return app;
        }

        static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            // Field names go out as written, which is how the library's Newtonsoft models name them.
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            WebApplication app = builder.Build();
            var store = new Store(Path.Combine(AppContext.BaseDirectory, "data"));

            app.MapPost(Api + "createUser", (JsonObject body) => store.Register(body));
            app.MapPost(Api + "login", (JsonObject body) => store.Login(body));
            app.MapPost(Api + "resetPassword", (JsonObject body) => store.ResetPassword(body));
            app.MapPost(Api + "updateUser", (HttpRequest request, JsonObject body) =>
                AsUser(store, request, account => store.UpdateProfile(account, body, Store.Token(request))));
            app.MapPost(Api + "syncRecord", (HttpRequest request, JsonObject body) =>
                AsUser(store, request, account => store.Sync(account, body)));
            app.MapGet(Api + "getVideos/{version:int}", (int version) => store.Videos(version));

            app.MapGet(Api + "game/categories", (HttpRequest request) =>
                AsUser(store, request, account => store.Categories()));
            app.MapGet(Api + "game/{id:int}/questions", (HttpRequest request, int id) =>
                AsUser(store, request, account => store.Questions(account, id)));
            app.MapPost(Api + "game/question", (HttpRequest request, JsonObject body) =>
                AsUser(store, request, account => store.Answer(account, body)));
            app.MapGet(Api + "game/my-answered-categories", (HttpRequest request) =>
                AsUser(store, request, account => store.AnsweredCategories(account)));
            app.MapGet(Api + "game/my-leaderboard", (HttpRequest request) =>
                AsUser(store, request, account => store.MyStats(account)));
            app.MapGet(Api + "game/leaderboard", (HttpRequest request, [FromQuery(Name = "_limit")] int? limit, [FromQuery(Name = "_page")] int? page) =>
                AsUser(store, request, account => store.Leaders(limit ?? 10, page ?? 1)));
            app.MapPost(Api + "game/add-key-code-to-my-quick-strat", (HttpRequest request, JsonObject body) =>
                AsUser(store, request, account => store.AddQuickStrat(account, body)));

            app.MapGet(Repository + "Meditations.txt", () => Results.Text(store.Meditations, "text/plain"));
            app.MapGet(Repository + "{**path}", (string path) =>
                store.HasFile(path) ? Results.File(store.Placeholder, "image/jpeg") : Results.NotFound());
            return app;
        }

        /// <summary>
        /// Answers for the account whose Bearer token the request carries, or 401 without one.
        /// </summary>
        static IResult AsUser(Store store, HttpRequest request, Func<Account, object> answer)
        {
            Account account = store.Caller(Store.Token(request));
            return account == null ? Results.Unauthorized() : Results.Json(answer(account));
        }
    }
}
