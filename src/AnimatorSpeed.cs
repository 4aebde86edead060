/*
 * Sets this object's Animator playback speed once, at Start, to the inspector value.
 */
using UnityEngine;


    public class AnimatorSpeed : MonoBehaviour
    {
        private Animator animator;
        [SerializeField] private float speed;
    
        void Start()
        {
            animator = GetComponent<Animator>();
            animator.speed = speed;
        }

    }
