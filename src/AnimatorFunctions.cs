/*
 * Gives an animated object a set of small actions that its animations can fire at chosen frames:
 * playing sounds on named AudioPool slots, emitting particles, shaking the screen, toggling or
 * reparenting objects, setting a bool on another Animator, and briefly freezing the animator while
 * the camera looks at this object. Each sound slot's name is built from this component's instance
 * ID plus a slot number, so PlaySound replaces what a slot was playing and StopAllSounds can stop
 * every slot. MoveCameraToAnimation and MoveCameraToPlayer both read the moveCameraToAnimation
 * flag and change the player's disabled state, so the flag must still be true when the camera is
 * sent back.
 */
using UnityEngine;
using System.Collections;


public class AnimatorFunctions : MonoBehaviour
    {
        private Animator animator;

        //sound clips
        [SerializeField] private AudioClip audioClip1, audioClip2, audioClip3, audioClip4;
        /// <summary>
        /// Pools for PlayVariations and PlayVariations2; each call picks one clip at random, and an
        /// empty array makes the call do nothing.
        /// </summary>
        [SerializeField] private AudioClip[] audioClipVariations, audioClipVariations2;
        /// <summary>
        /// When set, OnEnable moves this object's MeshRenderer to the Foreground sorting layer.
        /// </summary>
        [SerializeField] private bool setToForeground;
        [SerializeField] private GameObject activateObject;

        [SerializeField] private Animator whichAnimatorToSetBool;

        [SerializeField] private ParticleSystem particles;
        [SerializeField] private int emitAmount;
        /// <summary>
        /// Chooses between the PlayLoop call that is given this transform and audioRange, and the
        /// plain call without them.
        /// </summary>
        public bool audio3D =  true;
        [SerializeField] private float audioRange = 6f;
    
        [SerializeField] private float volume = 1f;
        /// <summary>
        /// Volume for audioClip1 only; the other fixed slots fall back to volume.
        /// </summary>
        [SerializeField] private float ac1volume = 1f;
        /// <summary>
        /// Lower and upper pitch bounds for the random variation sounds.
        /// </summary>
        [SerializeField] private Vector2 pitchVariation = new Vector2(0.5f, 1.3f);
    
        [SerializeField] private ShakeValue screenShake1;

        /// <summary>
        /// Length in real seconds of the freeze in PauseForSeconds.
        /// </summary>
        [SerializeField] private float pauseForSeconds;

        [SerializeField] private GameObject unparentObject;

        /// <summary>
        /// Cleared by SetMoveCameraToFalse; while true, MoveCameraToAnimation takes the camera and
        /// MoveCameraToPlayer hands it back.
        /// </summary>
        public bool moveCameraToAnimation;
        [SerializeField] private AudioClip moveCameraSound;


        public void OnEnable()
        {
            // Fetched on each enable, so PauseForSeconds and MoveCameraToAnimation need an
            // Animator on this same object.
            animator = GetComponent<Animator>();

            //set mesh to foreground 
            if (setToForeground && GetComponent<MeshRenderer>())
            {
                GetComponent<MeshRenderer>().sortingLayerName = "Foreground";
                // Order 5 places it above renderers with a lower order on the same layer.
                GetComponent<MeshRenderer>().sortingOrder = 5;
            }
        
        }

        public void SetIndexToZero()
        {
            transform.SetSiblingIndex(0);
        }

        public void PlaySound1()
        {
            // Slot 1 uses ac1volume instead of the shared volume.
            PlaySound(audioClip1, 1, 1, ac1volume);
        }

        public void PlaySound2()
        {
            PlaySound(audioClip2, 2);
        }

        public void PlaySound3()
        {
            PlaySound(audioClip3, 3);
        }

        public void PlaySound4()
        {
            PlaySound(audioClip4, 4);
        }

        public void PlayVariations()
        {
            if (audioClipVariations.Length < 1)
            {
                return;
            }

            // The integer Random.Range excludes its upper bound, so the index runs from 0 to
            // Length - 1; with three clips it is 0, 1 or 2.
            AudioClip c = audioClipVariations[Random.Range(0, audioClipVariations.Length)];

            // The float Random.Range includes both bounds, so with the default (0.5, 1.3) the
            // pitch lands anywhere from 0.5 to 1.3.
            PlaySound(c, 5, Random.Range(pitchVariation.x, pitchVariation.y));
        }

        private void PlayVariations2()
        {
            if (audioClipVariations2.Length < 1)
            {
                return;
            }

            AudioClip c = audioClipVariations2[Random.Range(0, audioClipVariations2.Length)];

            PlaySound(c, 6, Random.Range(pitchVariation.x, pitchVariation.y));
        }

        /// <summary>
        /// soundInt names the slot; a v of -1 is a sentinel meaning use the volume field.
        /// </summary>
        protected void PlaySound(AudioClip clip, int soundInt, float pitch = 1, float v = -1)
        {
            if (v == -1)
            {
                v = volume;
            }

            if (clip)
            {
                // Whatever this slot was playing is stopped before the new clip starts under the
                // same name.
                AudioPool.StopLoop(ClipName(soundInt));
                if (audio3D)
                {
                    AudioPool.PlayLoop(clip, ClipName(soundInt), .01f, v, 0, false, pitch, true, true,
                        this.transform, audioRange);
                }
                else
                {
                    AudioPool.PlayLoop(clip, ClipName(soundInt), v, v, 0, false, pitch);
                }
            }
        }

        public virtual void StopAllSounds()
        {
            // Slots 1 to 6 cover the four fixed clips and both variation pools; subclasses with
            // more slots override this.
            for (int i = 1; i < 7; i++)
            {
                AudioPool.StopLoop(ClipName(i));
            }
            
            
        }

        public void UnparentObject()
        {
            if (unparentObject)
            {
                // Lifts the object to this object's grandparent, so transform.parent must not be
                // null here; a null grandparent makes it a scene root.
                unparentObject.transform.parent = transform.parent.parent;
            }
        }

        protected string ClipName(int i)
        {
            // Int plus string concatenates: instance ID 1234 and slot 5 give "12345", so the names
            // differ per component instance.
            return GetInstanceID() + i.ToString();
        }

        private void EmitParticles()
        {
            if (particles != null)
            {
                particles.Emit(emitAmount);
            }
        }

        public void Shake1()
        {
            screenShake1.Shake();
        }

        private void ActivateObject()
        {
            if (activateObject)
            {
                activateObject.SetActive(false);
            }
        }

        private void ActivateObjectTrue()
        {
            if (activateObject)
            {
                activateObject.SetActive(true);
            }
        }
    
        private void SetAnimBool(AnimationEvent animationEvent)
        {
            // Any nonzero intParameter on the event means true and zero means false;
            // stringParameter names the bool.
            bool setBool = animationEvent.intParameter != 0;
            whichAnimatorToSetBool.SetBool(animationEvent.stringParameter,  setBool);
        }
        
        private void SetMoveCameraToFalse()
        {
            moveCameraToAnimation = false;
        }

        private IEnumerator PauseForSeconds()
        {
            animator.speed = 0;
            // A realtime wait, so changes to Time.timeScale do not stretch or shrink the pause.
            yield return new WaitForSecondsRealtime(pauseForSeconds);
            // Resets to 1, not to any earlier speed such as one set by AnimatorSpeed.
            animator.speed = 1;
        }
        
        private void FreezePlayer()
        {
            NewPlayer.Instance.disabled = true;
            NewPlayer.Instance.EndAttack();
        }
    
        private IEnumerator MoveCameraToAnimation()
        {
            if(moveCameraToAnimation)
            {
                animator.speed = 0;
                NewPlayer.Instance.disabled = true;
                NewPlayer.Instance.EndAttack();
                // Needs a CameraMovement component on the main camera.
                Camera.main.GetComponent<CameraMovement>().target = gameObject;
                if (moveCameraSound)
                {
                    AudioPool.PlayOneShot(moveCameraSound);
                }


                // After 1.5 real seconds the animation resumes while the player stays disabled
                // until MoveCameraToPlayer runs.
                yield return new WaitForSecondsRealtime(1.5f);
                animator.speed = 1;
            }
        }

        private void MoveCameraToPlayer()
        {
            // The player is re-enabled only if it is awake.
            if (NewPlayer.Instance.awake)
            {
                NewPlayer.Instance.disabled = false;    
            } 

            // Skipped once SetMoveCameraToFalse has run, which leaves the camera target unchanged.
            if (moveCameraToAnimation)
            {
                Camera.main.GetComponent<CameraMovement>().target = NewPlayer.Instance.gameObject;
            }
        }
        
        private void DestroyMe()
        {
            // Destroys the whole GameObject, and this component with it.
            Destroy(gameObject);
        }
    }
