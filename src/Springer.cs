using UnityEngine;

public class Springer : MonoBehaviour
{
    protected float current, v, omega, zeta, oo;
    public float frequency = 1f;
    public float reduction = 0.9f;

    protected virtual void Start()
    {
        UpdateMath();
    }

    protected void UpdateMath()
    {
        //Math to calculate the omega
        omega = frequency * 2 * Mathf.PI;

        //Simple math to calculate zeta
        zeta = Mathf.Log(1 - reduction) / -omega;

        //To reduce work in the actual springStep
        oo = omega * omega;
    }

    //The current state is the value you want to change with this spring.
    //The spring moves it toward the target at a decaying rate
    public void SpringStep(float target, float vClamp = 0, float cMax = 9999, int count = 0)
    {
        // count caps recursion at 100 steps.
        count++;

        //Alias for prettier math
        float z2 = 2f * Time.deltaTime * zeta * omega;
        float oot2 = Time.fixedDeltaTime * oo;
        float part = Time.fixedDeltaTime * oot2;
        float det = 1 + z2 + part;
        float newRX = (1 + z2) * current + Time.fixedDeltaTime * v + part * target;
        float newV = v + oot2 * (target - current);

        //Set the values.
        current = newRX / det;
        if (vClamp != 0)
        {
            // Limits the change in velocity per step to ±vClamp when vClamp isn't 0.
            v = Mathf.Clamp(newV / det, v - vClamp, v + vClamp);
        }
        else
        {
            v = newV / det;
        }

        // While the value stays above cMax, another step runs, up to 100 in total.
        if (current > cMax && count < 100)
        {
            SpringStep(target, vClamp, cMax, count);
        }
    }
}
