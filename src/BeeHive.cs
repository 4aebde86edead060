/*
 * Keeps a hive populated up to maxBees: while under the limit and idle, Update keeps setting the
 * Birth trigger, and InstantiateBee spawns a bee 2.4 units above the hive under its ScreenBox,
 * makes it jump, links it back to this hive, counts it and then blocks new births for two seconds.
 */
using UnityEngine;
using System.Collections;

public class BeeHive : MonoBehaviour
    {
        [SerializeField]
        private GameObject bee;

        [SerializeField] private Animator beeHiveAnim;
        
        public float maxBees;
        public int totalBees;
        
        private bool instantiating;

        // Update is called once per frame
        void Update()
        {
            // Runs every frame, so the trigger is set again and again until instantiating turns
            // true.
            if (totalBees < maxBees && !instantiating)
            {
                beeHiveAnim.SetTrigger("Birth");
            }
        }

        private IEnumerator InstantiateBee()
        {
            if (totalBees >= maxBees)
            {
                yield break;    
            }

            instantiating = true;
            
            Transform p = GetComponentInParent<ScreenBox>().transform;
            GameObject beeClone = Instantiate(bee, new Vector3(transform.position.x, transform.position.y + 2.4f, 
                transform.position.z), Quaternion.identity, p);

            yield return new WaitForSeconds(0.1f);
            
            beeClone.GetComponent<JellyBee>().Jump();
            beeClone.GetComponent<JellyBee>().beeHive = this;
            
            totalBees += 1;
            yield return new WaitForSeconds(2f);

            instantiating = false;
        }
        
    }
