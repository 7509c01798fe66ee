using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

public class GameTests {
    static GameController Game => Field.Game;
    static HudController Hud => Field.Game.hud;
    static Transform Combine => Field.Game.player.transform;

    static void Start(string apiBase = null) {
        // Axes are reset because the Input values persist from earlier tests. The game starts
        // paused, and PauseGame toggles it back to running.
        Field.Build(apiBase ?? FreeAddress());
        Input.SetAxis("Vertical", 0);
        Input.SetAxis("Horizontal", 0);
        Engine.Run(Engine.Frame);
        Game.PauseGame();
    }

    static GameObject Place(GameObject prefab, float x, float y) {
        return UnityEngine.Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.Euler(0, 0, 0));
    }

    static void EndAfterAKill() {
        // An alien one unit ahead is run over in one frame, so the score is not zero.
        Place(Game.enemies[0], 0, 1);
        Engine.Run(Engine.Frame);
        Game.GameOver();
    }

    /// <summary>
    /// Polls for up to 300 frames with 10 ms sleeps, which gives HTTP replies a few seconds of real
    /// time. The final assert fails if the condition never holds.
    /// </summary>
    static void Until(Func<bool> done) {
        for (int i = 0; i < 300 && !done(); i++) {
            Engine.Run(Engine.Frame);
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    /// <summary>
    /// Each board row is three texts: [0] is yellow only on the player's own row, [1] is the name
    /// and [2] is the score. A row reads as "ann 10 *".
    /// </summary>
    static string[] Rows() {
        return Hud.scoreBoardScrollView.content.gameObject.GetComponentsInChildren<TextMeshProUGUI>().Chunk(3)
            .Select(row => $"{row[1].text} {row[2].text}{(row[0].color == Color.yellow ? " *" : "")}").ToArray();
    }

    /// <summary>
    /// Binding port 0 lets the OS pick a free port, which is released again for the server to take.
    /// When no server is started, nothing listens on this address, so score requests fail.
    /// </summary>
    static string FreeAddress() {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}";
    }

    static string Server() {
        string address = FreeAddress();
        // The server runs on a background thread so it cannot keep the test process alive once the
        // tests finish.
        new Thread(() => Assembly.Load("ScoreServer").EntryPoint.Invoke(null, new object[] { new[] { "--urls", address } })) { IsBackground = true }.Start();
        using var client = new HttpClient();
        for (int i = 1; i <= 8; i++) {
            string score = $"{{\"player\":\"p{i}\",\"score\":{20 * i}}}";
            // Each post is retried every 50 ms until it succeeds, so this loop also waits for the
            // server to start. The seeded scores are p1..p8 with 20..160 points, so a single kill
            // worth 10 always ranks last.
            while (!client.PostAsync(address + "/api/v1/score/submit", new StringContent(score, Encoding.UTF8, "application/json")).ContinueWith(t => t.IsCompletedSuccessfully).Result) {
                Thread.Sleep(50);
            }
        }
        return address + "/api/v1";
    }

    [Fact]
    public void StartsPausedAndEscapeToggles() {
        Field.Build(FreeAddress());
        Input.SetAxis("Vertical", 1);
        Engine.Run(1);
        Assert.True(Hud.pauseMenu.activeSelf);
        Assert.Equal(0, Combine.position.y);
        Game.PauseGame();
        Engine.Run(Engine.Frame);
        Assert.False(Hud.pauseMenu.activeSelf);
        Assert.True(Combine.position.y > 0);
        Input.PressButton("Cancel");
        Engine.Run(Engine.Frame);
        Assert.True(Hud.pauseMenu.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Input.PressButton("Cancel");
        Engine.Run(Engine.Frame);
        Assert.False(Hud.pauseMenu.activeSelf);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void DrivesSteersCoastsAndReverses() {
        Start();
        // Pushes the next spawn far out so no obstacle gets in the way.
        Game.spawnFrequency = 1000;
        Input.SetAxis("Vertical", 1);
        // Two seconds are enough to reach top speed before the distance over one second is
        // measured.
        Engine.Run(2);
        float y = Combine.position.y;
        Engine.Run(1);
        Assert.Equal(Game.player.maxSpeed, Combine.position.y - y, 2);
        Input.SetAxis("Horizontal", 1);
        Engine.Run(0.5f);
        Assert.True(Combine.up.x > 0.5f);
        Input.SetAxis("Vertical", 0);
        Engine.Run(3);
        Vector3 stop = Combine.position;
        Quaternion heading = Combine.rotation;
        Engine.Run(1);
        Assert.Equal(stop, Combine.position);
        Assert.Equal(heading, Combine.rotation);
        Input.SetAxis("Horizontal", 0);
        Input.SetAxis("Vertical", -1);
        Engine.Run(2);
        stop = Combine.position;
        Engine.Run(1);
        // minSpeed is negative, so the reverse distance is its negation.
        Assert.Equal(-Game.player.minSpeed, (Combine.position - stop).magnitude, 2);
    }

    [Fact]
    public void WrapsAtTheEdgesAndStopsTheCamera() {
        Start();
        Combine.position = new Vector3(95, -95, 0);
        Engine.Run(Engine.Frame);
        // At 95 the camera is held at 90, so it never shows past the edge at 100.
        Assert.Equal(new Vector3(90, -90, -Game.camDistance), Game.cam.position);
        Combine.position = new Vector3(101, 5, 0);
        Engine.Run(Engine.Frame);
        Assert.Equal(new Vector3(-100, 5, 0), Combine.position);
        Combine.position = new Vector3(5, -101, 0);
        Engine.Run(Engine.Frame);
        Assert.Equal(new Vector3(5, 100, 0), Combine.position);
    }

    [Fact]
    public void SpawnsAGroupAheadAndCullsStrays() {
        foreach (float heading in new[] { 45f, 135f, 225f, 315f }) {
            Start();
            Combine.Rotate(0, 0, heading);
            // The first spawn comes startTimeAdjustment earlier than spawnFrequency. The extra 0.1
            // s lets it happen.
            Engine.Run(Game.spawnFrequency - Game.startTimeAdjustment + 0.1f);
            Vector3 group = Assert.Single(GameObject.FindGameObjectsWithTag("Obstacle")).transform.position;
            Vector3 ahead = group - Combine.position;
            Assert.InRange(ahead.magnitude, Game.minSpawnDistance + Game.spawnRange - 0.01f, Game.minSpawnDistance + 2 * Game.spawnRange + 0.01f);
            // A non-negative dot product with the heading means the group spawned ahead.
            Assert.True(ahead.x * Combine.up.x + ahead.y * Combine.up.y > -0.01f);
            GameObject[] aliens = GameObject.FindGameObjectsWithTag("Prey");
            Assert.InRange(aliens.Length, Game.minAliens, Game.maxAliens);
            Assert.All(aliens, alien => Assert.True((alien.transform.position - group).magnitude <= Game.spawnRadius));
        }
        Start();
        // Nine obstacles on a radius-27.5 arc from -90° to 70° in 20° steps, where 0° is straight
        // up. The next group must still keep spawnRadius plus each collider's radius clear of
        // them.
        var taken = Enumerable.Range(0, 9).Select(i => (20 * i - 90) * Mathf.Deg2Rad).Select(a => Place(Game.obstacles[0], 27.5f * Mathf.Sin(a), 27.5f * Mathf.Cos(a))).ToList();
        Engine.Run(Game.spawnFrequency - Game.startTimeAdjustment + 0.1f);
        Vector3 free = GameObject.FindGameObjectsWithTag("Obstacle").Except(taken).Single().transform.position;
        Assert.All(taken, o => Assert.True((o.transform.position - free).magnitude >= Game.spawnRadius + o.GetComponent<Collider2D>().radius));
        GameObject stray = Place(Game.enemies[0], Game.worldWidth, 0);
        Engine.Run(Engine.Frame);
        Assert.DoesNotContain(stray, GameObject.FindGameObjectsWithTag("Prey"));
    }

    [Fact]
    public void AliensInRangeFlee() {
        Start();
        GameObject near = Place(Game.enemies[0], 0, 10);
        GameObject far = Place(Game.enemies[0], 0, 50);
        Engine.Run(1);
        Assert.True(near.transform.position.y > 11);
        Assert.Equal(new Vector3(0, 50, 0), far.transform.position);
    }

    [Fact]
    public void RunningOverAnAlienScoresTimesTheMultiplier() {
        Start();
        int score = Place(Game.enemies[0], 0, 1).GetComponent<Walker>().score;
        Engine.Run(Engine.Frame);
        Assert.Equal($"{score}", Hud.scoreText.text);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Prey"));
        Assert.Equal("x2", Hud.multiplierText.text);
        Place(Game.enemies[0], 0, 1);
        Engine.Run(Engine.Frame);
        // The second kill counts double at x2.
        Assert.Equal($"{score + 2 * score}", Hud.scoreText.text);
    }

    [Fact]
    public void HittingAnObstacleSlowsForAWhileAndStartsTheDecay() {
        Start();
        float maxSpeed = Game.player.maxSpeed;
        Obstacle obstacle = Place(Game.obstacles[0], 0, 1).GetComponent<Obstacle>();
        Engine.Run(0.5f);
        Assert.Equal(maxSpeed * (1 - obstacle.slowdown), Game.player.maxSpeed);
        Assert.True(Hud.progress.value < 0.5f);
        Engine.Run(obstacle.slowdownDuration);
        Assert.Equal(maxSpeed, Game.player.maxSpeed);
    }

    [Fact]
    public void MultiplierDecaysStepByStepToGameOver() {
        Start();
        Place(Game.enemies[0], 0, 1);
        Engine.Run(Game.multiplierGracePeriod - 0.5f);
        Assert.Equal("x2", Hud.multiplierText.text);
        Assert.Equal(0, Hud.progress.value);
        Engine.Run(1);
        Assert.Equal("x1", Hud.multiplierText.text);
        Assert.InRange(Hud.progress.value, 0.5f, 0.99f);
        Engine.Run(10);
        Assert.True(Hud.gameOverMenu.activeSelf);
        Assert.False(Hud.startButton.activeSelf);
        Assert.Equal(0, Time.timeScale);
    }

    [Fact]
    public void GameOverSubmitsTheScoreAndShowsTheBoard() {
        string api = Server();
        Start(api);
        EndAfterAKill();
        Assert.True(Hud.scoreSubmission.activeSelf);
        Hud.nameText.text = "ann";
        Hud.SubmitScore();
        Assert.True(Hud.scoreBoardLoadingIcon.activeSelf);
        Until(() => !Hud.scoreBoardLoadingIcon.activeSelf);
        Assert.Equal(Enumerable.Range(1, 8).Reverse().Select(i => $"p{i} {20 * i}").Append("ann 10 *"), Rows());
        // The expected offset is row count × 30 − 200, so 9 rows give 70.
        Assert.Equal(9 * 30 - 200, Hud.scoreBoardScrollView.content.anchoredPosition.y);
        Hud.ShowSubmissionDialog();
        Hud.nameText.text = "bo";
        Hud.SubmitScore();
        Until(() => !Hud.scoreBoardLoadingIcon.activeSelf);
        Assert.Equal(Enumerable.Range(1, 8).Reverse().Select(i => $"p{i} {20 * i}").Append("ann 10").Append("bo 10 *"), Rows());
        Assert.Equal(10 * 30 - 200, Hud.scoreBoardScrollView.content.anchoredPosition.y);

        Start(api);
        // Game over with zero score skips the name dialog but still loads the board.
        Game.GameOver();
        Assert.False(Hud.scoreSubmission.activeSelf);
        Until(() => !Hud.scoreBoardLoadingIcon.activeSelf);
        Assert.Equal(10, Rows().Length);
        Assert.DoesNotContain(Rows(), row => row.EndsWith("*"));

        Start(api);
        EndAfterAKill();
        Hud.SubmitScore();
        Until(() => !Hud.scoreBoardLoadingIcon.activeSelf);
        Assert.DoesNotContain(Rows(), row => row.EndsWith("*"));
    }

    [Fact]
    public void ServerErrorsShowInTheErrorDialog() {
        Start();
        EndAfterAKill();
        Hud.nameText.text = "ann";
        Hud.SubmitScore();
        Until(() => !Hud.scoreBoardLoadingIcon.activeSelf);
        Assert.True(Hud.scoreError.activeSelf);
        Assert.StartsWith("An error occurred:\n", Hud.scoreErrorText.text);
        Assert.Empty(Rows());
        Hud.CloseError();
        Assert.False(Hud.scoreError.activeSelf);

        // The server answers this path with "No such path."
        Start(Server() + "/missing");
        Game.GameOver();
        Until(() => !Hud.scoreBoardLoadingIcon.activeSelf);
        Assert.Equal("An error occurred:\nNo such path.", Hud.scoreErrorText.text);
    }

    [Fact]
    public void NewGameBuildsTheSceneAgain() {
        Start();
        EndAfterAKill();
        GameController old = Game;
        Hud.NewGame();
        // The test allows two frames for the rebuilt scene.
        Engine.Run(2 * Engine.Frame);
        Assert.NotSame(old, Game);
        Assert.Single(GameObject.FindGameObjectsWithTag("Player"));
        Assert.Equal("0", Hud.scoreText.text);
        Assert.Equal("x1", Hud.multiplierText.text);
        Assert.True(Hud.startButton.activeSelf);
        Assert.Equal(0, Time.timeScale);
    }
}
