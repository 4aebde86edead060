using UnityEngine;

public class BigPinWheelParticles : MonoBehaviour
    {
        private const float rate = 62;
        [SerializeField] private RotateGameObject wheel;
        [SerializeField] private ParticleSystem particles;

        private ParticleSystem.MainModule main;
        private ParticleSystem.EmissionModule emission;
        // Start is called before the first frame update
        void Start()
        {
            // This replaces the serialized reference with this object's own ParticleSystem.
            particles = GetComponent<ParticleSystem>();
            main = particles.main;
            emission = particles.emission;
        }

        // Update is called once per frame
        void Update()
        {
            // Wheel speed divided by 62. For example, a speed of 124 gives a start speed of 2 and
            // 2 particles per second. The cached module structs write through to the system.
            main.startSpeed = wheel.speed / rate;
            emission.rateOverTime = wheel.speed / rate;
        }
        
    }
