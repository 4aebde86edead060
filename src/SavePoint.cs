/*
 * Item receiver that saves the game when an item is added, recording this point's root scene name
 * and world load position.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SavePoint : ItemReceiver
{
    [Header("Save Position")]
    [SerializeField]
    public Vector2 loadPos;
    [HideInInspector]
    public string scene;

    protected override void Start()
    {
        scene = transform.root.name;
        // loadPos is authored relative to the point and converted to world space once in Start.
        loadPos += (Vector2)transform.position;
        base.Start();
    }

    public override void OnItemAdd()
    {
        base.OnItemAdd();
        // Removes the "saving" item before recording the point and saving.
        PlayerStats.Instance.RemoveItem("saving");
        PlayerStats.Instance.prevSavePoint.Set(this);
        PlayerStats.Save();
    }
}
