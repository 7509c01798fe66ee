/*
 * Moves a creature in 2D by simple steering: each frame velocity gains acceleration along the set
 * direction, is capped at maxSpeed, and decays while no direction is set. The object turns to face
 * its velocity. Every soundInterval seconds it may play a random alive sound with slight pitch
 * variation. Splat, called by the player on collision, leaves the blood particles behind and
 * destroys the creature.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;
using UnityEngine;

public class Walker : MonoBehaviour
{
    public float maxSpeed;
    public float acceleration;
    public float soundInterval = 5f;
    public float soundProbability = 1f;
    public int score;
    protected Vector2 direction;
    protected Vector2 velocity;
    protected float soundTimer;
    public ParticleSystem blood;
    public AudioSource audioPlayer;
    public List<AudioClip> deathSounds;
    public List<AudioClip> aliveSounds;

    // Start is called before the first frame update
    void Start()
    {
        audioPlayer = gameObject.GetComponent<AudioSource>();
        // A random starting offset staggers the sounds of creatures spawned together.
        soundTimer = UnityEngine.Random.value * soundInterval;
    }

    // Update is called once per frame
    void Update()
    {
        float deltaT = Time.deltaTime;

        velocity += direction.normalized * acceleration * deltaT;

        if (velocity.magnitude > maxSpeed) {
            velocity = velocity.normalized * maxSpeed;
        }
        if (direction.magnitude == 0f) {
            // Velocity keeps 1 - acceleration * deltaT of itself per frame, e.g. acceleration 5 at
            // 60 fps keeps about 92%.
            velocity *= 1 - acceleration * deltaT;
        }

        transform.position += new Vector3(velocity.x, velocity.y, 0f) * deltaT;

        transform.rotation = Quaternion.Euler(new Vector3(0, 0, Vector2.SignedAngle(Vector2.up, velocity)));

        soundTimer += deltaT;
        if (soundTimer >= soundInterval) {
            if (UnityEngine.Random.value <= soundProbability) {
                // Pitch falls between 0.95 and 1.05.
                audioPlayer.pitch = 1 + (UnityEngine.Random.value - 0.5f) * 0.1f;
                audioPlayer.PlayOneShot(aliveSounds[UnityEngine.Random.Range(0, aliveSounds.Count)]);
            }
            soundTimer = 0f;
        }
    }

    public void SetDirection(Vector2 input) {
        direction = input;
    }

    public void Splat() {
        // The particles are reparented before the object is destroyed so they survive it and
        // finish playing.
        blood.transform.SetParent(transform.parent);
        blood.Play();

        UnityEngine.Object.Destroy(this.gameObject);
    }

    public AudioClip GetSplatSound() {
        return deathSounds[UnityEngine.Random.Range(0, deathSounds.Count)];
    }
}
