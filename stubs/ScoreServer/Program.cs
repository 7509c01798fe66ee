// Stand-in for the online scoreboard that ScoreController calls: scores kept in memory, no token checked.
var app = WebApplication.Create(args);
var scores = new List<ScoreRes>();

app.MapPost("/api/v1/score/submit", (Score score) => {
    if (string.IsNullOrEmpty(score.player)) {
        return Status(400, "A score needs a player.");
    }
    lock (scores) {
        var result = new ScoreRes(scores.Count + 1, score.player, score.score, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        scores.Add(result);
        return Results.Json(result);
    }
});
app.MapGet("/api/v1/score/list", () => {
    lock (scores) {
        return Results.Json(scores.OrderByDescending(s => s.score).ToArray());
    }
});
app.MapFallback(() => Status(404, "No such path."));
app.Run(app.Configuration["urls"] ?? "http://127.0.0.1:5080");

static IResult Status(int status, string message) => Results.Json(new { status, message }, statusCode: status);

record Score(string player, int score);
record ScoreRes(int id, string player, int score, long time);
