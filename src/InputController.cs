using UnityEngine;

public class InputController : MonoBehaviour
{

    public Driver player;
    public GameController game;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Axes are passed on every frame. Cancel also works while paused, since Update still runs
        // at timeScale 0.
        player.SetTurnInput(Input.GetAxis("Horizontal"));
        player.SetAccelerationInput(Input.GetAxis("Vertical"));

        if (Input.GetButtonDown("Cancel")) {
            game.PauseGame();
        }
    }
}
