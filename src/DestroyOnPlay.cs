using UnityEngine;

public class DestroyOnPlay : MonoBehaviour
{
    // Destroy the instance of this game object when the game loads.
    void Update()
    {
        Destroy(gameObject);
    }
}
