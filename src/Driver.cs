/*
 * Moves a 2D object like a car from turn and acceleration inputs that other components set each
 * frame. Speed grows while throttle is held, otherwise decays toward zero and snaps to zero once
 * small, and it is clamped between minSpeed and maxSpeed. Steering is multiplied by the sign of
 * speed, so turning reverses when driving backwards and does nothing when stopped.
 */
using System;
using UnityEngine;

public class Driver : MonoBehaviour
{
    protected float turnInput;
    protected float accelerationInput;
    protected float speed;
    public float acceleration = 10f;
    public float turnSpeed = -100f;
    public float maxSpeed = 10f;
    public float minSpeed = -3f;
    public float defaultDecelleration = 6f;

    // Update is called once per frame
    void Update()
    {
        float deltaT = Time.deltaTime;
        
        float turnModifier;
        float epsilon = 0.001f;
        // Speeds within 0.001 of zero count as stopped; otherwise turnModifier is the sign of
        // speed, +1 or -1.
        if (((speed != 0) && speed > epsilon) || speed < -epsilon) {
            turnModifier = speed/Math.Abs(speed);
        } else {
            turnModifier = 0;
        }

        if (accelerationInput == 0) {
            speed -= turnModifier * defaultDecelleration * deltaT;
            // Threshold is five frames' worth of decay, e.g. 6 * 5 * 0.016 = 0.48, so speed stops
            // instead of overshooting past zero.
            if (Math.Abs(speed) < (defaultDecelleration * 5f * deltaT)) {
                speed = 0;
            }
        } else {
            speed += acceleration * accelerationInput * deltaT;
        }

        if (speed > maxSpeed) {
            speed = maxSpeed;
        } else if (speed < minSpeed) {
            speed = minSpeed;
        }

        float rotation = turnSpeed * turnInput * deltaT;
        rotation *= turnModifier;

        transform.Translate(Vector3.up * speed * deltaT);
        transform.Rotate(0f, 0f, rotation);
    }

    public void SetTurnInput(float input) {
        turnInput = input;
    }
    public void SetAccelerationInput(float input) {
        accelerationInput = input;
    }
}
