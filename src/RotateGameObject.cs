/*
 * Rotates a list of objects in ticks, optionally with a tick sound, at a speed that can be random,
 * follow the player's horizontal velocity, or ease toward goToSpeed. With no objects listed it
 * rotates itself.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

public class RotateGameObject : MonoBehaviour {

    public float speed;
    public Vector2 randomSpeed;

    [SerializeField]
    private float tickCounter;
    public float tickInterval;
    [SerializeField]
    private AudioClip tickSound;
    [SerializeField]
    private float soundRange = 25;

    private NewPlayer Pete;
    [SerializeField]
    private float peteFollowerAccelerator = 1, goToSpeed;
    [SerializeField]
    private float peteFollowerMultiplier;
    [SerializeField]
    private float peteFollowerMultiplierMax;
    [SerializeField]
    private float easing = 1;

    public float maxSpeed = 100000;
    [SerializeField]
    private bool smoothToSpeed;

    public List<GameObject> whichObjects = new List<GameObject>();

    // Use this for initialization
    void Start() {
        // A non-zero randomSpeed replaces speed with a value between its x and y.
        if (randomSpeed != Vector2.zero){
            speed = Random.Range(randomSpeed.x, randomSpeed.y);
        }
        Pete = NewPlayer.Instance;
        if(whichObjects.Count < 1){
            whichObjects.Add(gameObject);
        }
    }

    // Update is called once per frame
    void Update() {
        // Following mode targets the player's x velocity times -|multiplier×100|, and speed eases
        // toward it by deltaTime×easing per frame; velocity 2 with multiplier 0.5 gives goToSpeed
        // -100.
        if(peteFollowerMultiplier != 0){
            goToSpeed = Pete.velocity.x * -Mathf.Abs(peteFollowerMultiplier * 100);

            speed += (goToSpeed - speed) * Time.deltaTime * easing;

            // Rightward velocity grows the multiplier until it passes peteFollowerMultiplierMax,
            // leftward velocity shrinks it, and a multiplier of zero switches following off.
            if(peteFollowerMultiplier <= peteFollowerMultiplierMax){
                peteFollowerMultiplier += Pete.velocity.x * peteFollowerAccelerator * Time.deltaTime;
            }
        }

        // speed is capped at maxSpeed before easing; with following also on, the easing step runs
        // twice in a frame.
        if(smoothToSpeed){
            //Cap speed
            if(speed > maxSpeed){
                speed = maxSpeed;
            }

            speed += (goToSpeed - speed) * Time.deltaTime * easing;
        }

        tickCounter += Time.deltaTime;

        // Rotation happens only on frames where the counter passes tickInterval, and each step
        // uses that single frame's deltaTime, so speed 90 at deltaTime 0.02 turns 1.8 degrees per
        // tick.
        if (tickCounter > tickInterval) {

            for(int i = 0; i < whichObjects.Count ; i++){
                whichObjects[i].transform.Rotate(Vector3.back * Time.deltaTime * speed);

            }

            if(tickSound){
                AudioPool.PlayOneShot(tickSound, 0.4f, Random.Range(0.8f, 1.1f), true, true, transform, soundRange);
            }

            tickCounter = 0;
        }
    }
}
