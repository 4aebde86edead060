/*
 * Sets the object's Animator to a random playback speed, picked once at start between
 * randomSpeedRange x and y.
 */
using System;
using UnityEngine;
public class RandomAnimatorSpeed : MonoBehaviour
{
    private Animator animator;
    [SerializeField]
    private Vector2 randomSpeedRange = new Vector2(.3f, 1.5f);
	void Start()
    {
        animator = GetComponent<Animator>();
        animator.speed = UnityEngine.Random.Range(randomSpeedRange.x, randomSpeedRange.y);
        
	}
}
