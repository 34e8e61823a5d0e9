/*
 * At Start it adds itself to GameManager.control.throwables, unless a load is running and this
 * object was not marked as loaded, in which case it destroys itself. Save writes the id, position
 * and rotation into the object's single ThrowableData and appends that to the manager's save data.
 */
using System.Collections.Generic;
using UnityEngine;

public class Throwable : MonoBehaviour
{
    public int id;
    public bool heavy;
    public List<Sprite> sprites;
    public bool loaded;

    ThrowableData data = new ThrowableData();

    private void Start()
    {
        if (!loaded && GameManager.control.loading) Destroy(gameObject);
        else GameManager.control.throwables.Add(this);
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
        GameManager.control.saveData.throwables.Add(data);
    }
}
