/*
 * Sets an AudioSource's pitch and volume each frame from the Rigidbody's speed as a fraction of
 * the physics component's MaxSpeed, scaled by the input module's thrust. Both values ease toward
 * their targets rather than jumping. While the physics component reports it is not armed, volume
 * is forced to zero. Start fills any missing references from the same GameObject.
 */
namespace LeafDronePhysics
{
    using UnityEngine;

    public class FPVDroneSound : MonoBehaviour
    {
        [SerializeField] private float pitchFactor = 7f;
        [SerializeField] private float volumeFactor = 1f;
        [SerializeField] private float pitchOffset = 0.6f;
        [SerializeField] private float volumeOffset = 1f;
        public float lerpFactor = 10f;


        [SerializeField] private AudioClip motorSound;
        [Range(0f, 1f)] public float Speed;
        [SerializeField] private AudioSource source;
        [SerializeField] private YeInputModule yeInputModule;
        [SerializeField] private Rigidbody rb;

        private YeDronePhysics dronePhysics;

        private void Start()
        {
            if (!source)
            {
                source = GetComponent<AudioSource>();
            }

            if (!yeInputModule)
            {
                yeInputModule = GetComponent<YeInputModule>();
            }

            if (!dronePhysics)
            {
                // This field is not serialized, so it is only ever found here.
                dronePhysics = GetComponent<YeDronePhysics>();
            }

            if (!rb)
            {
                rb = GetComponent<Rigidbody>();
            }
        }

        void Update()
        {
            if (rb && dronePhysics && yeInputModule)
            {
                // With half of MaxSpeed, full thrust and default factors: 0.6 + 0.5 * 3.6 * 7 * 1
                // = 13.2.
                var pitch = (pitchOffset +
                             (rb.velocity.magnitude / dronePhysics.MaxSpeed) * 3.6f * pitchFactor *
                             yeInputModule.thrust);
                // Mathf.Lerp clamps its step to 0..1, so with lerpFactor 10 and a 0.016 s frame,
                // pitch moves 16% of the way to the target.
                source.pitch = Mathf.Lerp(source.pitch, pitch, Time.deltaTime * lerpFactor);
                var volume = (volumeOffset +
                              (rb.velocity.magnitude / dronePhysics.MaxSpeed) * 3.6f * volumeFactor *
                              yeInputModule.thrust);
                source.volume = Mathf.Lerp(source.volume, volume, Time.deltaTime * lerpFactor);
            }
            
            // This runs after the volume easing, so a disarmed drone stays silent every frame even
            // though pitch keeps updating.
            if (dronePhysics && dronePhysics.armed == false)
            {
                source.volume = 0;
            }
        }
    }
}
