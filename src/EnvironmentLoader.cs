/*
 * Rebuilds a scene's saved dynamic objects from the shared save data held by GameManager.control.
 * On Start the component registers itself with that manager, and it runs LoadScene only when the
 * manager's loading flag is set. LoadScene walks six save-data lists in turn: items, enemies,
 * bosses, throwables, destroyables and instantiated objects. For each record it spawns the prefab
 * the record's id selects, restores its pose and per-kind state, marks it loaded and parents it
 * under this object. Each record id must be a valid index into the matching prefab array on the
 * manager.
 */
using UnityEngine;

public class EnvironmentLoader : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Registration happens before the loading check, so the manager holds this loader whether
        // or not a save is being restored.
        GameManager.control.environmentLoader = this;
        Debug.Log(GameManager.control.loading + " on " + gameObject.name);
        if(GameManager.control.loading)
        {
            LoadScene();
        }
    }

    public void LoadScene()
    {
        foreach (ItemData m_item in GameManager.control.saveData.items)
        {
            // The saved id is used directly as an index into itemPrefabs, so stored ids must stay
            // in step with that array's order.
            GameObject newItem = Instantiate(GameManager.control.itemPrefabs[m_item.id]);

            newItem.transform.position = new Vector3(m_item.posX, m_item.posY, m_item.posZ);
            // The rotation is rebuilt from the four stored quaternion components exactly as saved,
            // with no normalising.
            newItem.transform.rotation = new Quaternion(m_item.rotX, m_item.rotY, m_item.rotZ, m_item.rotW);
            newItem.GetComponent<Item>().itemName = m_item.itemName;
            newItem.GetComponent<Item>().loaded = true;
            // SetParent runs after the world position and rotation are set, and by default it
            // keeps that world pose while moving the object under this loader.
            newItem.transform.SetParent(transform);
        }
        Debug.Log("Loaded Items");
        foreach (EnemyData m_enemy in GameManager.control.saveData.enemies)
        {
            GameObject newEnemy = Instantiate(GameManager.control.enemyPrefabs[m_enemy.id]);
            newEnemy.GetComponent<Enemy>().health = m_enemy.health;
            newEnemy.GetComponent<Enemy>().loaded = true;
            // Only the X scale takes the saved dirX, so a stored -1 mirrors the enemy horizontally
            // and 1 keeps it as authored; Y and Z are reset to 1.
            newEnemy.transform.localScale = new Vector3(m_enemy.dirX, 1, 1);

            newEnemy.transform.position = new Vector3(m_enemy.posX, m_enemy.posY, m_enemy.posZ);
            newEnemy.transform.rotation = new Quaternion(m_enemy.rotX, m_enemy.rotY, m_enemy.rotZ, m_enemy.rotW);
            newEnemy.transform.SetParent(transform);
        }
        Debug.Log("Loaded Enemies");
        foreach (BossData m_boss in GameManager.control.saveData.bosses)
        {
            GameObject newBoss = Instantiate(GameManager.control.bossPrefabs[m_boss.id]);
            newBoss.GetComponent<Boss>().health = m_boss.health;
            newBoss.GetComponent<Boss>().loaded = true;

            newBoss.transform.position = new Vector3(m_boss.posX, m_boss.posY, m_boss.posZ);
            newBoss.transform.rotation = new Quaternion(m_boss.rotX, m_boss.rotY, m_boss.rotZ, m_boss.rotW);
            newBoss.transform.SetParent(transform);
        }
        Debug.Log("Loaded Bosses");
        foreach (ThrowableData m_throwable in GameManager.control.saveData.throwables)
        {
            GameObject newThrowable = Instantiate(GameManager.control.throwablePrefabs[m_throwable.id]);
            newThrowable.GetComponent<Throwable>().loaded = true;

            newThrowable.transform.position = new Vector3(m_throwable.posX, m_throwable.posY, m_throwable.posZ);
            newThrowable.transform.rotation = new Quaternion(m_throwable.rotX, m_throwable.rotY, m_throwable.rotZ, m_throwable.rotW);
            newThrowable.transform.SetParent(transform);
        }
        Debug.Log("Loaded Throwables");
        foreach (DestroyableData m_destroyable in GameManager.control.saveData.destroyables)
        {
            GameObject newDestroyable = Instantiate(GameManager.control.destroyablePrefabs[m_destroyable.id]);
            newDestroyable.GetComponent<Destroyable>().health = m_destroyable.health;
            newDestroyable.GetComponent<Destroyable>().loaded = true;

            newDestroyable.transform.position = new Vector3(m_destroyable.posX, m_destroyable.posY, m_destroyable.posZ);
            newDestroyable.transform.rotation = new Quaternion(m_destroyable.rotX, m_destroyable.rotY, m_destroyable.rotZ, m_destroyable.rotW);
            newDestroyable.transform.SetParent(transform);
        }
        Debug.Log("Loaded Destroyables");
        foreach (ObjectData m_object in GameManager.control.saveData.instantiatedObjects)
        {
            GameObject newObject = Instantiate(GameManager.control.objectPrefabs[m_object.id]);
            newObject.GetComponent<ObjectPos>().loaded = true;

            newObject.transform.position = new Vector3(m_object.posX, m_object.posY, m_object.posZ);
            newObject.transform.rotation = new Quaternion(m_object.rotX, m_object.rotY, m_object.rotZ, m_object.rotW);
            newObject.transform.SetParent(transform);
        }
        Debug.Log("Loaded Instantiated Objects");
    }
}
