/*
 * Holds the game's persistent state in one singleton that survives scene loads, and moves that
 * state to and from disk. Awake keeps the first instance and applies saved settings. Save empties
 * each saveData list, calls Save on every live object in the matching registered list, copies the
 * player fields in and writes the whole record as JSON. Load reads the record back, restores the
 * player fields, sets loading and switches to the saved scene, where EnvironmentLoader respawns
 * the saved objects. New resets the player and starts the tutorial scene, and Die reloads the last
 * save after a slow-motion pause.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.IO;

/// <summary>
/// Save and Load copy these player fields to and from GameManager one by one, and scene names the
/// scene that Load switches to.
/// </summary>
[System.Serializable]
public class PlayerData
{
    public int reputation;
    public int health;
    public float playerX;
    public float playerY;
    public float playerZ;
    public int keys;
    public int specialKeys;
    public int healAmmo;
    public int[] ammo;
    public int[] ammoInClip;
    public bool hasCandle;
    public bool hasMedkit;
    public bool hasBat;
    public int gun;
    public int bossesKilled;
    public string scene;
}

/// <summary>
/// Pose of one item, with id indexing itemPrefabs and itemName copied back onto its Item when
/// EnvironmentLoader respawns it.
/// </summary>
[System.Serializable]
public class ItemData
{
    public float posX, posY, posZ;
    public float rotX, rotY, rotZ, rotW;
    public int id;
    public string itemName;
}

[System.Serializable]
public class EnemyData
{
    /// <summary>
    /// dirX becomes the respawned enemy's X scale, so its sign sets which way the enemy faces.
    /// </summary>
    public float dirX;
    public float posX, posY, posZ;
    public float rotX, rotY, rotZ, rotW;
    public int health;
    public int id;
}

[System.Serializable]
public class BossData
{
    public float dirX;
    public float posX, posY, posZ;
    public float rotX, rotY, rotZ, rotW;
    public int health;
    public int id;
}

[System.Serializable]
public class DoorData
{
    public int index;
    public bool open;
    public bool locked;
    public bool disabled;
    public bool special;
    public bool requireDeadBoss;
}

[System.Serializable]
public class BlastDoorData
{
    public int index;
    public bool open;
}

[System.Serializable]
public class DestroyableData
{
    public float posX, posY, posZ;
    public float rotX, rotY, rotZ, rotW;
    public int id;
    public int health;
}

[System.Serializable]
public class ThrowableData
{
    public float posX, posY, posZ;
    public float rotX, rotY, rotZ, rotW;
    public int id;
}

/// <summary>
/// Every list starts empty, so Save can Clear them on a fresh instance; objects and
/// instantiatedObjects share the ObjectData record type.
/// </summary>
[System.Serializable]
public class SaveData
{
    public PlayerData player = new PlayerData();
    public List<ItemData> items = new List<ItemData>();
    public List<EnemyData> enemies = new List<EnemyData>();
    public List<BossData> bosses = new List<BossData>();
    public List<DoorData> doors = new List<DoorData>();
    public List<BlastDoorData> blastDoors = new List<BlastDoorData>();
    public List<ThrowableData> throwables = new List<ThrowableData>();
    public List<DestroyableData> destroyables = new List<DestroyableData>();
    public List<ObjectData> objects = new List<ObjectData>();
    public List<ObjectData> instantiatedObjects = new List<ObjectData>();
}

/// <summary>
/// These defaults stay in force when no Settings.json exists, because LoadSettings replaces this
/// object only when the file is found.
/// </summary>
[System.Serializable]
public class SettingData
{
    public bool showAmmoAsClips;
    public bool showHealthBar = true;
    public bool showScreenBlood = true;
    public bool disableClickToAim;
    public int pixelLightCount = 4;
    public float ambientBrightness = 0.5f;
    public bool dithering = true;
    public bool vignette = true;
    public bool bloom = true;
}

public class GameManager : MonoBehaviour
{
    [Header("References")]
    public static GameManager control;
    public PostProcessingProfile profile;
    public GameObject player;
    public GameGuiManager guiManager;
    public EnvironmentLoader environmentLoader;
    public ObjectLoader objectLoader;

    [Header("Other")]
    public UnityEvent onDie;
    public List<Gun> guns;
    public bool talkingToNpc;

    [Header("Player Data")]
    public Vector3 playerPos;
    public int reputation;
    public int health;
    public int healAmmo;
    public int[] ammo;
    public int[] ammoInClip;
    public bool hasCandle;
    public bool hasMedkit;
    public bool hasBat;
    /// <summary>
    /// New sets -1, which lies outside any index into guns; any other value indexes guns, ammo and
    /// ammoInClip.
    /// </summary>
    public int gun = -1;
    public int keys;
    public int specialKeys;
    public int bossesKilled;
    public string currentScene;

    [Header("Prefabs")]
    public GameObject[] itemPrefabs;
    public GameObject[] enemyPrefabs;
    public GameObject[] bossPrefabs;
    public GameObject[] destroyablePrefabs;
    public GameObject[] throwablePrefabs;
    public GameObject[] objectPrefabs;

    [Header("Save Data")]
    public SaveData saveData;
    public List<Enemy> enemies;
    public List<Item> items;
    public List<Boss> bosses;
    public List<Door> doors;
    public List<BlastDoor> blastDoors;
    public List<Destroyable> destroyables;
    public List<ObjectPos> objects;
    public List<Throwable> throwables;

    [Header("Scene Load Data")]
    public bool loading;

    [Header("Settings")]
    public SettingData settings = new SettingData();
    public bool skipMenuAnimation = false;

	void Awake()
    {
        // The first instance becomes the shared control and survives scene loads. Any later copy
        // destroys itself and returns before LoadSettings, so settings are read once.
        if(control == null)
        {
            control = this;
            DontDestroyOnLoad(gameObject);
        }
        else if(control != this)
        {
            Destroy(gameObject);
            return;
        }

        LoadSettings();
    }
    
    public void New()
    {
        skipMenuAnimation = true;
        loading = false;
        bossesKilled = 0;
        reputation = 0;
        health = 100;
        keys = 0;
        specialKeys = 0;
        // There is one ammo slot per entry in guns, so an array index matches a gun index.
        ammo = new int[guns.Count];
        ammoInClip = new int[guns.Count];
        healAmmo = 0;
        hasCandle = false;
        gun = -1;
        hasMedkit = false;
        hasBat = false;
        playerPos = new Vector3(0, 0, 0);
        StartCoroutine(GoToScene("TUTORIAL"));
    }

    public void Save(bool json = false)
    {
        saveData.items.Clear();
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null)
            {
                items[i].Save();
            }
            else
            {
                // Destroyed objects compare equal to null in Unity. The entry is dropped and i
                // steps back, so the entry that shifts into slot i is not skipped.
                items.Remove(items[i]);
                i--;
            }
        }
        Debug.Log("Saved Item Data");

        saveData.enemies.Clear();
        for (int i = 0; i < enemies.Count; i++)
        {
            if (enemies[i] != null)
            {
                enemies[i].Save();
            }
            else
            {
                enemies.Remove(enemies[i]);
                i--;
            }
        }
        Debug.Log("Saved Enemy Data");

        saveData.bosses.Clear();
        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[i] != null)
            {
                bosses[i].Save();
            }
            else
            {
                bosses.Remove(bosses[i]);
                i--;
            }
        }
        Debug.Log("Saved Boss Data");

        saveData.doors.Clear();
        for (int i = 0; i < doors.Count; i++)
        {
            if (doors[i] != null)
            {
                doors[i].Save();
            }
            else
            {
                doors.Remove(doors[i]);
                i--;
            }
        }
        Debug.Log("Saved Door Data");

        saveData.throwables.Clear();
        for (int i = 0; i < throwables.Count; i++)
        {
            if (throwables[i] != null)
            {
                throwables[i].Save();
            }
            else
            {
                throwables.Remove(throwables[i]);
                i--;
            }
        }
        Debug.Log("Saved Throwable Data");

        saveData.objects.Clear();
        // Both object lists are emptied ahead of the single loop over objects.
        saveData.instantiatedObjects.Clear();
        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i] != null)
            {
                objects[i].Save();
            }
            else
            {
                objects.Remove(objects[i]);
                i--;
            }
        }
        Debug.Log("Saved Miscellaneous Object Data");

        saveData.destroyables.Clear();
        for (int i = 0; i < destroyables.Count; i++)
        {
            if (destroyables[i] != null)
            {
                destroyables[i].Save();
            }
            else
            {
                destroyables.Remove(destroyables[i]);
                i--;
            }
        }
        Debug.Log("Saved Destroyable Data");

        saveData.blastDoors.Clear();
        for (int i = 0; i < blastDoors.Count; i++)
        {
            if (blastDoors[i] != null)
            {
                blastDoors[i].Save();
            }
            else
            {
                blastDoors.Remove(blastDoors[i]);
                i--;
            }
        }
        Debug.Log("Saved Blast Door Data");

        currentScene = SceneManager.GetActiveScene().name;
        saveData.player.reputation = reputation;
        saveData.player.bossesKilled = bossesKilled;
        saveData.player.health = health;
        saveData.player.playerX = player.transform.position.x;
        saveData.player.playerY = player.transform.position.y;
        saveData.player.playerZ = player.transform.position.z;
        // Arrays are reference types, so the save record shares the live ammo arrays rather than
        // holding copies; Load assigns them back the same way.
        saveData.player.ammo = ammo;
        saveData.player.ammoInClip = ammoInClip;
        saveData.player.healAmmo = healAmmo;
        saveData.player.hasCandle = hasCandle;
        saveData.player.hasMedkit = hasMedkit;
        saveData.player.hasBat = hasBat;
        saveData.player.gun = gun;
        saveData.player.keys = keys;
        saveData.player.scene = currentScene;
        saveData.player.specialKeys = specialKeys;
        Debug.Log("Saved Player Data");
        
        // Both paths write the same JSON text; json only picks the file name, Save.ken.json or
        // Save.ken.
        if(json)
        {
            File.WriteAllText(Application.persistentDataPath + "/Save.ken.json", JsonUtility.ToJson(saveData));
        }
        else
        {
            File.WriteAllText(Application.persistentDataPath + "/Save.ken", JsonUtility.ToJson(saveData));
        }
        Debug.Log("Finished Saving Data");
    }
    
    public void Load(bool json = false)
    {

        // The json flag must match the one used when saving, since each mode checks and reads only
        // its own file; with no file, a new game starts.
        if ((json && File.Exists(Application.persistentDataPath + "/Save.ken.json")) || (!json && File.Exists(Application.persistentDataPath + "/Save.ken")))
        {
            loading = true;
            skipMenuAnimation = true;
            if (json)
            {
                saveData = JsonUtility.FromJson<SaveData>(File.ReadAllText(Application.persistentDataPath + "/Save.ken.json"));
            }
            else
            {
                saveData = JsonUtility.FromJson<SaveData>(File.ReadAllText(Application.persistentDataPath + "/Save.ken"));
            }
            
            reputation = saveData.player.reputation;
            bossesKilled = saveData.player.bossesKilled;
            health = saveData.player.health;
            keys = saveData.player.keys;
            specialKeys = saveData.player.specialKeys;
            ammo = saveData.player.ammo;
            ammoInClip = saveData.player.ammoInClip;
            healAmmo = saveData.player.healAmmo;
            hasCandle = saveData.player.hasCandle;
            gun = saveData.player.gun;
            hasMedkit = saveData.player.hasMedkit;
            hasBat = saveData.player.hasBat;
            // playerPos only holds the saved spot here; nothing in this method moves the player.
            playerPos = new Vector3(saveData.player.playerX, saveData.player.playerY, saveData.player.playerZ);
            Debug.Log("Loaded last saved game");

            StartCoroutine(GoToScene(saveData.player.scene));
        }
        else
        {
            New();
        }
    }
    
    public void Quit()
    {
        Application.Quit();
    }

    public IEnumerator GoToScene(string scene)
    {
        currentScene = scene;
        skipMenuAnimation = true;
        // The time scale is reset first, so a slowed or frozen game resumes at normal speed in the
        // new scene.
        Time.timeScale = 1;
        AsyncOperation operation = SceneManager.LoadSceneAsync(scene);
        
        if(guiManager != null)
        {
            // Progress is polled only when a GUI manager is registered; otherwise the coroutine
            // logs and ends as soon as the load starts.
            while (!operation.isDone)
            {
                // Unity reports async load progress only up to 0.9 until activation, so it is
                // rescaled: 0.45 shows as 0.5, and 0.9 or more shows as 1.
                float progress = Mathf.Clamp01(operation.progress / 0.9f);
                guiManager.UpdateProgress(progress);
                yield return null;
            }
        }
        
        Debug.Log("Going to scene: " + scene);
    }

    void OnLevelWasLoaded(int level)
    {
        // Ambient light is reapplied on every load, since each scene brings its own render
        // settings.
        RenderSettings.ambientLight = new Color(settings.ambientBrightness, settings.ambientBrightness, settings.ambientBrightness);
        // Level 0 is the first scene in the build list. After New, Load or GoToScene has set
        // skipMenuAnimation, the camera animator in that scene is told to skip.
        if(level == 0)
        {
            if(skipMenuAnimation)
            {
                Camera.main.GetComponent<Animator>().SetBool("Skip", true);
            }
        }
    }

    public IEnumerator Die()
    {
        onDie.Invoke();
        // At a time scale of 0.3, the 0.5 second scaled wait lasts about 1.7 real seconds;
        // GoToScene later restores normal speed.
        Time.timeScale = 0.3f;
        yield return new WaitForSeconds(0.5f);
        // Load uses the default non-JSON file, and with no save on disk it falls through to New.
        Load();
    }

    public void OnApplicationQuit()
    {
        SaveSettings();
    }

    void SaveSettings()
    {
        File.WriteAllText(Application.persistentDataPath + "/Settings.json", JsonUtility.ToJson(settings));
    }

    void LoadSettings()
    {
        if (File.Exists(Application.persistentDataPath + "/Settings.json"))
        {
            settings = JsonUtility.FromJson<SettingData>(File.ReadAllText(Application.persistentDataPath + "/Settings.json"));
            // Settings are applied right after they are read, so quality, lighting and
            // post-processing match the file from the first scene.
            ChangeSettings();
        }
    }

    public void ChangeSettings()
    {
        QualitySettings.pixelLightCount = settings.pixelLightCount;
        RenderSettings.ambientLight = new Color(settings.ambientBrightness, settings.ambientBrightness, settings.ambientBrightness);
        Debug.Log("Set ambient brightness to " + settings.ambientBrightness);
        profile.dithering.enabled = settings.dithering;
        profile.vignette.enabled= settings.vignette;
        profile.bloom.enabled = settings.bloom;
    }

    /// <summary>
    /// Random.value lies in 0..1 inclusive, so Chance(0.25) is true about a quarter of the time, 0
    /// or less is never true and above 1 is always true.
    /// </summary>
    public static bool Chance(float chance)
    {
        return Random.value < chance;
    }
}
