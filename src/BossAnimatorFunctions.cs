/*
 * Extends the base animation actions for a boss with thirteen more sound slots, nine more particle
 * systems, three more screen shakes, toggles for attack and soft-spot hitboxes, removal and
 * spawning of objects, and global slow motion. The extra clips play on slots 7 to 19, so
 * StopAllSounds is overridden to stop every slot from 1 to 19. Start switches the hitbox objects
 * off, so each is live only between its Activate and Deactivate calls.
 */
using UnityEngine;


public class BossAnimatorFunctions : AnimatorFunctions
    {
        /// <summary>
        /// Hitbox objects toggled by the Attack and SoftSpot calls; attack1Hit's parent is also the
        /// group that DeactivateHitboxes clears.
        /// </summary>
        [Header("HitBoxes")] [SerializeField] private GameObject attack1Hit;
        [SerializeField] private GameObject attack2Hit;
        [SerializeField] private GameObject softSpot1Hit;

        [Header("Additional Audio")]
        [SerializeField] private AudioClip audioClip5;
        [SerializeField] private AudioClip audioClip6, audioClip7, audioClip8, audioClip9, audioClip10;
        [SerializeField] private AudioClip audioClip11, audioClip12, audioClip13, audioClip14, audioClip15;
        [SerializeField] private AudioClip audioClip16, audioClip17;

        [Header("Additional Particles")] 
        [SerializeField] private ParticleSystem particles2;
        [SerializeField] private int emitAmount2;
        [SerializeField] private ParticleSystem particles3;
        [SerializeField] private int emitAmount3;
        [SerializeField] private ParticleSystem particles4;
        [SerializeField] private int emitAmount4;
        [SerializeField] private ParticleSystem particles5;
        [SerializeField] private int emitAmount5;
        [SerializeField] private ParticleSystem particles6;
        [SerializeField] private int emitAmount6;
        [SerializeField] private ParticleSystem particles7;
        [SerializeField] private int emitAmount7;
        [SerializeField] private ParticleSystem particles8;
        [SerializeField] private int emitAmount8;
        [SerializeField] private ParticleSystem particles9;
        [SerializeField] private int emitAmount9;
        [SerializeField] private ParticleSystem particles10;
        [SerializeField] private int emitAmount10;

        [Header("Additional Screen Shake")]
        [SerializeField] private ShakeValue shakeValue2;
        [SerializeField] private ShakeValue shakeValue3;
        [SerializeField] private ShakeValue shakeValue4;
        
        [Header("Remove GameObject")]
        [SerializeField]public GameObject object1;
        [SerializeField] public GameObject object2;
        [SerializeField] public GameObject object3;
        
        [Header("Instantiate GameObject")]
        [SerializeField]public GameObject instantiateObject1;

        // Start is called before the first frame update
        void Start()
        {
            // Starts with every child of attack1Hit's parent inactive.
            DeactivateHitboxes();
        }

        public void PlaySound5()
        {
            // Clip n plays on slot n + 2, so audioClip5 uses slot 7 and audioClip17 slot 19, past
            // the base class's six slots.
            PlaySound(audioClip5, 7);
        }

        public void PlaySound6()
        {
            PlaySound(audioClip6, 8);
        }

        public void PlaySound7()
        {
            PlaySound(audioClip7, 9);
        }

        public void PlaySound8()
        {
            PlaySound(audioClip8, 10);
        }
        
        public void PlaySound9()
        {
            PlaySound(audioClip9, 11);
        }
        
        public void PlaySound10()
        {
            PlaySound(audioClip10, 12);
        }
        
        public void PlaySound11()
        {
            PlaySound(audioClip11, 13);
        }
        
        public void PlaySound12()
        {
            PlaySound(audioClip12, 14);
        }
        
        public void PlaySound13()
        {
            PlaySound(audioClip13, 15);
        }
        
        public void PlaySound14()
        {
            PlaySound(audioClip14, 16);
        }
        
        public void PlaySound15()
        {
            PlaySound(audioClip15, 17);
        }
        
        public void PlaySound16()
        {
            PlaySound(audioClip16, 18);
        }
        
        public void PlaySound17()
        {
            PlaySound(audioClip17, 19);
        }

        public override void StopAllSounds()
        {
            // Covers slots 1 to 19: the base six plus the thirteen added here.
            for (int i = 1; i < 20; i++)
            {
                AudioPool.StopLoop(ClipName(i));
            }
        }

        public void EmitParticles2()
        {
            // Unlike the base EmitParticles, these calls do no null check, so each system must be
            // assigned before its event fires.
            particles2.Emit(emitAmount2);
        }
        
        public void EmitParticles3()
        {
            particles3.Emit(emitAmount3);
        }
        
        public void EmitParticles4()
        {
            particles4.Emit(emitAmount4);
        }
        
        public void EmitParticles5()
        {
            particles5.Emit(emitAmount5);
        }
        
        public void EmitParticles6()
        {
            particles6.Emit(emitAmount6);
        }

        public void EmitParticles7()
        {
            particles7.Emit(emitAmount7);
        }
        
        public void EmitParticles8()
        {
            particles8.Emit(emitAmount8);
        }
        
        public void EmitParticles9()
        {
            particles9.Emit(emitAmount9);
        }
        
        public void EmitParticles10()
        {
            particles10.Emit(emitAmount10);
        }

        public void RemoveObject1()
        {
            // Destroy removes the object at the end of the current frame.
            Destroy(object1);
        }
        
        public void RemoveObject2()
        {
            Destroy(object2);
        }
        
        public void RemoveObject3()
        {
            Destroy(object3);
        }

        public void Shake2()
        {
            shakeValue2.Shake();
        }
        
        public void Shake3()
        {
            shakeValue3.Shake();
        }
        
        public void Shake4()
        {
            shakeValue4.Shake();
        }
        
        public void Attack1Activate()
        {
            // The hitbox stays active until Attack1Deactivate or DeactivateHitboxes runs.
            attack1Hit.SetActive(true);
        }

        public void Attack1Deactivate()
        {
            attack1Hit.SetActive(false);
        }
        
        public void Attack2Activate()
        {
            attack2Hit.SetActive(true);
        }

        public void Attack2Deactivate()
        {
            attack2Hit.SetActive(false);
        }
        
        public void SoftSpot1Activate()
        {
            softSpot1Hit.SetActive(true);
        }

        public void SoftSpot1Deactivate()
        {
            softSpot1Hit.SetActive(false);
        }

        public void HalfTime()
        {
            // Time.timeScale is global, so this slows every scaled timer and animation in the game
            // until NormalTime; the base class's realtime waits are not affected.
            Time.timeScale = 0.3f;
        }
        
        public void NormalTime()
        {            
            // Restores normal speed after HalfTime.
            Time.timeScale = 1f;
        }

        public void DeactivateHitboxes()
        {
            if (attack1Hit != null)
            {
                // Turns off every child of attack1Hit's parent, attack1Hit included, so any other
                // hitbox under that parent is cleared too; nothing happens when attack1Hit is
                // unassigned.
                foreach (Transform child in attack1Hit.transform.parent.transform)
                {
                    child.gameObject.SetActive(false);
                }
            }        
        }
        
        public void Instantiate()
        {
            // Spawns at the world origin with no rotation and no parent; the three-argument call
            // resolves to Object.Instantiate, not to this parameterless method.
            Instantiate(instantiateObject1, new Vector3(0, 0, 0), Quaternion.identity);
        }
        
    }
