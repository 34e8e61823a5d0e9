/*
 * Drives the player character each frame. It reads input to equip items, carry and throw objects,
 * aim and fire the current gun, heal, swing a bat and reload, and it uses trigger contacts to
 * track what can be picked up, opened, talked to or read. Most lasting state lives on
 * GameManager.control (health, reserve and clip ammo per gun index, keys, owned items, current gun
 * index), and this component reads and writes it directly, saving after each pickup, interaction
 * and note. Trigger enter and exit keep the pickups, interactions, notes, openableDoor and
 * throwable references current, and Update acts on them when Use is pressed. One delay timestamp
 * rate-limits most actions, and three AudioSources, taken in component order, play general sounds,
 * footsteps and gunshots.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// The Animator is required because Awake caches it and nearly every action sets one of its
/// parameters.
/// </summary>
[RequireComponent(typeof(Animator))]
public class Player2D : MonoBehaviour
{
    #region Private Variables

    private Animator anim;

    #region Prefabs

    [Header("Prefabs")]

    public GameObject laserPrefab;
    public GameObject shotLaserPrefab;
    public GameObject hitPrefab;
    /// <summary>
    /// Spawned 3 units above a door or item as a floating label; its TextMeshProUGUI is expected on
    /// child 0 of child 0.
    /// </summary>
    public GameObject textPrefab;
    public GameObject enemyHitPrefab;
    public GameObject shotPrefab;

    #endregion

    [Header("Gun And Item Information")]

    public Gun gun;

    /// <summary>
    /// Only the aim debug line uses this, to lower the end point it draws.
    /// </summary>
    public float aimOffsetY;
    /// <summary>
    /// Muzzle point: the muzzle effect and bullets spawn here, and the aim debug ray starts from
    /// it.
    /// </summary>
    public Transform shot;
    /// <summary>
    /// Aim line shown while aiming a carried object; it is created on demand and destroyed when Aim
    /// is released.
    /// </summary>
    public GameObject laser;
    /// <summary>
    /// Shared by the throw trajectory call, the footstep ground ray and the bat sweep.
    /// </summary>
    public LayerMask layerMask;

    /// <summary>
    /// Recoil in degrees added to the arm angle; Fire raises it and Update moves it one unit back
    /// toward zero each frame.
    /// </summary>
    public float shotOffset;
    /// <summary>
    /// Arm rotation from the previous aiming frame, used as the start of the next Slerp so the arm
    /// turns smoothly.
    /// </summary>
    private Quaternion lastRot = Quaternion.identity;

    #region Items

    [Header("Item Information")]

    public Transform arms;
    /// <summary>
    /// Held-item models indexed by slot: Equip accepts 0 for the candle, 1 for the gun and 2 for
    /// the medkit, so at least three entries are needed.
    /// </summary>
    public Transform[] items;
    public int equipped;

    #endregion

    #region Interactions

    [Header("Interaction Information")]

    public List<Item> pickups;
    public List<Interactable> interactions;
    public List<Note> notes;

    /// <summary>
    /// The object being carried; it stays set until it is thrown or the player starts crawling.
    /// </summary>
    public Throwable thrower;
    /// <summary>
    /// The throwable currently in trigger range, or null; picking it up copies the reference into
    /// thrower.
    /// </summary>
    public Throwable throwable;
    public Door openableDoor;

    #endregion

    /// <summary>
    /// Game time before which most actions are refused; each accepted action pushes it forward, so
    /// shooting, using, healing, swinging and reloading share one cooldown.
    /// </summary>
    public float delay;

    [Header("Sound Settings")]

    private AudioSource[] audioSources;
    /// <summary>
    /// Indexed by the sound field of Item and of Interactable components without a DialogGenerator.
    /// </summary>
    public AudioClip[] itemSounds;
    public AudioClip[] noteSounds;
    public AudioClip[] dialogSounds;
    /// <summary>
    /// Indexed by SoundManager's sound index, or by a FootstepSoundOverride id.
    /// </summary>
    public AudioClip[] footstepSounds;
    public AudioClip hitSound;

    #endregion

    /// <summary>
    /// Scales mouse coordinates only in the aim debug line.
    /// </summary>
    public float mouseMultiplier = 1;

    private void Awake()
    {
        // GetComponents returns the sources in component order, which fixes the roles noted on the
        // field.
        audioSources = GetComponents<AudioSource>();
        this.anim = GetComponent<Animator>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Registers this object as the player on GameManager.control.
        GameManager.control.player = gameObject;

        // When a save is being loaded, the saved position replaces the scene placement.
        if (GameManager.control.loading)
            transform.position = GameManager.control.playerPos;

        // A gun index below 0 means no gun is owned, so the assigned gun is left as it is.
        if (GameManager.control.gun >= 0)
            gun = GameManager.control.guns[GameManager.control.gun];
    }

    // Update is called once per frame
    void Update()
    {
        // While a dialog is open, all input, movement-state handling and cooldown checks in this
        // method are skipped.
        if (GameManager.control.talkingToNpc)
            return;

        if (!GetComponent<CharacterController2D>().crawling)
            UpdateStand();
        else
            UpdateCrawl();

        // Recoil decays one degree per frame; an offset of 4 returns to 0 after four frames.
        if (shotOffset > 0)
            shotOffset--;
        else if (shotOffset < 0)
            shotOffset++;

        // Each press of Use serves one kind of target, in the order pickups, door, interactables,
        // notes, and an accepted press sets a half-second cooldown.
        if (Input.GetButtonDown("Use") && pickups.Count > 0 && delay < Time.time)
        {
            for (int i = 0; i < pickups.Count; i++)
            {
                Use(pickups[i]);
            }
            delay = Time.time + 0.5f;
        }
        else if (Input.GetButtonDown("Use") && openableDoor != null && delay < Time.time)
        {
            // && binds tighter than ||, so each half covers one door type: a locked normal door
            // needs at least one key, a locked special door at least one special key.
            if (openableDoor.locked && GameManager.control.keys < 1 && openableDoor.special == false || openableDoor.locked && GameManager.control.specialKeys < 1 && openableDoor.special == true)
            {
                // Only the first matching reason gets a label, because the checks form an else-if
                // chain.
                var text = Instantiate(textPrefab, openableDoor.transform.position + new Vector3(0, 3), openableDoor.transform.rotation);
                text.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Locked";
            }
            else if (openableDoor.disabled == true)
            {
                var text = Instantiate(textPrefab, openableDoor.transform.position + new Vector3(0, 3), openableDoor.transform.rotation);
                text.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Unopenable";
            }
            else if (openableDoor.requireDeadBoss == true)
            {
                var text = Instantiate(textPrefab, openableDoor.transform.position + new Vector3(0, 3), openableDoor.transform.rotation);
                text.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Kill the boss first";
            }
            // Open(false) is called after any of the labels and also when none applied.
            openableDoor.Open(false);
            delay = Time.time + 0.5f;
        }
        else if (Input.GetButtonDown("Use") && interactions.Count > 0 && delay < Time.time)
        {
            for (int i = 0; i < interactions.Count; i++)
            {
                Interact(interactions[i]);
            }
            delay = Time.time + 0.5f;
        }
        else if (Input.GetButtonDown("Use") && notes.Count > 0 && delay < Time.time)
        {
            for (int i = 0; i < notes.Count; i++)
            {
                Read(notes[i]);
            }
            delay = Time.time + 0.5f;
        }
    }

    /// <summary>
    /// Standing handler, run in this order each frame: slot selection, carrying and throwing,
    /// healing, gun aiming and firing, bat swing, reload.
    /// </summary>
    private void UpdateStand()
    {
        // Number keys request slots directly; Equip ignores a slot whose item is not owned.
        if (Input.GetKeyDown("1"))
        {
            Equip(0);
        }
        else if (Input.GetKeyDown("2"))
        {
            Equip(1);
        }
        else if (Input.GetKeyDown("3"))
        {
            Equip(2);
        }
            
        // The scroll axis becomes a slot step: 0.1 gives (int)(0.1 * 10) = 1, so one notch moves
        // from slot 1 to 2. Only the upper end is checked here; a result such as 0 - 1 is dropped
        // by Equip, which accepts only slots 0 to 2.
        if (Mathf.Abs(Input.GetAxisRaw("Mouse ScrollWheel")) > 0)
        {
            if (items.Length - 1 >= equipped + ((int)(Input.GetAxisRaw("Mouse ScrollWheel") * 10)))
            {
                Debug.Log((int)(Input.GetAxisRaw("Mouse ScrollWheel") * 10));
                Equip(equipped + ((int)(Input.GetAxisRaw("Mouse ScrollWheel") * 10)));
            }
        }

        // Picking up turns gravity off and disables the colliders, so the object hangs at the arms
        // without colliding, and its spin is cleared.
        if (throwable != null && Input.GetButtonDown("Use"))
        {
            throwable.GetComponent<Rigidbody2D>().gravityScale = 0;
            anim.SetBool("Holding", true);
            anim.SetBool("Heavy", throwable.heavy);
            thrower = throwable;
            foreach (var collider in thrower.GetComponents<Collider2D>())
            {
                collider.enabled = false;
            }
            thrower.GetComponent<Rigidbody2D>().angularVelocity = 0;
        }
        else if (thrower != null)
        {
            // Carried objects follow the arms every frame; heavy ones sit one unit higher.
            thrower.transform.position = thrower.heavy == false ? arms.transform.position : arms.transform.position + new Vector3(0, 1);
            // Switches to slot 0 while carrying; without the candle Equip changes nothing.
            Equip(0);
            if (Input.GetButton("Aim"))
            {
                // The main camera renders into a texture, so screen pixels are scaled to texture
                // pixels before unprojecting. With a 1920-wide screen and a 480-wide texture the
                // ratio is 4, and a mouse x of 960 becomes 240.
                float widthRatio = Screen.width / (float)Camera.main.targetTexture.width;
                float heightRatio = Screen.height / (float)Camera.main.targetTexture.height;
                var dir = (Vector2)(Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x / widthRatio, Input.mousePosition.y / heightRatio, 1f)) - arms.position);
                // Atan2 of the arm-to-mouse vector gives the aim angle: 0 degrees points right, 90
                // up.
                float angle = Mathf.Atan2(dir.y, dir.x);
                float angleDeg = Mathf.Rad2Deg * angle;

                // Light objects turn with the aim; heavy ones stay upright.
                if (thrower.heavy == false)
                {
                    arms.transform.rotation = Quaternion.Euler(0f, 0f, angleDeg);
                    thrower.transform.rotation = Quaternion.Euler(0, 0, angleDeg);
                }
                else
                {
                    arms.transform.rotation = Quaternion.identity;
                    thrower.transform.rotation = Quaternion.identity;
                }

                // Copying the facing sign into both x and y mirrors the arms when facing left, so
                // an angle near 180 degrees does not leave them upside down.
                Vector3 scale = arms.transform.localScale;
                scale.x = transform.localScale.x;
                scale.y = transform.localScale.x;
                arms.transform.localScale = scale;
                thrower.transform.localScale = scale;
                Cursor.visible = false;

                Debug.DrawRay(thrower.transform.position, Quaternion.Euler(0, 0, angleDeg) * Vector2.right * 20);

                if (laser == null)
                    laser = Instantiate(laserPrefab, transform);

                LineRenderer lineRenderer = laser.GetComponent<LineRenderer>();
                Rigidbody2D rb = thrower.GetComponent<Rigidbody2D>();
                // Passes the position, aim angle, the laser's LineRenderer, the layer mask and the
                // body's mass to TrajectorySimulation.PhysicsCast on every aiming frame.
                TrajectorySimulation.PhysicsCast(thrower.transform.position, new Vector3(0, 0, angleDeg), 100000f, lineRenderer, 20, layerMask, rb.mass, 1);
                // Throwing restores gravity, applies 5000 units of force along the aim for one
                // physics step, re-enables the colliders and releases the reference.
                if (Input.GetButtonDown("Fire1"))
                {
                    rb.gravityScale = 1;
                    rb.AddForce(Quaternion.Euler(0, 0, angleDeg) * Vector2.right * 5000, ForceMode2D.Force);
                    foreach (var collider in thrower.GetComponents<Collider2D>())
                    {
                        collider.enabled = true;
                    }
                    thrower = null;
                }
            }
            else
            {
                // Releasing Aim removes the aim line; it is rebuilt the next time Aim is held
                // while carrying.
                Destroy(laser);
                laser = null;
            }
        }
        else
        {
            anim.SetBool("Holding", false);
        }

        // Healing needs the medkit slot, health below 100, a heal charge and 0.5 s since delay;
        // this branch stores delay as the current time, so the next heal waits another 0.5 s.
        if (Input.GetButtonDown("Fire1") && GameManager.control.health < 100 && GameManager.control.healAmmo > 0 && equipped == 2 && delay + .5f < Time.time)
        {
            anim.SetTrigger("Use");
            GameManager.control.health += 50;
            GameManager.control.healAmmo--;
            delay = Time.time;
        }

        // Gun aiming runs while Aim is held with slot 1, or at all times with slot 1 when
        // click-to-aim is disabled, unless the pause menu or a note is open.
        if ((Input.GetButton("Aim") && equipped == 1) || 
            (GameManager.control.settings.disableClickToAim && equipped == 1 && 
            GameManager.control.guiManager.GetComponent<PauseMenuManager>().IsPaused == false &&
            GameManager.control.guiManager.note.activeSelf == false))
        {
            items[1].gameObject.SetActive(true);
            anim.SetBool("Aiming", true);

            // Editor debug line only; it is the sole user of mouseMultiplier and aimOffsetY.
            Debug.DrawLine(arms.transform.position, new Vector3(
                Camera.main.transform.GetChild(0).GetComponent<Camera>().ScreenToWorldPoint(new Vector3(Input.mousePosition.x * mouseMultiplier, Input.mousePosition.y * mouseMultiplier, 1f)).x - transform.position.x, 
                Camera.main.transform.GetChild(0).GetComponent<Camera>().ScreenToWorldPoint(new Vector3(Input.mousePosition.x * mouseMultiplier, Input.mousePosition.y * mouseMultiplier, 1f)).y - transform.position.y - aimOffsetY));

            float widthRatio = Screen.width / (float)Camera.main.targetTexture.width;
            float heightRatio = Screen.height / (float)Camera.main.targetTexture.height;
            var dir = (Vector2)(Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x / widthRatio, Input.mousePosition.y / heightRatio, 1f)) - arms.position);
            float angle = Mathf.Atan2(dir.y, dir.x);
            float angleDeg = Mathf.Rad2Deg * angle;

            // Each frame the arm covers 20% of the remaining turn toward the aim angle plus
            // recoil, starting from lastRot. Recoil is multiplied by the facing sign, so a
            // positive offset tilts the barrel upward on either side.
            arms.transform.rotation = Quaternion.Slerp(lastRot, Quaternion.Euler(0f, 0f, angleDeg + shotOffset * this.transform.localScale.x), .2f);
            lastRot = arms.transform.rotation;
            Vector3 scale = arms.transform.localScale;
            scale.x = transform.localScale.x;
            scale.y = transform.localScale.x;
            arms.transform.localScale = scale;

            Cursor.visible = false;

            Debug.DrawRay(shot.position, Quaternion.Euler(0, 0, angleDeg) *  Vector2.right * 20);

            // Semi-automatic guns fire once per press and automatic ones while the button is held;
            // both need a round in the clip of the current gun index and an expired delay, which
            // gun.delay then resets.
            if (Input.GetButtonDown("Fire1") && GameManager.control.ammoInClip[GameManager.control.gun] > 0 && delay < Time.time && gun.type == Gun.GunType.SemiAutomatic)
            {
                Fire();
                GameManager.control.ammoInClip[GameManager.control.gun] -= 1;
                delay = Time.time + gun.delay;
            }
            else if (Input.GetButton("Fire1") && GameManager.control.ammoInClip[GameManager.control.gun] > 0 && delay < Time.time && gun.type == Gun.GunType.Automatic)
            {
                Fire();
                GameManager.control.ammoInClip[GameManager.control.gun] -= 1;
                delay = Time.time + gun.delay;
            }
            else if (Input.GetButtonDown("Fire1") && delay < Time.time)
            {
                PlaySound(gun.noAmmoSound);
                delay = Time.time + 0.2f;
            }
        }
        else
        {
            // When not aiming, the arms return to zero rotation and unit scale, the gun model is
            // hidden and the cursor comes back.
            arms.transform.rotation = Quaternion.Euler(0f, 0f, 0);
            Vector3 scale = arms.transform.localScale;
            scale.x = 1;
            scale.y = 1;
            arms.transform.localScale = scale;
            items[1].gameObject.SetActive(false);
            Cursor.visible = true;

            anim.SetBool("Aiming", false);
        }
        // The bat needs only ownership, not a slot, and shares the common cooldown.
        if (Input.GetButtonDown("Middle Mouse") && delay < Time.time && GameManager.control.hasBat)
        {
            Hit();
            delay = Time.time + 0.5f;
        }
        // Reload needs the gun slot, a clip below capacity and reserve ammo for the current gun
        // index.
        if (
            Input.GetButtonDown("Reload") && 
            delay < Time.time && 
            equipped == 1 &&
            GameManager.control.ammoInClip[GameManager.control.gun] < gun.ammoPerClip && 
            GameManager.control.ammo[GameManager.control.gun] > 0)
        {
            StartCoroutine(Reload());
            // The cooldown covers the whole reload: per-bullet guns are blocked for ammoPerClip *
            // reloadTime, for example 6 * 0.5 = 3 s, however many rounds are actually loaded.
            delay = Time.time + (gun.reloadPerBullet == false ? gun.reloadTime : gun.ammoPerClip * gun.reloadTime);
        }
    }

    /// <summary>
    /// While crawling only slot 0 can be held, the sprite faces the direction of horizontal
    /// velocity (unchanged at zero), and a carried object is dropped in place with gravity and
    /// colliders restored.
    /// </summary>
    private void UpdateCrawl()
    {
        Equip(0);

        if (GetComponent<Rigidbody2D>().velocity.x < 0)
        {
            var scale = transform.localScale;
            scale.x = -1;
            transform.localScale = scale;
        }
        else if (GetComponent<Rigidbody2D>().velocity.x > 0)
        {
            var scale = transform.localScale;
            scale.x = 1;
            transform.localScale = scale;
        }

        if (thrower == null)
            return;

        Rigidbody2D rb = thrower.GetComponent<Rigidbody2D>();
        rb.gravityScale = 1;
        foreach (var collider in thrower.GetComponents<Collider2D>())
        {
            collider.enabled = true;
        }
        thrower = null;
    }

    /// <summary>
    /// Health may go below zero; any hit that leaves it at zero or less starts GameManager's Die
    /// coroutine on this component.
    /// </summary>
    public void Damage(int damage)
    {
        GameManager.control.health -= damage;

        if (GameManager.control.health <= 0)
        {
            StartCoroutine(GameManager.control.Die());
        }
    }

    public void PlaySound(AudioClip sound)
    {
        // Pitch is randomised between 0.85 and 1.15 so repeated clips vary.
        audioSources[0].pitch = UnityEngine.Random.Range(0.85f, 1.15f);
        audioSources[0].clip = sound;
        audioSources[0].Play();

    }
    /// <summary>
    /// Uses the default footstep for the current sound index, replaced by a FootstepSoundOverride
    /// id when a collider on layerMask lies within 0.5 units below.
    /// </summary>
    public void FootStep()
    {
        audioSources[1].pitch = UnityEngine.Random.Range(0.85f, 1.15f);
        audioSources[1].clip = footstepSounds[SoundManager.sound.soundIndex];


        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 0.5f, layerMask);
        if (hit.collider != null)
        {
            if (hit.collider.GetComponent<FootstepSoundOverride>() != null)
            {
                audioSources[1].clip = footstepSounds[hit.collider.GetComponent<FootstepSoundOverride>().id];
            }
        }
        audioSources[1].Play();
    }

    #region Interaction

    /// <summary>
    /// Marks the interactable as used with sprite 2, starts its dialog if it has one, fires its
    /// event, and removes it from range so it only fires again after being re-entered.
    /// </summary>
    private void Interact(Interactable interaction)
    {
        interaction.GetComponent<SpriteRenderer>().sprite = interaction.sprites[2];

        if (interaction.GetComponent<DialogGenerator>() != null)
            interaction.GetComponent<DialogGenerator>().StartDialog();

        interaction.onInteract.Invoke();
        interactions.Remove(interaction);

        if (interaction.GetComponent<DialogGenerator>() != null)
        {
            // Dialog interactables take their sound from dialogSounds, all others from itemSounds,
            // both indexed by interaction.sound.
            PlaySound(dialogSounds[interaction.sound]);
        }
        else
        {
            PlaySound(itemSounds[interaction.sound]);
        }

        GameManager.control.Save(false);
    }

    /// <summary>
    /// Applies an item's effect by id, then plays its sound, shows its name as a floating label,
    /// removes and destroys it, and saves. Gun pickups 6 and 9 to 12 select gun indices 0 to 4, add
    /// reserve ammo for that gun and switch to slot 1; ids outside 0 to 14 add nothing but are
    /// still collected.
    /// </summary>
    private void Use(Item item)
    {
        #region Items

        #region Keys

        if (item.id == 0)
            GameManager.control.keys++;
        else if (item.id == 1)
            GameManager.control.specialKeys++;
        else if (item.id == 2)
        {
            // Ammo pickup id 2 tops up the reserves of gun indices 0 and 2.
            GameManager.control.ammo[0] += 16;
            GameManager.control.ammo[2] += 24;
        }

        #endregion

        #region Medkits and flashlight

        else if (item.id == 3)
            GameManager.control.healAmmo++;
        else if (item.id == 4)
            GameManager.control.healAmmo += 2;
        else if (item.id == 5)
        {
            GameManager.control.hasCandle = true;
            Equip(0);
        }

        #endregion

        #region Guns

        else if (item.id == 6)
        {
            // Setting the gun index before Equip(1) makes the slot check pass and loads the
            // matching Gun.
            GameManager.control.gun = 0;
            GameManager.control.ammo[0] += 16;
            Equip(1);
        }
        else if (item.id == 7)
        {
            GameManager.control.hasMedkit = true;
            Equip(2);
        }

        else if (item.id == 8)
            GameManager.control.hasBat = true;

        else if (item.id == 9)
        {
            GameManager.control.gun = 1;
            GameManager.control.ammo[1] += 18;
            Equip(1);
        }

        else if (item.id == 10)
        {
            GameManager.control.gun = 2;
            GameManager.control.ammo[2] += 24;
            Equip(1);
        }

        else if (item.id == 11)
        {
            GameManager.control.gun = 3;
            GameManager.control.ammo[3] += 36;
            Equip(1);
        }

        else if (item.id == 12)
        {
            GameManager.control.gun = 4;
            GameManager.control.ammo[4] += 14;
            Equip(1);
        }

        #endregion

        #region Ammo

        else if (item.id == 13)
        {
            GameManager.control.ammo[1] += 18;
            GameManager.control.ammo[4] += 18;
        }

        else if (item.id == 14)
        {
            GameManager.control.ammo[0] += 16;
            GameManager.control.ammo[2] += 24;
            GameManager.control.ammo[1] += 18;
            GameManager.control.ammo[4] += 18;
        }

        #endregion

        #endregion

        PlaySound(itemSounds[item.sound]);
        var text = Instantiate(textPrefab, item.transform.position + new Vector3(0, 3), transform.rotation);
        text.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = item.itemName;
        pickups.Remove(item);
        // DestroyImmediate removes the object within this call, after its reference has left
        // pickups.
        DestroyImmediate(item.gameObject);

        GameManager.control.Save(false);
    }

    /// <summary>
    /// Plays the note's sound, opens it in the GUI, saves, then removes it from range and restores
    /// its normal sprite.
    /// </summary>
    private void Read(Note note)
    {
        PlaySound(noteSounds[note.id]);

        Debug.Log("activating note");
        GameManager.control.guiManager.OpenNote(note.title, note.body, note.id);

        GameManager.control.Save(false);

        notes.Remove(note);
        note.GetComponent<SpriteRenderer>().sprite = note.sprites[0];
        Debug.Log("activated note");
    }
    #endregion

    #region Shooting

    /// <summary>
    /// Spawns one muzzle effect, then for each bullet plays the shot sound, fires a bullet and
    /// alerts nearby enemies; afterwards it ejects one casing and adds recoil.
    /// </summary>
    private void Fire()
    {
        Instantiate(shotPrefab, shot.position, Quaternion.identity);

        for (int i = 0; i < gun.bulletAmount; i++)
        {
            anim.SetTrigger("Fire");

            audioSources[2].pitch = UnityEngine.Random.Range(1f, 1.1f);
            audioSources[2].clip = gun.shotSound;
            audioSources[2].Play();

            Quaternion bulletDir = arms.rotation;
            // With a spread of 5, each bullet leaves between 5 degrees below and 5 above the arm
            // direction.
            bulletDir *= Quaternion.Euler(0, 0, UnityEngine.Random.Range(-gun.spread, gun.spread));
            GameObject bullet = Instantiate(gun.bulletPrefab, shot.position, bulletDir);
            // The force acts along the bullet's own x axis, which the rotation above points along
            // the aim.
            bullet.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(gun.bulletVelocity, 0), ForceMode2D.Force);

            // Every Enemy within 20 units of a point 2 above the player gets its cooldown set to
            // 600 on each bullet.
            foreach (var collider in Physics2D.OverlapCircleAll(transform.position + new Vector3(0, 2, 0), 20))
            {
                if (collider.GetComponent<Enemy>() != null)
                {
                    collider.GetComponent<Enemy>().cooldown = 600;                        
                }
            }
        }
        
        if (gun.bulletCasingPrefab != null)
        {
            // Casings are parented to the environment loader, keeping their world placement.
            GameObject casing = Instantiate(gun.bulletCasingPrefab, GameManager.control.environmentLoader.transform, true);
            casing.transform.position = items[1].position;
            casing.transform.rotation = arms.transform.rotation;
            // Casings are pushed back along local x by 75 to 125 and along local y by 50 to 250,
            // multiplied by the arms' y scale so the ejection mirrors with the arms.
            casing.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(UnityEngine.Random.Range(-75, -125), UnityEngine.Random.Range(50, 250) * arms.transform.localScale.y), ForceMode2D.Force);
        }
        // Recoil grows by between half and all of gun.spreadPerShot and then decays in Update.
        shotOffset += UnityEngine.Random.Range(gun.spreadPerShot/2, gun.spreadPerShot);
    }

    /// <summary>
    /// Coroutine started by UpdateStand; ammo arrays are indexed by the current gun index.
    /// </summary>
    IEnumerator Reload()
    {
        Debug.Log("Reloading");

        if (gun.reloadPerBullet)
        {
            // Rounds to load are the smaller of reserve and free clip space: with 2 of 6 in the
            // clip and 3 in reserve, space is 4 and 3 are loaded.
            int reloadCount = GameManager.control.ammo[GameManager.control.gun] < gun.ammoPerClip - GameManager.control.ammoInClip[GameManager.control.gun] ? GameManager.control.ammo[GameManager.control.gun] : gun.ammoPerClip - GameManager.control.ammoInClip[GameManager.control.gun];

            if (gun.clipPrefab != null)
            {
                for (int i = 0; i < reloadCount; i++)
                {

                    // One spent shell is dropped per round to be loaded.
                    GameObject clip = Instantiate(gun.clipPrefab, GameManager.control.environmentLoader.transform, true);
                    clip.transform.position = items[1].position + new Vector3(-0.3f * this.transform.localScale.x, 0);
                    clip.transform.rotation = arms.transform.rotation * Quaternion.Euler(0, 0, 90);
                    clip.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(UnityEngine.Random.Range(75, 125), UnityEngine.Random.Range(25, 75)), ForceMode2D.Force);
                }
            }

            PlaySound(gun.startReloadSound);

            // One round moves from reserve to clip per reloadTime; the final wait before the end
            // sound makes the total reloadCount + 1 intervals.
            for (int i = 0; i < reloadCount; i++)
            {

                yield return new WaitForSeconds(gun.reloadTime);
                PlaySound(gun.reloadSound);
                GameManager.control.ammoInClip[GameManager.control.gun]++;
                GameManager.control.ammo[GameManager.control.gun]--;
            }
            yield return new WaitForSeconds(gun.reloadTime);
            PlaySound(gun.endReloadSound);
        }
        else
        {
            if (gun.clipPrefab != null)
            {
                GameObject clip = Instantiate(gun.clipPrefab, GameManager.control.environmentLoader.transform, true);
                clip.transform.position = items[1].position + new Vector3(-0.3f * this.transform.localScale.x, 0);
                clip.transform.rotation = arms.transform.rotation * Quaternion.Euler(0, 0, 90);
                clip.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(UnityEngine.Random.Range(75, 125), UnityEngine.Random.Range(25, 75)), ForceMode2D.Force);
            }

            PlaySound(gun.reloadSound);

            // Loads the smaller of reserve and ammoPerClip after one reloadTime, assigning the
            // clip this count rather than adding to it. With 10 in reserve and 6 per clip, the
            // clip becomes 6 and the reserve 4.
            int reloadCount = GameManager.control.ammo[GameManager.control.gun] < gun.ammoPerClip ? GameManager.control.ammo[GameManager.control.gun] : gun.ammoPerClip;
            yield return new WaitForSeconds(gun.reloadTime);

            GameManager.control.ammoInClip[GameManager.control.gun] = reloadCount;
            GameManager.control.ammo[GameManager.control.gun] -= reloadCount;
        }
    }

    /// <summary>
    /// Slot 0 needs the candle, 1 a gun index of 0 or more, 2 the medkit; any other id or unowned
    /// slot changes nothing. On success it updates the animator, refreshes gun from the current
    /// index, shows only items[id] and tells the GUI.
    /// </summary>
    private void Equip(int id)
    {
        if ((id == 0 && GameManager.control.hasCandle) || (id == 1 && GameManager.control.gun > -1) || (id == 2 && GameManager.control.hasMedkit))
        {
            anim.SetInteger("Equipped", id);
            anim.SetInteger("Gun", GameManager.control.gun);
            if (GameManager.control.gun >= 0)
                gun = GameManager.control.guns[GameManager.control.gun];

            equipped = id;

            foreach (var item in items)
            {
                item.gameObject.SetActive(false);
            }
            GameManager.control.guiManager.UpdateItem(id);

            items[id].gameObject.SetActive(true);
        }
    }

    private void Hit()
    {
        anim.SetTrigger("Hit");

        Quaternion swingDir = Quaternion.Euler(0, 0, 90);
        List<Collider2D> hitColliders = new List<Collider2D>();

        // Casts 27 rays, 2 units long, from 1 unit above the player. swingDir is updated after
        // each cast, so facing right the angles run 90, 90, 85 down to -35 degrees; facing left (x
        // scale -1) they run 90, 90, 95 up to 215, the same arc mirrored.
        for (float i = 0; i > -135; i -= 5)
        {
            RaycastHit2D hit = Physics2D.Raycast(transform.position + new Vector3(0, 1), swingDir * Vector2.right, 2, layerMask);
            // Each collider is struck once per swing, however many rays cross it.
            if (hit.collider != null && !hitColliders.Contains(hit.collider))
            {
                hitColliders.Add(hit.collider);
                PlaySound(hitSound);
                if (hit.collider.GetComponent<Rigidbody2D>() != null)
                {
                    // Struck bodies are pushed along the ray with 100 units of force at the hit
                    // point.
                    hit.collider.GetComponent<Rigidbody2D>().AddForceAtPosition(swingDir * Vector2.right * 100, hit.point);
                }

                Debug.DrawLine(transform.position + new Vector3(0, 1), hit.point, Color.green, 1);

                //Normal enemies
                if (hit.collider.GetComponent<Enemy>() != null)
                {
                    // Only the first matching branch applies: Enemy takes 1, Boss 2, Destroyable
                    // 10, and a Head-tagged collider passes 3 to its parent's Enemy.
                    hit.collider.GetComponent<Enemy>().Damage(1);
                }

                //Boss enemies
                else if (hit.collider.GetComponent<Boss>() != null)
                {
                    hit.collider.GetComponent<Boss>().Damage(2);
                }

                //Dead boss enemies
                else if (hit.collider.GetComponent<DeadBoss>() != null)
                {
                    // Hitting a DeadBoss counts it as killed and starts its Die coroutine on this
                    // component.
                    GameManager.control.bossesKilled++;
                    StartCoroutine(hit.collider.GetComponent<DeadBoss>().Die(true));
                }
                else if (hit.collider.GetComponent<EnemyBullet>())
                {
                    // A struck enemy bullet gets a velocity along the player's up axis at its own
                    // speed before Die is called.
                    hit.collider.GetComponent<EnemyBullet>().rb.velocity = transform.rotation * Vector2.up * hit.collider.GetComponent<EnemyBullet>().speed;
                    hit.collider.GetComponent<EnemyBullet>().Die();
                }
                else if (hit.collider.GetComponent<Destroyable>() != null)
                {
                    hit.collider.GetComponent<Destroyable>().Damage(10);
                }
                else if (hit.collider.tag == "Head")
                {
                    hit.collider.transform.parent.GetComponent<Enemy>().Damage(3);
                }
            }
            else
            {
                Debug.DrawRay(transform.position + new Vector3(0, 1), swingDir * Vector2.right * 2, Color.red, 1);
            }
            // The int cast of the x scale mirrors the sweep when facing left.
            swingDir = Quaternion.Euler(0, 0, 90 + i * (int)transform.localScale.x);
        }
    }
    #endregion

    #region Collisions

    /// <summary>
    /// Only the first matching component type is handled for a collider; each registered target
    /// switches to its highlighted sprite, index 1.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.GetComponent<Item>() != null)
        {
            Item item = collision.GetComponent<Item>();
            pickups.Add(item);
            item.GetComponent<SpriteRenderer>().sprite = item.sprites[1];
        }
        else if (collision.GetComponent<SoundArea>() != null)
        {
            var audio = collision.GetComponent<SoundArea>();
            // Entering a SoundArea starts a music change and moves the mixer to its snapshot over
            // 0.1 s.
            StartCoroutine(SoundManager.sound.UpdateSound(audio.clipIndex));

            audio.snapshot.TransitionTo(0.1f);
        }
        else if (collision.GetComponent<Door>() != null)
        {
            Door door = collision.GetComponent<Door>();
            door.GetComponent<SpriteRenderer>().sprite = door.sprites[1];

            // Only one door is tracked; entering another replaces it.
            openableDoor = door;
        }
        else if (collision.GetComponent<Interactable>() != null)
        {
            Interactable interaction = collision.GetComponent<Interactable>();

            // Disabled Interactable components are not registered.
            if (interaction.enabled)
            {
                interactions.Add(interaction);
                interaction.GetComponent<SpriteRenderer>().sprite = interaction.sprites[1];
            }
        }
        else if (collision.GetComponent<Throwable>() != null)
        {
            throwable = collision.GetComponent<Throwable>();
            throwable.GetComponent<SpriteRenderer>().sprite = throwable.sprites[1];
        }
        else if (collision.GetComponent<Note>() != null)
        {
            Note note = collision.GetComponent<Note>();
            notes.Add(note);
            note.GetComponent<SpriteRenderer>().sprite = note.sprites[1];
        }
    }

    /// <summary>
    /// Mirrors OnTriggerEnter2D, unregistering targets and restoring sprite 0; SoundArea exits do
    /// nothing.
    /// </summary>
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.GetComponent<Item>() != null)
        {
            Item item = collision.GetComponent<Item>();
            pickups.Remove(item);
            item.GetComponent<SpriteRenderer>().sprite = item.sprites[0];
        }
        else if (collision.GetComponent<Door>() != null)
        {
            Door door = collision.GetComponent<Door>();
            door.GetComponent<SpriteRenderer>().sprite = door.sprites[0];

            openableDoor = null;
        }
        else if (collision.GetComponent<Interactable>())
        {
            Interactable interaction = collision.GetComponent<Interactable>();
            interactions.Remove(interaction);
            interaction.GetComponent<SpriteRenderer>().sprite = interaction.sprites[0];

            // Walking away from a dialog interactable stops the dialog, closes the answers and
            // clears talkingToNpc, which lets Update run again.
            if (interaction.GetComponent<DialogGenerator>() != null)
            {
                interaction.GetComponent<DialogGenerator>().StopDialog();
                GameManager.control.guiManager.CloseDialogAnswers();
                GameManager.control.talkingToNpc = false;
            }
        }
        else if (collision.GetComponent<Throwable>())
        {
            throwable = collision.GetComponent<Throwable>();
            throwable.GetComponent<SpriteRenderer>().sprite = throwable.sprites[0];
            throwable = null;
        }
        else if (collision.GetComponent<Note>())
        {
            Note note = collision.GetComponent<Note>();
            notes.Remove(note);
            note.GetComponent<SpriteRenderer>().sprite = note.sprites[0];
            // Leaving a note also closes the note panel if it is open.
            GameManager.control.guiManager.CloseNote();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.GetComponent<Door>() != null)
        {
            float force = collision.relativeVelocity.magnitude;
            // Bumping into a door faster than 0.5 relative speed acts like pressing Use at it,
            // with the same labels.
            if (force > 0.5)
            {
                Door door = collision.collider.GetComponent<Door>();

                if (door.locked && GameManager.control.keys < 1 && door.special == false || door.locked && GameManager.control.specialKeys < 1 && door.special == true)
                {
                    var text = Instantiate(textPrefab, door.transform.position + new Vector3(0, 3), door.transform.rotation);
                    text.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Locked";
                }
                else if (door.disabled == true)
                {
                    var text = Instantiate(textPrefab, door.transform.position + new Vector3(0, 3), door.transform.rotation);
                    text.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Unopenable";
                }
                else if (door.requireDeadBoss == true)
                {
                    var text = Instantiate(textPrefab, door.transform.position + new Vector3(0, 3), door.transform.rotation);
                    text.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Kill the boss first";
                }

                door.Open(false);
            }
        }

        // Landing impacts: an upward relative velocity above 20 deals its integer part as damage,
        // so 23.7 gives 23.
        if (collision.relativeVelocity.y > 20)
        {
            Damage((int)collision.relativeVelocity.y);
        }
    }
    #endregion
}
