/*
 * Records a boss kill. TriggerBossSave switches the trigger to NoRefresh and arms it, and Activate
 * queues the boss's unlock song in player stats. On enable, for refresh modes below OneTime, a
 * trigger already saved destroys the listed objects, the boss title and this object, so the boss
 * does not reappear.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossSaveTrigger : Trigger
{
    [SerializeField] List<GameObject> removeObjects = new List<GameObject>();
    bool activating;

    public void TriggerBossSave()
    {
        refresh = TriggerRefresh.NoRefresh;
        activating = true;
    }

    public override void OnEnable()
    {
        if(refresh < TriggerRefresh.OneTime && PlayerStats.FindTrigger(this))
        {
            RemoveBoss();
        }
        base.OnEnable();
    }

    protected override bool CheckForActivate()
    {
        return activating;
    }

    protected override void Activate()
    {
        activating = false;
        PlayerStats.Instance.songsOwed.Add(GetComponent<BossBase>().unlockSong);
    }

    protected void RemoveBoss()
    {
        for (int i = 0; i < removeObjects.Count; i++)
        {
            Destroy(removeObjects[i]);
        }
        if(GetComponent<BossBase>().bossTitle)Destroy(GetComponent<BossBase>().bossTitle.gameObject);
        Destroy(gameObject);
    }
}
