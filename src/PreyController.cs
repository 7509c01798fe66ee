using UnityEngine;

public class PreyController : MonoBehaviour
{
    public float detectionRange;
    public Walker prey;
    public Driver player;

    // Start is called before the first frame update
    void Start()
    {
        // Needs an object tagged Player carrying a Combine when this starts.
        player = GameObject.FindWithTag("Player").GetComponent<Combine>();
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 relativePosition = prey.transform.position - player.transform.position;
        if (relativePosition.magnitude <= detectionRange) {
            // Inside detectionRange the direction points away from the player. Outside it, a zero
            // vector makes the Walker slow down.
            prey.SetDirection(new Vector2(relativePosition.x, relativePosition.y));
        } else {
            prey.SetDirection(new Vector2(0,0));
        }
    }
}
