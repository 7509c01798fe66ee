/*
 * Runs the game loop for a rectangular world centred on the origin. While unpaused it wraps the
 * player and camera at the edges, spawns groups of obstacles and enemies ahead of the player on a
 * timer, destroys prey that leave the world, and lets the score multiplier decay. AddScore raises
 * the score and the progress toward the next multiplier level, while StartDecreasing or the grace
 * timer starts the decay, and falling below the lowest level ends the game. Start schedules the
 * intro and looping music, places the camera, then pauses, so play begins paused until PauseGame
 * toggles it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
{
    public float worldWidth = 200f;
    public float worldHeight = 200f;
    public float minSpawnDistance = 20f;
    public float spawnRange = 5f; // from minSpawnDistance up to this value
    public float maxSpawnAngle = 90f; // in degrees relative to current front
    public float spawnRadius = 5f;
    public float spawnFrequency = 10;
    public float startTimeAdjustment = 7f;
    [Tooltip("Time in seconds before the multiplier starts decreasing.")]
    public float multiplierGracePeriod = 10f;
    public float camToleranceX = 10f;
    public float camToleranceY = 10f;
    public float camDistance = 10f;
    /// <summary>
    /// World bounds, set in Start to half the width and height on each side of the origin.
    /// </summary>
    protected float minX;
    protected float minY;
    protected float maxX;
    protected float maxY;
    [Tooltip("Starting value of the progress to the next modifier. Should be between 0 and 1.")]
    public float multiplierProgress = 0.5f;

    public int minAliens;
    public int maxAliens;
    public float musicVolume;
    [Tooltip("List of the steps in which Multipliers increase. Should be as long as Multiplier Threshholds List.")]
    public List<int> scoreMultipliers;
    [Tooltip("List of values how much score needs to be earned before the next multiplier is reached. Should be as long as Score Multipliers List.")]
    public List<float> multiplierThreshholds;
    [Tooltip("Time in seconds that it takes for the multiplier to decrease from this level. Should be as long as Score Multipliers List.")]
    public List<float> multiplierFalloffTimes;
    [Tooltip("The factors for how the decrease of the multiplier progress scales with time. Entry 0 is flat, entry 1 scales linearly, entry 2 scales by time squared etc. All factors are added together.")]
    public List<float> decreaseFactors;

    // Controllers
    protected bool gamePaused;
    protected bool gameOver;

    /// <summary>
    /// Shared index into scoreMultipliers, multiplierThreshholds and multiplierFalloffTimes; going
    /// below zero triggers GameOver.
    /// </summary>
    protected int multiplierIndex;
    protected float multiplierTimer;
    protected bool multiplierDecreasing;
    protected float spawnTimer;
    protected float globalTimer;

    public HudController hud;
    public ScoreController score;
    public Combine player;
    public Transform cam;

    public List<GameObject> enemies;
    public List<GameObject> obstacles;

    public AudioClip introAudio;
    public AudioClip gameplayMusicLoop;
    public AudioClip menuMusicLoop;
    
    void Start()
    {
        // Starting spawnTimer at startTimeAdjustment brings the first group sooner: with defaults
        // 7 and 10 it comes after about 3 seconds of play.
        spawnTimer = startTimeAdjustment;
        minX = -worldWidth/2f;
        minY = -worldHeight/2f;
        maxX = worldWidth/2f;
        maxY = worldHeight/2f;

        AudioSource introSource = this.gameObject.AddComponent<AudioSource>();
        AudioSource musicSource = this.gameObject.AddComponent<AudioSource>();
        introSource.clip = introAudio;
        musicSource.clip = gameplayMusicLoop;

        // Intro length in seconds is sample count over sample rate; the loop is scheduled on the
        // DSP clock exactly that long after the intro starts, so the music continues without a
        // gap. Both start 0.2 seconds ahead so the scheduled times lie in the future.
        double firstClipLength = ((double)introSource.clip.samples / introSource.clip.frequency);
        double startTime = AudioSettings.dspTime + 0.2;

        introSource.loop = false;
        introSource.clip = introAudio;
        introSource.volume = musicVolume;
        introSource.PlayScheduled(startTime);

        musicSource.loop = true;
        musicSource.volume = musicVolume;
        musicSource.PlayScheduled(startTime + firstClipLength);

        cam.transform.position = new Vector3(0, 0, -camDistance);
        // gamePaused starts false, so this call pauses: timeScale becomes 0 and the pause menu
        // shows.
        PauseGame();
    }

    // Update is called once per frame
    void Update()
    {
        if (!gamePaused) {
            float deltaT = Time.deltaTime;
            globalTimer += deltaT;
            WorldWrap();

            spawnTimer += deltaT;
            // The timer is reset rather than reduced, so at most one group spawns per frame.
            if (spawnTimer > spawnFrequency) {
                SpawnGroup();
                spawnTimer = 0;
            }

            Cull("Prey");

            // decrease multiplier
            if (!multiplierDecreasing) {
                // Outside decay the timer counts the grace period since the last score; AddScore
                // and StartDecreasing reset it.
                multiplierTimer += deltaT;
                if (multiplierTimer > multiplierGracePeriod) {
                    StartDecreasing();
                }
            } else {
                // Decay rate is a polynomial in total unpaused play time, the sum of
                // decreaseFactors[i] * globalTimer^i, or 1 if the list is empty. E.g. factors [1,
                // 0.01] at 100 seconds give 1 + 1 = 2.
                float decreaseFactor = 0;
                if (decreaseFactors.Count < 1) {
                    decreaseFactor = 1;
                } else {
                    for (int i=0; i<decreaseFactors.Count; i++) {
                        decreaseFactor += (float)(decreaseFactors[i] * Math.Pow(globalTimer, i));
                    }
                }
                // A rate of 1 empties a full bar in multiplierFalloffTimes[multiplierIndex]
                // seconds; falloff 20 with rate 2 drains 0.1 per second.
                multiplierProgress -= decreaseFactor * (deltaT/multiplierFalloffTimes[multiplierIndex]);
                if (multiplierProgress <= 0) {
                    DecreaseMultiplier();
                }
            }
            hud.UpdateMultiplier();
        }
    }

    /// <summary>
    /// Finds every object with the tag and destroys those outside the open world rectangle, edges
    /// included.
    /// </summary>
    protected void Cull(string tag) {
        GameObject[] objects = GameObject.FindGameObjectsWithTag(tag);
        foreach (GameObject target in objects) {
            if (!IsInWorld(target.transform.position)) {
                UnityEngine.Object.Destroy(target);
            }
        }
    }

    protected bool IsInWorld(Vector3 location) {
        return (location.x > minX && location.x < maxX
                && location.y > minY && location.y < maxY);
    }

    /// <summary>
    /// The camera sits camDistance behind the player but stops camTolerance inside each edge; with
    /// width 200 and tolerance 10 its x stays within -90 to 90. A player past an edge is moved to
    /// the opposite edge with z reset to 0.
    /// </summary>
    protected void WorldWrap() {
        Vector3 playerPosition = player.transform.position;

        Vector3 camPosition = playerPosition - new Vector3(0, 0, camDistance);

        // move to other end
        if (playerPosition.x < minX+camToleranceX) {
            camPosition.x = minX+camToleranceX;

            if (playerPosition.x < minX) {
                player.transform.position = new Vector3(maxX, playerPosition.y, 0);
            }
        } 

        if (playerPosition.x > maxX-camToleranceX) {
            camPosition.x = maxX-camToleranceX;

            if (playerPosition.x > maxX) {
                player.transform.position = new Vector3(minX, playerPosition.y, 0);
            }
        }

        if (playerPosition.y < minY+camToleranceY) {
            camPosition.y = minY+camToleranceY;

            if (playerPosition.y < minY) {
                player.transform.position = new Vector3(playerPosition.x, maxY, 0);
            }
        }

        if (playerPosition.y > maxY-camToleranceY) {
            camPosition.y = maxY-camToleranceY;

            if (playerPosition.y > maxY) {
                player.transform.position = new Vector3(playerPosition.x, minY, 0);
            }
        }
        
        cam.position = camPosition;
    }

    /// <summary>
    /// Toggles pause by switching Time.timeScale between 0 and 1; once gameOver is set it does
    /// nothing, so the game stays frozen.
    /// </summary>
    public void PauseGame() {
        if (!gameOver) {
            if (gamePaused) {
                Time.timeScale = 1;
                hud.HidePauseMenu();
                gamePaused = false;
            } else {
                Debug.Log("pausing game");
                Time.timeScale = 0;
                hud.ShowPauseMenu();
                gamePaused = true;
            }
        }
    }

    /// <summary>
    /// Pauses first if needed so time stops, then sets gameOver, which locks PauseGame.
    /// </summary>
    public void GameOver() {
        if (!gamePaused) {
            PauseGame();
        }
        gameOver = true;
        hud.GameOver();
    }

    /// <summary>
    /// Adds number times the current multiplier and raises progress by number over the level's
    /// threshold, e.g. 10 points at threshold 50 add 0.2. Reaching 1 moves up a level keeping the
    /// excess, or caps at 1 on the last level. Any score cancels decay and restarts the grace
    /// period.
    /// </summary>
    public void AddScore(int number) {
        score.Current += number * scoreMultipliers[multiplierIndex];
        multiplierProgress += number / multiplierThreshholds[multiplierIndex];
        multiplierDecreasing = false;
        multiplierTimer = 0;

        if (multiplierProgress >= 1) {
            if (multiplierIndex == (scoreMultipliers.Count - 1)) {
                multiplierProgress = 1;
            } else {
                multiplierIndex ++;
                multiplierProgress -= 1;
                multiplierTimer = 0;
                multiplierDecreasing = false;
                hud.UpdateMultiplier();
            }
        }

        hud.UpdateScore();
    }

    /// <summary>
    /// Returns 0 once the index has fallen below zero, which happens just before game over.
    /// </summary>
    public int GetMultiplier() {
        if (multiplierIndex < 0) {
            return 0;
        }
        return scoreMultipliers[multiplierIndex];
    }

    public float GetMultiplierProgress() {
        return multiplierProgress;
    }

    public void StartDecreasing() {
        multiplierDecreasing = true;
        multiplierTimer = 0;
    }

    /// <summary>
    /// Drops one level with a full bar; falling past the lowest level ends the game instead.
    /// </summary>
    public void DecreaseMultiplier() {
        multiplierIndex --;
        Debug.Log("Decreasing Multiplier to " + multiplierIndex);
        if (multiplierIndex < 0) {
            GameOver();
        } else {
            multiplierProgress = 1;
            hud.UpdateMultiplier();
        }
    }

    /// <summary>
    /// Rotates the player's facing by a random angle within maxSpawnAngle either side, then goes
    /// out minSpawnDistance plus one to two times spawnRange: with defaults 25 to 30 units.
    /// </summary>
    protected void SpawnGroup() {
        float angle = (UnityEngine.Random.value - 0.5f)*2 * maxSpawnAngle;
        float sin = Mathf.Sin(angle * Mathf.Deg2Rad);
        float cos = Mathf.Cos(angle * Mathf.Deg2Rad);

        Vector3 spawnDirection = new Vector3(player.transform.up.x*cos + player.transform.up.y*sin,
                                             -player.transform.up.x*sin + player.transform.up.y*cos, 0);

        Vector3 spawnOrigin = player.transform.position
                            + spawnDirection * (minSpawnDistance + (1 + UnityEngine.Random.value) * spawnRange);

        // A point near or past an edge is shifted by a whole world size to the other side,
        // matching the wrap-around.
        if (spawnOrigin.x < minX + spawnRadius) {
            spawnOrigin.x += worldWidth;
        } else if (spawnOrigin.x > maxX - spawnRadius) {
            spawnOrigin.x -= worldWidth;
        }

        if (spawnOrigin.y < minY + spawnRadius) {
            spawnOrigin.y += worldHeight;
        } else if (spawnOrigin.y > maxY - spawnRadius) {
            spawnOrigin.y -= worldHeight;
        }

        // Spawns only if no collider lies within spawnRadius; otherwise it calls itself to try a
        // new random angle and distance.
        if (Physics2D.OverlapCircle(spawnOrigin, spawnRadius, new ContactFilter2D(), new Collider2D[1]) == 0) {
            SpawnObject(obstacles[UnityEngine.Random.Range(0, obstacles.Count)], spawnOrigin);

            // The loop bound is drawn again from Random.Range on every pass, its upper bound
            // excluded; enemies scatter within spawnRadius of the obstacle.
            for (int i = 0; i < UnityEngine.Random.Range(minAliens, maxAliens); i++) {
                Vector2 rndOffset = UnityEngine.Random.insideUnitCircle * spawnRadius;
                SpawnObject(enemies[UnityEngine.Random.Range(0, enemies.Count)], spawnOrigin + new Vector3(rndOffset.x, rndOffset.y, 0));
            }
        } else {
            SpawnGroup();
        }
    }

    protected void SpawnObject(GameObject obj, Vector3 location) {
        // Each spawned object gets a random rotation about z.
        UnityEngine.Object.Instantiate(obj, location, Quaternion.Euler(0, 0, UnityEngine.Random.value * 360));
    }
    public void NewGame() {
        // Reloading the active scene recreates its objects with their starting values.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
