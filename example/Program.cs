using System;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;

Field.Build(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/api/v1");
GameController shown = null;
float clock = 0;
Play(Engine.Frame);
for (string line; (line = Console.ReadLine()) != null;) {
    string[] words = line.Trim().Split(' ', 2);
    float[] values = words[0] is "drive" or "wait" ? words[1].Split(' ').Select(float.Parse).ToArray() : null;
    HudController hud = Field.Game.hud;
    if (words[0] == "drive") {
        Input.SetAxis("Vertical", values[0]);
        Input.SetAxis("Horizontal", values[1]);
    } else if (words[0] == "esc") {
        Input.PressButton("Cancel");
    } else if (words[0] == "type") {
        hud.nameText.text = words.Length > 1 ? words[1] : "";
    } else if (words[0] == "click") {
        Action click = words[1] switch {
            "start" => Field.Game.PauseGame,
            "newgame" => hud.NewGame,
            "submit" => hud.SubmitScore,
            "entername" => hud.ShowSubmissionDialog,
            "closeerror" => hud.CloseError,
            _ => () => Console.WriteLine("no such button")
        };
        click();
    } else if (words[0] != "wait") {
        Console.WriteLine("commands: drive V H S, wait S, esc, type TEXT, click start|newgame|submit|entername|closeerror");
    }
    Play(values?.Last() ?? Engine.Frame);
    Input.SetAxis("Vertical", 0);
    Input.SetAxis("Horizontal", 0);
}

void Play(float seconds) {
    for (int i = 0; i < Math.Round(seconds / Engine.Frame); i++) {
        Engine.Run(Engine.Frame);
        clock = shown == Field.Game ? clock + Time.deltaTime : 0;
        shown = Field.Game;
        Thread.Sleep(1000 / 60);
    }
    Show();
}

void Show() {
    HudController hud = Field.Game.hud;
    Transform combine = Field.Game.player.transform;
    Console.WriteLine($"time {clock:0.0}s{(Time.timeScale == 0 ? " paused" : "")} | combine at ({combine.position.x:0.0}, {combine.position.y:0.0}) heading {(combine.rotation.eulerAngles.z % 360 + 360) % 360:0}°"
        + $" | score {hud.scoreText.text} {hud.multiplierText.text} progress {hud.progress.value:0.00}");
    var near = GameObject.FindGameObjectsWithTag("Prey").Concat(GameObject.FindGameObjectsWithTag("Obstacle"))
        .Select(o => (o.tag == "Prey" ? "alien" : "obstacle", o.transform.position - combine.position)).Where(o => o.Item2.magnitude < 40);
    Console.WriteLine("near: " + string.Join(", ", near.Select(o => $"{o.Item1} ({o.Item2.x:0.0}, {o.Item2.y:0.0})")));
    var menus = new[] { (hud.pauseMenu, "pause menu"), (hud.startButton, "start button"), (hud.gameOverMenu, "game over"), (hud.scoreSubmission, "name dialog"),
        (hud.scoreError, "error"), (hud.scoreBoard, "scoreboard"), (hud.scoreBoardLoadingIcon, "loading") };
    Console.WriteLine("shows: " + string.Join(", ", menus.Where(m => m.Item1.activeSelf && m.Item1.transform.parent.gameObject.activeSelf).Select(m => m.Item2)));
    if (hud.scoreError.activeSelf) {
        Console.WriteLine(hud.scoreErrorText.text);
    }
    if (hud.scoreBoard.activeSelf) {
        foreach (TextMeshProUGUI[] row in hud.scoreBoardScrollView.content.gameObject.GetComponentsInChildren<TextMeshProUGUI>().Chunk(3)) {
            Console.WriteLine($"  {row[0].text}. {row[1].text} {row[2].text}{(row[0].color == Color.yellow ? "   <- yellow" : "")}");
        }
    }
    Console.WriteLine();
}
