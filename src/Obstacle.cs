/*
 * Obstacle the player can ram: it supplies slowdown values and a random ram sound, and on Splat
 * detaches its rubble particles, plays them and destroys itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Obstacle : MonoBehaviour
{
    public int damage;
    public float slowdown;
    public float slowdownDuration;
    public bool destructible;
    public int score;
    public ParticleSystem rubble;
    public List<AudioClip> ramSounds;

    public void Splat() {
        rubble.transform.SetParent(transform.parent);
        rubble.Play();
        Destroy(gameObject);
    }

    public AudioClip GetSplatSound() {
        return ramSounds[UnityEngine.Random.Range(0, ramSounds.Count)];
    }
}
