/*
 * Animates one on-screen note that is either merged into a music orb or broken. CreateNote places
 * the note in a centred row parented to the camera and works out a circle around the camera
 * centre, the tangent point where the note joins it and a matching angular speed. After MergeNote,
 * and a delay that grows with the note's index, it slides to that tangent point, spins around the
 * circle while accelerating, eases to an evenly spaced final angle, pulls outward while growing
 * and snaps to the centre. If it was handed clips it then plays the first one, stops the spinning
 * loop and spawns an orb. BreakNote instead drops it to the ground, shatters it and removes it
 * four seconds later.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicNote : MonoBehaviour
{
    [SerializeField]
    private AnimValue fillNote;
    [SerializeField]
    private AnimValue combine;
    /// <summary>
    /// Vertical placement as a fraction of view height from the bottom; 0.8 puts the row at 0.6 ×
    /// orthographicSize above centre.
    /// </summary>
    private float yPosition = 0.8f;
    private float spaceBetween = 0.75f;
    private float noteDelay = 0.5f;
    private float getToTangent = 1f;
    private float accel = 1.5f;
    [SerializeField]
    private AudioClip spinningSound;
    private float spinFor = 4f;
    private float getToFinalPoint = 0.25f;
    private float growSize = 1.2f;
    private float pullOutDistance = 0.3f;
    private float pullOutDuration = 1f;
    private float moveInDuration = 0.1f;
    private int unlockSong;
    
    private int noteIndex;
    private int totalNotes;
    private Animator animator;

    private Vector3 startPos;
    private Vector3 targetPos;
    /// <summary>
    /// These timestamps use -1 to mean the stage has not begun.
    /// </summary>
    private float mergeTime = -1f;
    private float gravity = 0.1f;

    private float startSpinTime = -1f;
    private float targetSetTime = -1f;
    private float startCrashTime = -1f;
    private float moveInTime = -1f;

    [Header("Breaking Notes")]
    private bool breaking;
    private bool breakFinished;
    [SerializeField]
    private Transform breakParticles;
    [SerializeField]
    private LayerMask collisionLayer;
    [SerializeField]
    private AudioClip breakSound;
    private float breakStartTime;
    private float breakYVelocity;
    private float breakWait;
    private float breakRotation;

    private Vector3 tangentPoint;
    private float entryAngle;
    private float currentAngle;
    private float finalAngle;
    private float radius;
    private int dir;
    private float startSpeed;
    private float targetAngle;

    private Vector3 startCrashPos;
    private Vector3 pullOutTarget;

    private bool done;

    private List<AudioClip> noteList = new List<AudioClip>();
    private CutsceneTrigger cutscene;

    void Update()
    {
        // Removed one frame after finishing, whichever path finished it.
        if(done)
        {
            Destroy(gameObject);
            return;
        }
        if(breaking)
        {
            BreakingAnimation();
            return;
        }

        // Once the 0.25 s ease to the final angle is over, every frame goes to the crash stage.
        if(targetSetTime > 0f && Time.time - targetSetTime > getToFinalPoint)
        {
            DoCrash();
            return;
        }
        if(mergeTime > 0)
        {
            // mergeTime can lie in the future for later notes; the Max keeps the note resting at
            // startPos until its turn.
            float timePercent = Mathf.Max(0f, ((Time.time - mergeTime) / getToTangent));
            if(timePercent >= 1f)
            {
                if(startSpinTime < 0f)
                {
                    startSpinTime = Time.time;
                    // The spinning sound loops only for a note that carries clips, keyed by
                    // instance ID so DoCrash can stop the same loop.
                    if(noteList.Count > 0)
                    AudioPool.PlayLoop(spinningSound, "spinningNotes" + GetInstanceID(), 0f, 0.5f, spinFor, true, 1f, true);
                    currentAngle = entryAngle;
                }
                // Later notes start later but spin shorter: all end at mergeTime base + 1 +
                // spinFor + (total − 1) × 0.5, so every note stops together.
                if(Time.time - startSpinTime < spinFor + ((totalNotes - noteIndex - 1) * noteDelay))
                {
                    currentAngle += startSpeed * Time.deltaTime * dir;   
                }
                else
                {
                    if(targetSetTime < 0f)
                    {
                        // Finds the remaining turn to finalAngle in the spin direction, adding a
                        // full turn if it points backward. Example: current 7, final π/2, dir +1:
                        // 7 % 2π ≈ 0.717, offset ≈ 0.854, target ≈ 7.854.
                        targetAngle = finalAngle - currentAngle % (Mathf.PI * 2f);
                        if(targetAngle * dir < 0f)
                        {
                            targetAngle += 2f * Mathf.PI * dir;
                        }
                        targetAngle += currentAngle;
                        entryAngle = currentAngle;
                        targetSetTime = Time.time;
                    }
                    
                    currentAngle = Mathf.Lerp(entryAngle, targetAngle, (Time.time - targetSetTime) / getToFinalPoint);
                }

            transform.position = new Vector3(Mathf.Cos(currentAngle), Mathf.Sin(currentAngle)) * radius + targetPos;
                // Speed keeps rising during the ease too, though only the spin uses it.
                startSpeed += Time.deltaTime * accel;
            }
            else
            {
                transform.position = Vector3.Lerp(startPos, tangentPoint, timePercent);
            }
        }
    }

    void DoCrash()
    {
        if(startCrashTime < 0f)
        {
            startCrashTime = Time.time;
            // The pull-out point lies on the same ray as the final angle, pullOutDistance beyond
            // the circle.
            pullOutTarget = new Vector3(Mathf.Cos(targetAngle), Mathf.Sin(targetAngle)) * (radius + pullOutDistance) + targetPos;
            startCrashPos = new Vector3(Mathf.Cos(targetAngle), Mathf.Sin(targetAngle)) * radius + targetPos;
        }
        float pullOutPer = (Time.time - startCrashTime) / pullOutDuration;

        if(pullOutPer < 1f)
        {
            
            transform.position = Vector3.Lerp(startCrashPos, pullOutTarget, pullOutPer);
            // Grows to growSize, 1.2×, during the pull-out.
            transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * growSize, pullOutPer);
        }
        else
        {
            if(moveInTime < 0)
            {
                moveInTime = Time.time;
                // The combine animation fires once, when the snap to the centre begins.
                combine.SetValue(animator);
            }

            float movePer = (Time.time - moveInTime) / moveInDuration;
            transform.position = Vector3.Lerp(pullOutTarget, targetPos, movePer);

            if(movePer >= 1f)
            {
                done = true;
                
                // Only a note given clips plays a sound, stops the loop and spawns the orb; notes
                // made by the short overload just vanish.
                if(noteList.Count > 0)
                {
                    AudioPool.PlayOneShot(noteList[0]);
                    AudioPool.StopLoop("spinningNotes" + GetInstanceID());
                    GameObject orb = Instantiate(GameMaster.Instance.musicOrbPrefab, targetPos, Quaternion.identity);

                    MusicOrb orbScript = orb.GetComponent<MusicOrb>();
                    orbScript.Assign(unlockSong, noteList, true, cutscene);
                }
            }
        }
    }

    void BreakingAnimation()
    {
        if(!breakFinished)
        {
            if(Time.time - breakStartTime < breakWait)
            {
                return;
            }

            // Velocity grows with time, but it is subtracted from the position once per frame.
            breakYVelocity += gravity * Time.deltaTime;

            transform.position += new Vector3(0, -breakYVelocity, 0);
            transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z + breakRotation * Time.deltaTime);

            if(Physics2D.Raycast(transform.position, Vector2.down, 0.5f, collisionLayer).collider)
            {
                // On impact the mesh hides, particles spawn as children so they are removed with
                // the note, and the screen lock is released.
                GetComponent<MeshRenderer>().enabled = false;
                GameObject particle = Instantiate(breakParticles, transform.position, Quaternion.identity).gameObject;
                particle.transform.parent = transform;
                AudioPool.SimpleOneShot3D(breakSound, 1f, transform, 15f);

                CameraMovement.c.active.SetScreenLock(false);
                breakStartTime = Time.time;
                breakFinished = true;
            }
        }
        else
        {
            // The note is removed 4 s after shattering.
            if(Time.time - breakStartTime > 4f)
            {
                done = true;
            }
        
        }
    }

    public void CreateNote(int index, int total)
    {
        // Passes an empty clip list, so this note never plays a sound or spawns an orb.
        CreateNote(index, total, 0, new List<AudioClip>(), null);
    }

    public void CreateNote(int index, int total, int song, List<AudioClip> musicOrbNotes, CutsceneTrigger ct = null)
    {
        animator = GetComponent<Animator>();
        unlockSong = song;
        noteIndex = index;
        totalNotes = total;
        // Evenly spaced final angles: with 4 notes, index 1 gets 90°, which is π/2 radians.
        finalAngle = ((360f * index / total) * Mathf.Deg2Rad);
        transform.parent = CameraMovement.c.transform;

        // Centres the row: 4 notes at 0.75 spacing sit at −1.125, −0.375, 0.375 and 1.125.
        float startXPos = ((total - 1f) / -2f) * spaceBetween;
        float xPos = startXPos + (spaceBetween * index);

        float halfFOV = CameraMovement.c.GetComponent<Camera>().orthographicSize;
        float yPos = halfFOV * 2f * (yPosition - 0.5f);
        transform.localPosition = new Vector3(xPos, yPos, 0f);

        // Flattens world z to 0 after placement under the camera.
        transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
        gameObject.SetActive(true);

        float posMagnitude = ((Vector2)transform.localPosition).magnitude;
        // The spin circle's radius is half of orthographicSize, a quarter of the view height.
        radius = halfFOV / 2f;
        // Angle at the centre between the note and its tangent point, defined only while the note
        // starts outside the circle. Example: orthographicSize 5, note at (0, 3): asin(2.5/3) ≈
        // 56.4°, giving 33.6°.
        float startAngleDif = 90f - Mathf.Asin(radius / posMagnitude) * Mathf.Rad2Deg;
        dir = (index % 2) * 2 - 1; //Even indexes travel clockwise, odd indexes travel counter-clockwise
        entryAngle = ((Mathf.Atan2(transform.localPosition.y, transform.localPosition.x) * Mathf.Rad2Deg) + (startAngleDif * dir)) * Mathf.Deg2Rad;

        tangentPoint = new Vector2(Mathf.Cos(entryAngle), Mathf.Sin(entryAngle)) * radius;

        float distToTan = ((Vector2)transform.localPosition - (Vector2)tangentPoint).magnitude;

        // The angular speed makes the spin start at the same linear speed as the straight
        // approach.
        float speedToTan = distToTan / getToTangent;

        startSpeed = speedToTan / radius;

        if(musicOrbNotes.Count > 0)
        {
            noteList = musicOrbNotes;
            cutscene = ct;
        }
    }

    public void FillNote()
    {
        fillNote.SetValue(animator);
    }

    public void MergeNote()
    {
        // Unparented so the camera no longer carries it; the camera-local tangent point becomes
        // world space by adding the camera position.
        transform.parent = null;

        startPos = transform.position;
        targetPos = CameraMovement.c.transform.position;
        tangentPoint += CameraMovement.c.transform.position;

        targetPos.z = startPos.z = tangentPoint.z = 0;


        // Each index waits a further noteDelay, 0.5 s, before moving.
        mergeTime = Time.time + noteDelay * noteIndex;
    }

    public void BreakNote()
    {
        transform.parent = null;
        breaking = true;
        breakStartTime = Time.time;
        // Each note waits 0–0.75 s before falling, then spins at 30–90 degrees per second in a
        // random direction.
        breakWait = Random.Range(0f, 0.75f);
        breakRotation = (Random.Range(30f, 90f)) * ((Random.Range(0, 2) * 2) - 1);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(Camera.main.transform.position, radius);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(Camera.main.transform.position + tangentPoint, 0.25f);

        Gizmos.DrawLine(transform.position, Camera.main.transform.position + tangentPoint);
        
    }
}
