/*
 * Holds the current score and talks to a remote score service through the RestClient library, with
 * Start setting a bearer token header for requests. SubmitScore posts the name and score, then
 * loads the list with the returned entry marked. GetScores fetches the list and hands it to the
 * HUD; on failure the HUD shows the error and an empty board. Score is the body sent and ScoreRes
 * an entry returned.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Proyecto26;

[System.Serializable]
public class Score
{
    public string player;
    public int score;
}

[System.Serializable]
public class ScoreRes
{
    public int id;
    public string player;
    public int score;
    public long time;
}


public class ScoreController : MonoBehaviour
{
    public string apiBase = "https://scores.example/api/v1";
    private string apiToken = "YOUR_API_TOKEN";
    private int currentScore = 0;
    public HudController hud;

    // Start is called before the first frame update
    void Start()
    {
        RestClient.DefaultRequestHeaders["Authorization"] = $"Bearer {apiToken}";
    }

    // Update is called once per frame
    void Update()
    {
        return;
    }

    public int Current {
        set {
            currentScore = value;
        }
        get {
            return currentScore;
        }
    }

    public void SubmitScore(string name)
    {
        Score score = new Score();
        score.player = name;
        score.score = currentScore;

        RestClient.Post($"{apiBase}/score/submit", score).Then(res => {
            ScoreRes result = JsonUtility.FromJson<ScoreRes>(res.Text);
            GetScores(result);
        }).Catch(err => {
            hud.ShowError(err.Message);
            GetScores(new ScoreRes());
        });
    }

    public void GetScores(ScoreRes score)
    {
        RestClient.GetArray<ScoreRes>($"{apiBase}/score/list").Then(res => {
            hud.ShowScoreboard(res, score);
        }).Catch(err => {
            // The message comes from the response body's Status JSON when one is present,
            // otherwise from the exception.
            RequestException requestError = err as RequestException;
            string message = requestError.Message;
            if (!string.IsNullOrEmpty(requestError.Response)) {
                message = JsonUtility.FromJson<Status>(requestError.Response).message;
            }
            hud.ShowError(message);
            hud.ShowScoreboard(new ScoreRes[] {}, score);
        });
    }

    public bool validScore() {
        return currentScore > 1;
    }
}
