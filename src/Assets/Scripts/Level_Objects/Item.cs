/*
 * A pickup that registers in GameManager.control.items and saves its transform, id and itemName
 * into saveData.items. While a save is loading, an item not marked loaded destroys itself in
 * Start, so only items rebuilt from save data remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class Item : MonoBehaviour
{
    public int id;
    public string itemName;
    public int sound;
    public List<Sprite> sprites;
    public bool loaded;

    ItemData data = new ItemData();

    private void Start()
    {
        if (!loaded && GameManager.control.loading) Destroy(gameObject);
        else GameManager.control.items.Add(this);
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
        data.itemName = itemName;
        GameManager.control.saveData.items.Add(data);
    }
}
