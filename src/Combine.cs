/*
 * Player vehicle that adds collision reactions to the Driver movement. When its trigger touches an
 * object tagged Prey, it tints its particle emitter to the victim's blood colour, asks the game
 * controller to add the victim's score, plays a death sound and destroys the victim. Touching an
 * Obstacle instead starts multiplier decay on the game controller and lowers maxSpeed for a while
 * through a coroutine.
 */
using System.Collections;
using UnityEngine;

public class Combine : Driver
{
    public int maxHp;
    protected int hp;
    public ParticleSystem emitter;
    public GameController game;
    public HudController hud;
    public AudioSource audioPlayer;
    public AudioClip engineSound;

    void Start()
    {
        hp = maxHp;
    }

    public void OnTriggerEnter2D (Collider2D col) {
        GameObject colObject = col.gameObject;
        if (colObject.tag == "Prey") {
            Walker target = colObject.GetComponent<Walker>();
            var emitterSettings = emitter.main;
            emitterSettings.startColor = target.blood.main.startColor;

            game.SendMessage("AddScore", target.score);
            audioPlayer.PlayOneShot(target.GetSplatSound());
            target.Splat();
            emitter.Play();
        }
        if (colObject.tag == "Obstacle") {
            Obstacle target = colObject.GetComponent<Obstacle>();
            var emitterSettings = emitter.main;
            emitterSettings.startColor = target.rubble.main.startColor;

            game.SendMessage("StartDecreasing");
            StartCoroutine(SlowdownCoroutine(target.slowdown, target.slowdownDuration));
            audioPlayer.PlayOneShot(target.GetSplatSound());
            target.Splat();
            emitter.Play();
        }
    }

    public float GetHpPercent() {
        // hp is cast to float before dividing so the result is a fraction, e.g. 30 of 40 gives
        // 0.75.
        return (float)hp/maxHp;
    }

    IEnumerator SlowdownCoroutine(float slowdown, float duration)
    {
        // slowdown is a fraction of the current maxSpeed, capped at all of it: 0.3 with maxSpeed
        // 10 removes 3 for the duration and adds the same 3 back, so overlapping slowdowns cancel
        // out in any order.
        slowdown *= maxSpeed;
        if (slowdown > maxSpeed) {
            slowdown = maxSpeed;
        }
        maxSpeed -= slowdown;
        yield return new WaitForSeconds(duration); // wait time in seconds
        maxSpeed += slowdown;
    }
}
