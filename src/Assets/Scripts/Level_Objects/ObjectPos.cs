/*
 * Saves the transform, id and sibling index of a movable object. Objects flagged instantiated go
 * to saveData.instantiatedObjects and, while a save is loading, destroy themselves in Start unless
 * marked loaded; all others go to saveData.objects, always register, and ObjectLoader moves them
 * back by sibling index.
 */
using UnityEngine;

public class ObjectPos : MonoBehaviour
{
    public int id;
    public bool instantiated;
    public bool loaded;

    ObjectData data = new ObjectData();

    private void Start()
    {
        if (instantiated && !loaded && GameManager.control.loading) Destroy(gameObject);
        else GameManager.control.objects.Add(this);
    }

    public void Save()
    {
        data.posX = transform.position.x;
        data.posY = transform.position.y;
        data.posZ = transform.position.z;
        data.rotX = transform.rotation.x;
        data.rotY = transform.rotation.y;
        data.rotZ = transform.rotation.z;
        data.rotW = transform.rotation.w;
        data.id = id;
        data.index = transform.GetSiblingIndex();
        data.instantiated = instantiated;
        if (instantiated) GameManager.control.saveData.instantiatedObjects.Add(data);
        else GameManager.control.saveData.objects.Add(data);
    }
}
