/*
 * Saves whether a blast door is open, keyed by its sibling index, which ObjectLoader looks up
 * among its own children, so door order must not change between save and load. Open disables its
 * colliders and sets the Animator's Open bool.
 */
using UnityEngine;

public class BlastDoor : MonoBehaviour
{
    public bool open;

    BlastDoorData data = new BlastDoorData();

    private void Start()
    {
        GameManager.control.blastDoors.Add(this);
    }

    public void Save()
    {
        data.index = transform.GetSiblingIndex();
        data.open = open;
        GameManager.control.saveData.blastDoors.Add(data);
    }

    public void Open()
    {
        open = true;
        foreach (Collider2D collider in GetComponents<Collider2D>())
        {
            collider.enabled = false;
        }
        GetComponent<Animator>().SetBool("Open", true);
    }
}
