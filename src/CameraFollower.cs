/*
 * Holds a Driver reference; its Start and Update methods are empty.
 */
using UnityEngine;

public class CameraFollower : MonoBehaviour {
    public Driver player = null;
    
    void Start() {
    }

    void Update() {
    }
}
