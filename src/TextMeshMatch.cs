using UnityEngine;

public class TextMeshMatch : MonoBehaviour
{
    [SerializeField] TextMesh textMesh;
    [SerializeField] TextMesh textMeshMatch;

    // Start is called before the first frame update
    void Start()
    {
        // Copied once at Start; later changes to the source are not followed.
        textMesh.text = textMeshMatch.text;
    }
}
