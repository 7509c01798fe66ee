/*
 * Drives the on-screen interface: score and multiplier text, the progress slider, the pause and
 * game-over menus, and the online scoreboard. The game controller calls the update and menu
 * methods; at game over a score passing validScore opens the name dialog, otherwise the scoreboard
 * is requested straight away. ScoreController answers through ShowScoreboard and ShowError. The
 * player's own entry is stored and scrolled into view on the next Update, after layout has been
 * rebuilt. Status is the shape of error bodies whose message is shown.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Status
{
    public int status;
    public string message;
}

public class HudController : MonoBehaviour
{
    public Combine player;
    public GameController gameController;
    public ScoreController score;
    public Slider progress;
    public GameObject pauseMenu;
    public GameObject startButton;
    public GameObject gameOverMenu;
    public GameObject scoreSubmission;
    public GameObject scoreError;
    public GameObject scoreBoard;
    public GameObject scoreBoardEntry;
    public GameObject scoreBoardLoadingIcon;
    public ScrollRect scoreBoardScrollView;
    public TextMeshProUGUI scoreErrorText;
    public TMP_InputField nameText;
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI multiplierText;
    /// <summary>
    /// Set by ShowScoreboard and used once by the next Update.
    /// </summary>
    private RectTransform markedEntryTransform;
    private RectTransform scoreboardLoadingIconRectTransform;
    private float lastLoadingIconRotatePosition = 0f;

    void Start()
    {
        scoreboardLoadingIconRectTransform = scoreBoardLoadingIcon.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        if (scoreBoard.activeSelf && scoreboardLoadingIconRectTransform != null) {
            // Spins the loading icon 180 degrees per second about y; unscaled time keeps it
            // turning while timeScale is 0.
            lastLoadingIconRotatePosition += 180f * Time.unscaledDeltaTime;
            scoreboardLoadingIconRectTransform.rotation = Quaternion.Euler(0, lastLoadingIconRotatePosition, 0);
        }
        if (markedEntryTransform != null) {
            // Layout of new entries is rebuilt first so their positions are current before
            // scrolling.
            Canvas.ForceUpdateCanvases();
            EnsureVisibility(scoreBoardScrollView, markedEntryTransform);
            markedEntryTransform = null;
        }
    }

    public void UpdateScore() {
        scoreText.text = score.Current.ToString();
    }

    public void UpdateMultiplier() {
        multiplierText.text = "x" + gameController.GetMultiplier();
        UpdateProgress();
    }

    public void UpdateProgress() {
        progress.value = gameController.GetMultiplierProgress();
    }

    public void ShowPauseMenu() {
        pauseMenu.SetActive(true);
    }

    public void HidePauseMenu() {
        pauseMenu.SetActive(false);
    }

    public void NewGame() {
        scoreSubmission.SetActive(false);
        scoreError.SetActive(false);
        scoreBoard.SetActive(false);
        scoreBoardLoadingIcon.SetActive(false);
        gameController.NewGame();
    }

    public void GameOver() {
        startButton.SetActive(false);
        gameOverMenu.SetActive(true);
        // Scores above 1 may be submitted; otherwise the board loads at once with an empty
        // ScoreRes as the marked score.
        if (score.validScore()) {
            scoreSubmission.SetActive(true);
        } else {
            scoreBoard.SetActive(true);
            scoreBoardLoadingIcon.SetActive(true);
            score.GetScores(new ScoreRes());
        }
    }

    public void ShowSubmissionDialog() {
        scoreBoard.SetActive(false);
        scoreBoardLoadingIcon.SetActive(false);
        scoreError.SetActive(false);
        scoreSubmission.SetActive(true);
    }

    public void SubmitScore() {
        scoreSubmission.SetActive(false);
        // With an empty name nothing is submitted and the board is only loaded.
        if (!String.IsNullOrEmpty(nameText.text)) {
            score.SubmitScore(nameText.text);
        } else {
            score.GetScores(new ScoreRes());
        }
        scoreBoard.SetActive(true);
        scoreBoardLoadingIcon.SetActive(true);
    }

    public void ShowScoreboard(ScoreRes[] scores, ScoreRes markedScore) {
        scoreBoardLoadingIcon.SetActive(false);
        scoreBoardEntry.SetActive(false);
        // Removes every earlier entry except the template, which stays inactive for cloning;
        // SetActive(false) hides each at once because Destroy takes effect only at the end of the
        // frame.
        foreach (Transform oldEntry in scoreBoardScrollView.content) {
            if (oldEntry.gameObject != scoreBoardEntry) {
                oldEntry.gameObject.SetActive(false);
                Destroy(oldEntry.gameObject);
            }
        }
        // count advances for every score, including those skipped for a missing name or a score of
        // 0 or less, so ranks follow the list's positions. The entry whose id equals markedScore's
        // turns yellow, and even ranks get a background image for striping.
        int count = 1;
        GameObject markedEntry = null;
        Array.ForEach(scores, (score) => {
            if (!String.IsNullOrEmpty(score.player) && score.score > 0) {
                GameObject entry = Instantiate(scoreBoardEntry, scoreBoardScrollView.content.transform);
                TextMeshProUGUI[] values = entry.GetComponentsInChildren<TextMeshProUGUI>();
                values[0].text = $"{count}";
                values[1].text = score.player;
                values[2].text = score.score.ToString();
                if (markedScore.id == score.id) {
                    values[0].color = Color.yellow;
                    values[1].color = Color.yellow;
                    values[2].color = Color.yellow;
                    markedEntry = entry;
                }
                if (count % 2 == 0) {
                    entry.GetComponent<Image>().enabled = true;
                }
                entry.SetActive(true);
            }
            count = count + 1;
        });

        // set marked entry for later
        if (markedEntry != null) {
            markedEntryTransform = markedEntry.GetComponent<RectTransform>();
        } else {
            markedEntryTransform = null;
        }
    }

    public void ShowError(string error = "n/a") {
        scoreError.SetActive(true);
        scoreErrorText.text = $"An error occurred:\n{error}";
    }

    public void CloseError() {
        scoreError.SetActive(false);
        scoreErrorText.text = "";
    }

    /// <summary>
    /// Scrolls content vertically by the least amount that brings child inside the viewport, plus
    /// optional padding, with y decreasing downward in content space. E.g. viewport 300 high,
    /// content at 0, child top -350 and height 50: its bottom -400 is below -300, so content moves
    /// up by 100.
    /// </summary>
    public void EnsureVisibility(ScrollRect scrollRect, RectTransform child, float padding = 0)
    {
        float viewportHeight = scrollRect.viewport.rect.height;
        Vector2 contentPosition = scrollRect.content.anchoredPosition;

        float childStartPos = child.anchoredPosition.y;             // The top of the child relative to content pane
        float childEndPos = childStartPos - child.rect.height;      // The bottom of the child relative to content pane

        float viewportTopRelativeToContent = -contentPosition.y;               // content position is the position of the top of the content pane
        float viewportBottomRelativeToContent = -contentPosition.y - viewportHeight;

        float offset = (childStartPos > viewportTopRelativeToContent - padding) ? (viewportTopRelativeToContent - padding) - childStartPos :
                        (childEndPos < viewportBottomRelativeToContent + padding) ? (viewportBottomRelativeToContent + padding) - childEndPos :
                        0;  // Does nothing if not off-screen

        contentPosition.y += offset;
        scrollRect.content.anchoredPosition = contentPosition;
    }
}
