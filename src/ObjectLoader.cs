/*
 * Registers itself on GameManager.control and, only when a save is loading, restores doors, blast
 * doors and scene-placed objects from saveData. Each record is found by its saved sibling index
 * through GetChild on this transform, so those objects must be its direct children in the same
 * order as at save time. Doors take back their flags and open state, blast doors reopen, and
 * objects return to their saved position and rotation.
 */
using UnityEngine;

public class ObjectLoader : MonoBehaviour
{
    void Start()
    {
        GameManager.control.objectLoader = this;
        if (!GameManager.control.loading)
            return;

        foreach (DoorData m_door in GameManager.control.saveData.doors)
        {
            Door door = transform.GetChild(m_door.index).GetComponent<Door>();
            door.locked = m_door.locked;
            door.disabled = m_door.disabled;
            door.special = m_door.special;
            if (m_door.open) door.Open(true);
        }
        Debug.Log("Loaded Doors");
        foreach (BlastDoorData m_blastDoor in GameManager.control.saveData.blastDoors)
        {
            if (m_blastDoor.open) transform.GetChild(m_blastDoor.index).GetComponent<BlastDoor>().Open();
        }
        Debug.Log("Loaded Blast Doors");
        foreach (ObjectData m_object in GameManager.control.saveData.objects)
        {
            Transform child = transform.GetChild(m_object.index);
            child.position = new Vector3(m_object.posX, m_object.posY, m_object.posZ);
            child.rotation = new Quaternion(m_object.rotX, m_object.rotY, m_object.rotZ, m_object.rotW);
        }
        Debug.Log("Loaded Objects");
    }
}
