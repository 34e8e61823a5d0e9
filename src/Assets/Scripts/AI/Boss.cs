/*
 * Keeps a boss's health and registers it in GameManager.control.bosses; while a save is loading, a
 * boss not marked loaded destroys itself instead. Save copies transform, health, id and x scale
 * into one BossData.
 */
using UnityEngine;

public class Boss : MonoBehaviour
{
    public int id;
    public int health = 10;
    public bool loaded;

    BossData data = new BossData();

    private void Start()
    {
        if (!loaded && GameManager.control.loading) Destroy(gameObject);
        else GameManager.control.bosses.Add(this);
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
        data.health = health;
        data.id = id;
        data.dirX = transform.localScale.x;
        GameManager.control.saveData.bosses.Add(data);
    }

    public void Damage(int damage)
    {
        health -= damage;
        GetComponent<Animator>().SetTrigger("Damage");
        // Remove returns true only the first time, so the DeadBoss swap runs once even if Damage
        // is called again before Destroy(this) takes effect at the end of the frame.
        if (health <= 0 && GameManager.control.bosses.Remove(this))
        {
            Debug.Log("Boss defeated");
            gameObject.AddComponent<DeadBoss>();
            Destroy(this);
        }
    }
}
