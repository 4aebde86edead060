/*
 * Keeps a row of heart icons under this object in step with the player's health and maximum
 * health. SetupHearts rebuilds the row when its size is wrong and subscribes to the player's
 * change events. ChangeMaxHealth then adds or removes hearts to match, and ChangeHealth sets each
 * heart's animator flags.
 */
using System.Collections.Generic;
using UnityEngine;

public class HealthHandler : MonoBehaviour
{
    [SerializeField] GameObject heartPrefab;
    [SerializeField] List<Animator> hearts = new List<Animator>();

    public void SetupHearts() {
        // A row that already has the right size is kept, and only the event hookup runs.
        if (hearts.Count != NewPlayer.Instance.maxHealth) {
            Reset();
            for (int i = 0; i < NewPlayer.Instance.maxHealth; ++i) {
                AddHeart(false);
                if (i == 0)
                    hearts[i].SetBool("last", true);
                else if (i == NewPlayer.Instance.maxHealth - 1) 
                    hearts[i].SetBool("first", true);
            }
        }

        SetActions();
    }

    public void Reset() {
        if (hearts.Count > 0) {
            for (int i = 0; i < hearts.Count; ++i) {
                Destroy(hearts[i].gameObject);
            }
        }
        hearts = new List<Animator>();
    }

    public void AddHeart(bool playNewAnimation = false) {
        Transform heart = Instantiate(heartPrefab).transform;
        heart.SetParent(transform);
        // Hearts sit 125 units apart, placed by the count before this heart is added.
        heart.transform.localPosition = new Vector3(hearts.Count * 125f, 0f, 0f);
        hearts.Add(heart.GetComponent<Animator>());

        if (playNewAnimation)
            heart.GetComponent<Animator>().SetTrigger("new");
    }

    void RefillHealth() {
        NewPlayer.Instance.Heal(NewPlayer.Instance.maxHealth);
    }

    void SetActions() {
        // Subscribing only when the event has no listeners keeps repeated SetupHearts calls from
        // adding the handlers twice.
        if (NewPlayer.Instance.onMaxHealthChange == null)
            NewPlayer.Instance.onMaxHealthChange += ChangeMaxHealth;

        if (NewPlayer.Instance.onHealthChange == null)
            NewPlayer.Instance.onHealthChange += ChangeHealth;
    }

    public void ChangeMaxHealth () {
        while (NewPlayer.Instance.maxHealth != hearts.Count) {
            if (hearts.Count < NewPlayer.Instance.maxHealth) {
                AddHeart(true);
                // Each heart gained also heals the player to full.
                RefillHealth();
            }
            else {
                Destroy(hearts[hearts.Count-1].gameObject);
                hearts.RemoveAt(hearts.Count-1);
            }
        }
        ChangeHealth();
    }

    public void ChangeHealth() {
        for (int i = 0; i < hearts.Count; ++i) {
            bool isEmpty = i >= NewPlayer.Instance.health;
            // With health 3 and five hearts, indexes 3 and 4 are empty, index 2 is passed as
            // "first" and index 0 as "last", the same pairing SetupHearts uses.
            bool isLast = i == NewPlayer.Instance.health - 1;
            bool isFirst = i == 0 && !isEmpty;

            SetBools(hearts[i], isLast, isFirst, isEmpty);
        }
    }

    void SetBools (Animator anim, bool first, bool last, bool empty) {
        anim.SetBool("first", first);
        anim.SetBool("last", last);
        anim.SetBool("empty", empty);
    }
}
