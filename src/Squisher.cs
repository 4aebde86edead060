using UnityEngine;

public class Squisher : Springer
{
    [SerializeField]
    Transform squishObject;

    [SerializeField]
    PhysicsBase pb;

    Vector3 defaultScale;

    Vector2 prevV, curV;

    float prevGN, curGN;
    
    [SerializeField]
    float minAngle = 10, maxAngle = 90;
    [SerializeField]
    float minSquish = 0.5f, maxSquish = 0.9f;

    protected override void Start ()
    {
        defaultScale = squishObject.localScale;
        base.Start();
        
    }

    void FixedUpdate()
    {
        prevGN = curGN;
        curGN = GetGroundAngle();

        prevV = curV;
        curV = pb.velocity;

        //Squish when the ground angle changes sharply while the body slows down
        float gAngleDif = Mathf.Abs(curGN - prevGN);
        // With minAngle 10, maxAngle 90 and a 50° change, (50-10)/80 = 0.5, so the squish is
        // 0.5*0.4+0.5 = 0.7.
        if (gAngleDif > minAngle && curV.sqrMagnitude < prevV.sqrMagnitude)
        {
            current = Mathf.Clamp01((gAngleDif - minAngle) / (maxAngle - minAngle)) * (maxSquish - minSquish) + minSquish;
        }

        // Springs the squish back toward 0 each physics step.
        SpringStep(0, 0, 9999);
        
        // Widens x and shrinks y by the same amount, so the volume looks preserved.
        squishObject.localScale = new Vector3(defaultScale.x + current, defaultScale.y - current, defaultScale.z);
    }
    

    public void Bounce()
    {
        current = minSquish;
    }

    float GetGroundAngle()
    {
        Vector2 avgNormal = Vector2.zero;
        int colInc = 0;

        for (int i = 0; i < pb.cols.Count; i++)
        {
            if (pb.cols[i].gameObject.layer == LayerMask.NameToLayer("Ground")
                || pb.cols[i].gameObject.layer == LayerMask.NameToLayer("Platform"))
            {
                colInc++;
                avgNormal += pb.colNormals[i];
            }
        }
        // With no ground or platform contacts the normal stays zero and the angle is 0, so
        // landing on flat ground (90) is a sharp change.
        if (colInc > 0) avgNormal /= colInc;
        return Mathf.Atan2(avgNormal.y, avgNormal.x) * Mathf.Rad2Deg;
    }
}
