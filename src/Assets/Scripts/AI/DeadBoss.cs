/*
 * Die disables every 2D collider, triggers Finish or Die according to finishedByPlayer, and
 * destroys the object one second later.
 */
using System.Collections;
using UnityEngine;

public class DeadBoss : MonoBehaviour
{
    public IEnumerator Die(bool finishedByPlayer)
    {
        foreach (Collider2D collider in GetComponents<Collider2D>())
        {
            collider.enabled = false;
        }
        GetComponent<Animator>().SetTrigger(finishedByPlayer ? "Finish" : "Die");
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }
}
