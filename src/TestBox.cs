using UnityEngine;
/// <summary>
/// Using the PhysicBase class
/// This object has different values defined from the defaults given in the physics base
/// </summary>
public class TestBox : PhysicsBase {
    //aside: move and velocity are both measures of speed, 
    //but move is used to take in input values given via the gamepad(or keyboard) and will not be used in any calculations
    //velocity is purely a calculation, and is used to move the game object around
    public Vector2 move;
    public float jumpVelocity = 15;
    float prevJump;
    bool jumping;
    //The following values are different from the defaults in the PhysicBase class, and are saved here
    //They get swapped with the values defined in the base
    float d_Friction;
    float d_maxSlope;
    float d_fullStickSlope;
    float d_stickRange;

    /// <summary>
    /// default values get saved right before we start
    /// </summary>
    protected override void Start() {
        // Copies taken before base.Start so the Vertical2 toggle below can restore these inspector
        // values every frame.
        d_Friction = friction;
        d_maxSlope = maxSlope;
        d_fullStickSlope = fullStickSlope;
        d_stickRange = stickRange;
        base.Start();
    }

    /// <summary>
    /// Although this is an update loop, it's not on a regular everyday MonoBehaviour
    /// physics use fixedupdate calls instead of regular update, because they're calculations onlly meant to 
    /// get called at a certain time 
    /// </summary>
    protected override void Update() {
        base.Update();

        // Horizontal input is accepted only while the ground angle is under maxSlope; on steeper
        // ground it is zeroed.
        if (angle < maxSlope) {
            move = new Vector2(Input.GetAxis("Horizontal2")*Time.fixedDeltaTime, 0);
        } else {
            move = Vector2.zero;
        }

        //Jump
        if(Input.GetAxis("Jump") > .5f && prevJump <= .5f && !jumping ) {
            // When falling, the downward speed is replaced rather than added to, so the jump isn't
            // cancelled out.
            if(velocity.y < 0) {
                velocity.y = jumpVelocity * Time.fixedDeltaTime;
            } else {
                velocity.y += jumpVelocity * Time.fixedDeltaTime;
            }
            jumping = true;
            // Blocks another jump for 0.25 seconds.
            Invoke("ResetJump", .25f);
        }

        //Test altering different physics values, and changing color
        if (Input.GetAxis("Vertical2") < -.5f) {
            friction = 0;
            maxSlope = 0;
            fullStickSlope = 0;
            stickRange = 0;
            GetComponent<SpriteRenderer>().color = Color.blue;
        } else {
            friction = d_Friction;
            maxSlope = d_maxSlope;
            fullStickSlope = d_fullStickSlope;
            stickRange = d_stickRange;
            GetComponent<SpriteRenderer>().color = new Color(0, .5f, 0);
        }

        prevJump = Input.GetAxis("Jump");
        // Input is scaled by fixedDeltaTime, e.g. axis 1 with a 0.02 step gives 0.02.
        pendingVelocity = move;
    }

    void ResetJump() {
        jumping = false;
    }
}
