// The scene as Unity's editor would hold it: the game's objects, their fields and the prefabs they spawn.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Field {
    public static GameController Game;

    public static void Build(string apiBase) {
        SceneManager.Register("Field", () => {
            var sounds = new List<AudioClip> { new AudioClip() };
            var game = Make().AddComponent<GameController>();
            var player = Make(tag: "Player").AddComponent<Combine>();
            var score = Make().AddComponent<ScoreController>();
            var hud = Make().AddComponent<HudController>();

            player.maxHp = 100;
            player.game = game;
            player.hud = hud;
            player.audioPlayer = player.gameObject.AddComponent<AudioSource>();
            player.emitter = Add<ParticleSystem>(player.gameObject);
            player.gameObject.AddComponent<Collider2D>().radius = 2;

            var input = Make().AddComponent<InputController>();
            input.player = player;
            input.game = game;

            game.spawnFrequency = 5;
            game.startTimeAdjustment = 2;
            game.minAliens = 2;
            game.maxAliens = 5;
            game.musicVolume = 0.5f;
            game.scoreMultipliers = new List<int> { 1, 2, 3, 5 };
            game.multiplierThreshholds = new List<float> { 20, 40, 80, 160 };
            game.multiplierFalloffTimes = new List<float> { 8, 6, 5, 4 };
            game.decreaseFactors = new List<float> { 1, 0.005f };
            game.hud = hud;
            game.score = score;
            game.player = player;
            game.cam = Make().transform;
            game.introAudio = game.gameplayMusicLoop = game.menuMusicLoop = sounds[0];

            var alien = Engine.Prefab(Make(tag: "Prey"));
            var walker = alien.AddComponent<Walker>();
            walker.score = 10;
            walker.maxSpeed = 4;
            walker.acceleration = 4;
            walker.blood = Add<ParticleSystem>(alien);
            walker.deathSounds = walker.aliveSounds = sounds;
            alien.AddComponent<AudioSource>();
            var prey = alien.AddComponent<PreyController>();
            prey.prey = walker;
            prey.detectionRange = 15;
            alien.AddComponent<Collider2D>().radius = 1;
            game.enemies = new List<GameObject> { alien };

            var rock = Engine.Prefab(Make(tag: "Obstacle"));
            var obstacle = rock.AddComponent<Obstacle>();
            obstacle.slowdown = 0.5f;
            obstacle.slowdownDuration = 3;
            obstacle.rubble = Add<ParticleSystem>(rock);
            obstacle.ramSounds = sounds;
            rock.AddComponent<Collider2D>().radius = 2;
            game.obstacles = new List<GameObject> { rock };

            score.hud = hud;
            score.apiBase = apiBase;
            hud.player = player;
            hud.gameController = game;
            hud.score = score;
            hud.progress = Add<Slider>(hud.gameObject);
            hud.pauseMenu = Make(hud.gameObject);
            hud.startButton = Make(hud.pauseMenu);
            hud.gameOverMenu = Make(hud.gameObject, false);
            hud.scoreSubmission = Make(hud.gameObject, false);
            hud.nameText = Add<TMP_InputField>(hud.scoreSubmission);
            hud.scoreError = Make(hud.gameObject, false);
            hud.scoreErrorText = Add<TextMeshProUGUI>(hud.scoreError);
            hud.scoreBoard = Make(hud.gameObject, false);
            hud.scoreBoardLoadingIcon = Rect(hud.scoreBoard, 40).gameObject;
            hud.scoreBoardScrollView = Add<ScrollRect>(hud.scoreBoard);
            hud.scoreBoardScrollView.viewport = Rect(hud.scoreBoardScrollView.gameObject, 200);
            hud.scoreBoardScrollView.content = Rect(hud.scoreBoardScrollView.viewport.gameObject, 0);
            hud.scoreBoardEntry = Rect(hud.scoreBoardScrollView.content.gameObject, 30).gameObject;
            hud.scoreBoardEntry.SetActive(false);
            hud.scoreBoardEntry.AddComponent<Image>().enabled = false;
            for (int i = 0; i < 3; i++) {
                Add<TextMeshProUGUI>(hud.scoreBoardEntry);
            }
            hud.scoreText = Add<TextMeshProUGUI>(hud.gameObject);
            hud.scoreText.text = "0";
            hud.multiplierText = Add<TextMeshProUGUI>(hud.gameObject);
            hud.multiplierText.text = "x1";
            Game = game;
        });
    }

    static GameObject Make(GameObject parent = null, bool active = true, string tag = "Untagged") {
        var o = new GameObject { tag = tag };
        o.transform.SetParent(parent?.transform);
        o.SetActive(active);
        return o;
    }

    static T Add<T>(GameObject parent) where T : Component, new() {
        return Make(parent).AddComponent<T>();
    }

    static RectTransform Rect(GameObject parent, float height) {
        var rectTransform = Add<RectTransform>(parent);
        rectTransform.rect.height = height;
        return rectTransform;
    }
}
