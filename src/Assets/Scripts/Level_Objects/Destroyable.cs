/*
 * Breakable object that registers in GameManager.control.destroyables and saves transform, id and
 * health; while a save is loading, one not marked loaded destroys itself in Start. Damage
 * subtracts from health and destroys the object at zero or below.
 */
using UnityEngine;

public class Destroyable : MonoBehaviour
{
    public int id;
    public int health = 30;
    public bool loaded;

    DestroyableData data = new DestroyableData();

    private void Start()
    {
        if (!loaded && GameManager.control.loading) Destroy(gameObject);
        else GameManager.control.destroyables.Add(this);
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
        data.health = health;
        GameManager.control.saveData.destroyables.Add(data);
    }

    public void Damage(int damage)
    {
        health -= damage;
        // With the default health of 30, three hits of 10 or one hit of 30 or more break it.
        if (health <= 0)
        {
            Debug.Log("Destroyable broken");
            Destroy(gameObject);
        }
    }
}
