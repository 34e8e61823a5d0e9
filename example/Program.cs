// The start: it does Unity's part for TakeYourLighter and no more. It makes the prefabs and registers the two
// scenes in build order (the menu, then the TUTORIAL level), loads the menu, then reads typed commands from
// standard input, one a line, running frames, until `quit` or the end of input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds every object of both scenes in code. MakePrefabs fills the static prefab fields and the
/// gun list once per Run. Menu and Tutorial read those fields each time their scene is built, so
/// they must not run before MakePrefabs.
/// </summary>
public static class Game
{
    // Layers: ground, walls and doors on Default; what each mask reaches is set below.
    public const int PlayerLayer = 8, EnemyLayer = 9, ObjectLayer = 10, TriggerLayer = 11, BulletLayer = 12;
    /// <summary>
    /// Solid is bit 0, the Default layer of ground, walls and doors. ToPlayer adds bit 8, giving 1
    /// | 256 = 257, so a mask built from it reaches solid geometry and the player, but not enemies,
    /// objects, triggers or bullets.
    /// </summary>
    const int Solid = 1, ToPlayer = Solid | 1 << PlayerLayer;

    static GameObject effectPrefab, textPrefab, bubblePrefab, laserPrefab, enemyPrefab, bossPrefab, throwablePrefab, destroyablePrefab;
    static GameObject[] itemPrefabs;
    static List<Gun> guns;
    static PostProcessingProfile profile;

    public static void Main() => Run(Console.In);

    public static void Run(TextReader input)
    {
        // Reset clears the engine's objects, coroutines, time, input and scenes, so Run can be
        // called again. GameManager.control is a static field that Reset does not touch, so it is
        // cleared by hand to drop a manager left from an earlier run.
        Engine.Reset();
        GameManager.control = null;
        // The prefabs are made before the scenes are registered, because both scene builders read
        // the prefab fields and the guns list.
        MakePrefabs();
        SceneManager.AddScene("MENU", Menu);
        SceneManager.AddScene("TUTORIAL", Tutorial);
        SceneManager.LoadScene("MENU");
        // Engine.quit is checked before each read, so once a command sets it no further line is
        // consumed. A null from ReadLine at the end of input also ends the loop.
        for (string line; !Engine.quit && (line = input.ReadLine()) != null;)
            Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        // This is sent once after the loop, and only to enabled scripts on active objects that are
        // still alive.
        Engine.Broadcast("OnApplicationQuit");
    }

    static void Command(string[] word)
    {
        // Everything after the command word is joined back with single spaces, so names that
        // contain spaces survive: "press Left Shift" gives the name "Left Shift".
        string name = string.Join(" ", word.Skip(1));
        // An empty word array yields null here, and the first case ignores it without running a
        // frame.
        switch (word.FirstOrDefault())
        {
            case null:
                break;
            case "new":
                // The commands new, load, quit and close do no work of their own here; they call
                // into GameManager.control, so that field has to be set before they are typed.
                GameManager.control.New();
                break;
            case "load":
                GameManager.control.Load();
                break;
            case "quit":
                GameManager.control.Quit();
                break;
            case "close":
                GameManager.control.guiManager.CloseNote();
                break;
            case "press":
                // The input stays down for exactly one frame: Hold, then one Step runs that
                // frame's updates with the input held, then Release.
                Input.Hold(name);
                Engine.Step();
                Input.Release(name);
                break;
            case "hold":
                // The hold and release commands change input without advancing time, so a
                // following wait is what runs the frames that see the change.
                Input.Hold(name);
                break;
            case "release":
                Input.Release(name);
                break;
            case "axis":
                // The last word is the value, and every word between it and the command word forms
                // the axis name: "axis Horizontal -1" sets Horizontal to -1.
                Input.SetAxis(string.Join(" ", word[1..^1]), Number(word[^1]));
                break;
            case "mouse":
                // Only x and y are read, so z stays 0.
                Input.mousePosition = new Vector3(Number(word[1]), Number(word[2]));
                break;
            case "wait":
                // N is parsed again on each pass and compared as a float, so "wait 2.5" runs three
                // frames (i = 0, 1, 2). The loop also stops early once a frame sets Engine.quit.
                for (int i = 0; i < Number(word[1]) && !Engine.quit; i++)
                    Engine.Step();
                break;
            default:
                // Any other first word only prints the command list, and no frame runs.
                Console.WriteLine("Commands: new, load, quit, close, press NAME, hold NAME, release NAME, axis NAME VALUE, mouse X Y, wait N");
                break;
        }
    }

    /// <summary>
    /// InvariantCulture makes "0.5" parse the same way on every locale. Text that is not a number
    /// throws FormatException, which nothing in Command catches.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// The parent is set with worldPositionStays false before localPosition is assigned, so x and y
    /// are local to the parent. With no parent they are world coordinates. Layer 0 is Default.
    /// </summary>
    static GameObject Make(string name, float x, float y, Transform parent = null, int layer = 0)
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    // A box standing on the object's position, as the art would.
    static void Box(GameObject go, float width, float height, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        // The offset lifts the box by half its height, so its bottom edge sits at the object's y.
        // For example, a 2-high box on an object at y 0 spans 0 to 2.
        box.offset = new Vector2(0, height / 2);
        box.isTrigger = trigger;
    }

    /// <summary>
    /// The clone is parented first and then given the world position (x, 0), so each placed
    /// prefab's origin sits at y 0, the top of the main ground.
    /// </summary>
    static GameObject Place(GameObject prefab, float x, Transform parent) => UnityEngine.Object.Instantiate(prefab, new Vector3(x, 0), Quaternion.identity, parent);
    /// <summary>
    /// Makes count placeholder sprites named by index: Sprites("lever", 3) gives "lever 0", "lever
    /// 1" and "lever 2".
    /// </summary>
    static List<Sprite> Sprites(string name, int count) => Enumerable.Range(0, count).Select(i => new Sprite { name = name + " " + i }).ToList();
    static AudioClip Clip(string name) => new AudioClip { name = name };
    static TextMeshProUGUI Text(string name, Transform parent) => Make(name, 0, 0, parent).AddComponent<TextMeshProUGUI>();
    static Image Picture(string name, Transform parent) => Make(name, 0, 0, parent).AddComponent<Image>();

    static Gun MakeGun(string name, Gun.GunType type, int ammoPerClip, float delay, float reloadTime, bool reloadPerBullet, GameObject bullet)
    {
        // All guns share the spread, spread per shot, bullet speed, bullet prefab, and the
        // empty-click, reload start and reload end clips. Only the shot and reload clips are named
        // after the gun.
        return new Gun
        {
            type = type, ammoPerClip = ammoPerClip, delay = delay, reloadTime = reloadTime, reloadPerBullet = reloadPerBullet,
            spread = 2, spreadPerShot = 4, bulletVelocity = 2000, bulletPrefab = bullet, shotSound = Clip(name + " shot"),
            noAmmoSound = Clip("empty click"), startReloadSound = Clip("reload start"), reloadSound = Clip(name + " reload"), endReloadSound = Clip("reload end")
        };
    }

    static void MakePrefabs()
    {
        effectPrefab = Engine.Prefab("Effect");
        textPrefab = Engine.Prefab("Popup");
        Text("Text", Make("Canvas", 0, 0, textPrefab.transform).transform);
        bubblePrefab = Engine.Prefab("Bubble");
        bubblePrefab.AddComponent<SpeechBubble>().text = Text("Speech", bubblePrefab.transform);
        laserPrefab = Engine.Prefab("Trajectory");
        laserPrefab.AddComponent<LineRenderer>();

        // One player bullet prefab, with gravity turned off, is shared by all five guns.
        var bullet = Engine.Prefab("Bullet");
        bullet.AddComponent<Rigidbody2D>().gravityScale = 0;
        // The list order is kept as written. Tutorial sizes hud.gunSprites from guns.Count, so
        // there is one icon sprite per gun.
        guns = new List<Gun>
        {
            MakeGun("pistol", Gun.GunType.SemiAutomatic, 8, 0.3f, 1, false, bullet),
            MakeGun("revolver", Gun.GunType.SemiAutomatic, 6, 0.5f, 0.3f, true, bullet),
            MakeGun("rifle", Gun.GunType.Automatic, 24, 0.1f, 1.5f, false, bullet),
            MakeGun("smg", Gun.GunType.Automatic, 36, 0.05f, 1.5f, false, bullet),
            MakeGun("shotgun", Gun.GunType.SemiAutomatic, 2, 0.8f, 0.5f, true, bullet)
        };
        profile = new PostProcessingProfile();

        // An item's index in this array is its id. Index 4 is null, so no prefab is made there and
        // itemPrefabs[4] stays null, which keeps ids 5 to 10 in place. Tutorial never places id 4.
        string[] names = { "Key", "Special key", "Ammo", "Bandage", null, "Candle", "Pistol", "Medkit", "Bat", "Revolver", "Rifle" };
        itemPrefabs = new GameObject[names.Length];
        for (int id = 0; id < names.Length; id++)
        {
            if (names[id] == null)
                continue;
            itemPrefabs[id] = Engine.Prefab(names[id]);
            // Each item gets the trigger layer, a 0.5 by 0.5 trigger box and two sprites named
            // after the item.
            itemPrefabs[id].layer = TriggerLayer;
            Box(itemPrefabs[id], 0.5f, 0.5f, true);
            itemPrefabs[id].AddComponent<SpriteRenderer>();
            var item = itemPrefabs[id].AddComponent<Item>();
            item.id = id;
            item.itemName = names[id];
            item.sprites = Sprites(names[id], 2);
        }

        var enemyBullet = Engine.Prefab("Enemy bullet");
        enemyBullet.layer = BulletLayer;
        Box(enemyBullet, 0.3f, 0.3f, true);
        enemyBullet.AddComponent<Rigidbody2D>().gravityScale = 0;
        enemyBullet.AddComponent<Animator>();
        var shell = enemyBullet.AddComponent<EnemyBullet>();
        shell.speed = 10;
        // The mask is 257, which covers the Default and Player layers.
        shell.layerMask = ToPlayer;

        enemyPrefab = Engine.Prefab("Enemy");
        enemyPrefab.layer = EnemyLayer;
        Box(enemyPrefab, 1, 2);
        enemyPrefab.AddComponent<Rigidbody2D>().mass = 10;
        enemyPrefab.AddComponent<Animator>();
        for (int i = 0; i < 3; i++)
            enemyPrefab.AddComponent<AudioSource>();
        // The head's 0.4-high trigger starts at y 1.6 and so ends at 2.0, the top of the 2-high
        // body. It stays on the enemy layer and is tagged Head.
        var head = Make("Head", 0, 1.6f, enemyPrefab.transform, EnemyLayer);
        head.tag = "Head";
        Box(head, 0.6f, 0.4f, true);
        var enemy = enemyPrefab.AddComponent<Enemy>();
        enemy.shot = Make("Shot", 0.6f, 1.2f, enemyPrefab.transform).transform;
        enemyPrefab.AddComponent<HealthBar>().bar = Picture("Health bar", enemyPrefab.transform);
        enemy.detectionRange = 10;
        enemy.speed = new Vector2(20, 0);
        enemy.raycastOffset = new Vector3(0, 1);
        // Both the cover mask and the layer mask are 257. The ground mask is Solid, which is 1,
        // the Default layer only.
        enemy.coverMask = ToPlayer;
        enemy.layerMask = ToPlayer;
        enemy.ground = Solid;
        enemy.damage = 5;
        enemy.attackOnDeath = true;
        enemy.onDeathAttack = 2;
        enemy.bloodHitPrefab = effectPrefab;
        // Three attacks: a projectile that fires the enemy bullet prefab, a melee hit with no
        // prefab, and a slam that uses the effect prefab.
        enemy.attacks = new[]
        {
            new EnemyAttack { type = Enemy.AttackType.Projectile, delayAmount = 2, damage = 1, speed = 10, prefab = enemyBullet },
            new EnemyAttack { type = Enemy.AttackType.Melee, delayAmount = 1, damage = 2, speed = 0.2f },
            new EnemyAttack { type = Enemy.AttackType.Slam, delayAmount = 2, damage = 3, prefab = effectPrefab }
        };
        enemy.deathSound = Clip("enemy death");
        enemy.hurtSound = Clip("enemy hurt");
        // The footstep clips come in the same order as the player's: plain ground, cave, wood.
        enemy.footstepSounds = new[] { Clip("enemy step"), Clip("enemy step in cave"), Clip("enemy step on wood") };

        bossPrefab = Engine.Prefab("Boss");
        bossPrefab.layer = EnemyLayer;
        Box(bossPrefab, 2, 3);
        bossPrefab.AddComponent<Rigidbody2D>().mass = 20;
        bossPrefab.AddComponent<Animator>();
        bossPrefab.AddComponent<Boss>();

        throwablePrefab = Engine.Prefab("Crate");
        throwablePrefab.layer = ObjectLayer;
        Box(throwablePrefab, 0.8f, 0.8f);
        // The crate has two boxes: a 0.8 solid body, and a 1.5 trigger around it that reaches
        // further out.
        Box(throwablePrefab, 1.5f, 1.5f, true);
        throwablePrefab.AddComponent<SpriteRenderer>();
        throwablePrefab.AddComponent<Rigidbody2D>().mass = 5;
        throwablePrefab.AddComponent<Throwable>().sprites = Sprites("crate", 2);

        destroyablePrefab = Engine.Prefab("Barrel");
        destroyablePrefab.layer = ObjectLayer;
        Box(destroyablePrefab, 1, 1);
        destroyablePrefab.AddComponent<Rigidbody2D>().mass = 10;
        destroyablePrefab.AddComponent<Destroyable>();
    }

    // Scene 0: the menu. Its buttons are the commands new, load and quit.
    static void Menu()
    {
        // The manager is handed every prefab list. The enemy, boss, throwable and destroyable
        // arrays each hold exactly one prefab.
        var manager = Make("GameManager", 0, 0).AddComponent<GameManager>();
        manager.profile = profile;
        manager.guns = guns;
        manager.itemPrefabs = itemPrefabs;
        manager.enemyPrefabs = new[] { enemyPrefab };
        manager.bossPrefabs = new[] { bossPrefab };
        manager.throwablePrefabs = new[] { throwablePrefab };
        manager.destroyablePrefabs = new[] { destroyablePrefab };
        var camera = Make("Menu camera", 0, 0);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<Animator>();
    }

    // Scene 1: the level, left to right: a pit, a trigger NPC, the start, pickups, a note, an NPC, a wooden
    // bridge, guns, a cave with a crate and a barrel, doors, an enemy, a lever, a gate and a blast door, a boss, the exit.
    static void Tutorial()
    {
        // The level camera starts at x 30, with an orthographic size of 40, and renders into a 480
        // by 270 texture. Its Pixel camera child keeps default settings.
        var camera = Make("Main camera", 30, 0);
        camera.tag = "MainCamera";
        var view = camera.AddComponent<Camera>();
        view.orthographicSize = 40;
        view.targetTexture = new RenderTexture { width = 480, height = 270 };
        Make("Pixel camera", 0, 0, camera.transform).AddComponent<Camera>();

        var gui = Make("GUI", 0, 0);
        var hud = gui.AddComponent<GameGuiManager>();
        var pause = gui.AddComponent<PauseMenuManager>();
        pause.pauseMenu = Make("Pause menu", 0, 0, gui.transform);
        // The pause menu and the note are deactivated while the scene is built, so they and their
        // children stay hidden until something activates them.
        pause.pauseMenu.SetActive(false);
        hud.health = Picture("Health", gui.transform);
        hud.damage = Picture("Screen blood", gui.transform);
        hud.item = Picture("Item", gui.transform);
        hud.ammoText = Text("Ammo", gui.transform);
        hud.ammoInClipText = Text("Clip", gui.transform);
        hud.keysText = Text("Keys", gui.transform);
        hud.specialKeysText = Text("Special keys", gui.transform);
        hud.repText = Text("Reputation", gui.transform);
        hud.note = Make("Note", 0, 0, gui.transform);
        Picture("Paper", hud.note.transform);
        hud.noteTitleText = Text("Note title", hud.note.transform);
        hud.noteBodyText = Text("Note body", hud.note.transform);
        hud.note.SetActive(false);
        // Only the two ammo texts are listed for hiding while a note is open.
        hud.hideOnNoteOpen = new List<GameObject> { hud.ammoText.gameObject, hud.ammoInClipText.gameObject };
        // Makes four answer texts, named Answer 1 to Answer 4, all under the GUI object.
        hud.answers = Enumerable.Range(1, 4).Select(i => Text("Answer " + i, gui.transform)).ToList();
        hud.progressSlider = Make("Progress", 0, 0, gui.transform).AddComponent<Slider>();
        hud.dark = Picture("Dark", gui.transform);
        hud.fadeFromStartTime = 2.5f;
        hud.fadeFromStartSmoothing = 0.25f;
        hud.noteSprites = Sprites("note", 1);
        hud.itemSprites = Sprites("item icon", 3);
        hud.gunSprites = Sprites("gun icon", guns.Count);

        var player = Make("Player", 0, 0, null, PlayerLayer);
        player.tag = "Player";
        Box(player, 1, 2);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<Animator>();
        for (int i = 0; i < 3; i++)
            player.AddComponent<AudioSource>();
        player.AddComponent<CharacterController2D>();
        var p = player.AddComponent<Player2D>();
        p.arms = Make("Arms", 0, 1, player.transform).transform;
        // Candle, Gun and Medkit hang 0.5 in front of the arms, in that order, so items[1] is the
        // gun and the muzzle is made under it.
        p.items = new[] { "Candle", "Gun", "Medkit" }.Select(n => Make(n, 0.5f, 0, p.arms).transform).ToArray();
        p.shot = Make("Muzzle", 0.5f, 0, p.items[1]).transform;
        // The player's mask is 1 + 512 + 1024 + 4096 = 5633: Default, enemies, objects and
        // bullets. It leaves out the player's own layer and the trigger layer.
        p.layerMask = Solid | 1 << EnemyLayer | 1 << ObjectLayer | 1 << BulletLayer;
        p.laserPrefab = laserPrefab;
        p.textPrefab = textPrefab;
        p.shotPrefab = effectPrefab;
        p.itemSounds = new[] { Clip("pickup"), Clip("lever") };
        p.noteSounds = new[] { Clip("paper") };
        p.dialogSounds = new[] { Clip("greeting") };
        p.footstepSounds = new[] { Clip("step"), Clip("step in cave"), Clip("step on wood") };
        p.hitSound = Clip("bat hit");

        // The ground pieces meet edge to edge. The pit floor covers x -40 to -8 with its top at
        // -30. Then the ground runs -8 to 12, the bridge 12 to 16, and the ground again 16 to 110,
        // all with their top at 0.
        Ground("Pit floor", -40, -8, -30);
        Ground("Ground", -8, 12, 0);
        // Id 2 matches the position of the wood step clip in both the player's and the enemy's
        // footstep arrays.
        Ground("Bridge", 12, 16, 0).AddComponent<FootstepSoundOverride>().id = 2;
        Ground("Ground", 16, 110, 0);

        var environment = Make("Environment", 0, 0).AddComponent<EnvironmentLoader>().transform;
        // The stranger at x -4 stands between the pit edge at -8 and the start at 0. Its single
        // branch has no answer and no reputation change.
        Talker("Stranger", -4, environment, Branch(null, 0, "Psst.")).useTrigger = true;
        Place(itemPrefabs[5], 3, environment);
        Place(itemPrefabs[0], 5, environment);
        var note = Make("Letter", 7, 0, environment, TriggerLayer);
        Box(note, 1, 2, true);
        note.AddComponent<SpriteRenderer>();
        var letter = note.AddComponent<Note>();
        letter.title = "To whoever finds this";
        letter.body = "Keep your lighter close.";
        letter.sprites = Sprites("letter", 2);
        var yes = Branch("Yes", 5, "Thank you.");
        // The lambda reads GameManager.control when the event fires, not when the level is built,
        // so it raises healAmmo on whichever manager is current at that moment.
        yes.onTalk.AddListener(() => GameManager.control.healAmmo++);
        var oldMan = Talker("Old man", 10, environment, Branch(null, 0, "Hello.", "Help me?"));
        // The old man's root branch has two lines. Yes (+5 reputation) and No (-5) are added under
        // it as its two answers.
        oldMan.dialog.branches.AddRange(new[] { yes, Branch("No", -5, "Then go.") });
        var talk = oldMan.gameObject.AddComponent<Interactable>();
        talk.sprites = Sprites("old man", 3);
        Place(itemPrefabs[6], 13, environment);
        Place(itemPrefabs[2], 15, environment);
        Place(itemPrefabs[7], 17, environment);
        Place(itemPrefabs[3], 19, environment);
        Place(itemPrefabs[8], 21, environment);
        Place(itemPrefabs[9], 23, environment);
        Place(itemPrefabs[10], 25, environment);
        Place(throwablePrefab, 27, environment);
        Place(destroyablePrefab, 29, environment);
        Place(itemPrefabs[1], 34.5f, environment);
        // The negative x scale mirrors the enemy so it faces left, toward the start.
        Place(enemyPrefab, 37.9f, environment).transform.localScale = new Vector3(-1, 1, 1);
        Place(bossPrefab, 54, environment);

        var objects = Make("Objects", 0, 0).AddComponent<ObjectLoader>().transform;
        // Door states along the level: the door at 33 is locked, the special door at 36 is locked
        // and special, and the gate at 43 starts disabled.
        Door("Door", 33, objects).locked = true;
        var special = Door("Special door", 36, objects);
        special.locked = special.special = true;
        var gate = Door("Gate", 43, objects);
        gate.disabled = true;
        // The blast door is not a Door. It is a 1 by 4 solid box with a BlastDoor script, and the
        // only code here that opens it is the lever.
        var blast = Make("Blast door", 45, 0, objects);
        Box(blast, 1, 4);
        blast.AddComponent<Animator>();
        var blastDoor = blast.AddComponent<BlastDoor>();
        var exit = Door("Exit", 58, objects);
        exit.requireDeadBoss = true;
        // Opening the exit runs FadeTo as a coroutine on the HUD with 1, 0.25, black and the scene
        // name "MENU".
        exit.onOpen.AddListener(() => hud.StartCoroutine(hud.FadeTo(1, 0.25f, Color.black, "MENU")));
        // The cart starts 3 units above the ground line, on the object layer, with a Rigidbody2D
        // left at default settings.
        var cart = Make("Cart", 50, 3, objects, ObjectLayer);
        Box(cart, 1, 1);
        cart.AddComponent<Rigidbody2D>();
        cart.AddComponent<ObjectPos>();

        // The lever has no parent, unlike the items and doors, which sit under the loader objects.
        var lever = Make("Lever", 40, 0, null, TriggerLayer);
        Box(lever, 1, 2, true);
        lever.AddComponent<SpriteRenderer>();
        var pull = lever.AddComponent<Interactable>();
        pull.sprites = Sprites("lever", 3);
        // Sound 1 is the index of the lever clip in p.itemSounds, which holds the pickup clip and
        // then the lever clip.
        pull.sound = 1;
        // Pulling the lever fires both listeners in this order: first it enables the gate, then it
        // opens the blast door.
        pull.onInteract.AddListener(gate.Enable);
        pull.onInteract.AddListener(blastDoor.Open);

        var sound = Make("Ambience", 0, 0);
        sound.AddComponent<AudioSource>();
        sound.AddComponent<SoundManager>().clips = new[] { Clip("wind"), Clip("cave hum") };
        // The cave trigger is 7 wide and centred at 27.5, so it spans x 24 to 31 and encloses the
        // crate at 27 and the barrel at 29. Its clipIndex of 1 is the cave hum in the
        // SoundManager's clips.
        var cave = Make("Cave", 27.5f, 0, null, TriggerLayer);
        Box(cave, 7, 4, true);
        var area = cave.AddComponent<SoundArea>();
        area.clipIndex = 1;
        area.snapshot = new AudioMixerSnapshot { name = "Cave" };
    }

    static GameObject Ground(string name, float left, float right, float top)
    {
        // The origin sits 10 below the top and Box stands a 10-high box on it, so the box fills
        // from top - 10 up to top. Ground("Ground", -8, 12, 0) gives a 20-wide box centred at x 2
        // spanning y -10 to 0.
        var ground = Make(name, (left + right) / 2, top - 10);
        ground.tag = "Ground";
        Box(ground, right - left, 10);
        return ground;
    }

    static Door Door(string name, float x, Transform parent)
    {
        var go = Make(name, x, 0, parent);
        // The door has a 0.5-wide solid leaf and a 3-wide trigger that reaches 1.25 past each side
        // of it.
        Box(go, 0.5f, 3);
        Box(go, 3, 3, true);
        go.AddComponent<AudioSource>();
        go.AddComponent<SpriteRenderer>();
        var door = go.AddComponent<Door>();
        door.dark = Make("Dark", 1, 0, go.transform);
        door.sprites = Sprites(name, 3);
        // Each door's clips come in this order: opens, locked, stuck. Its three sprites are named
        // after the door.
        door.sounds = new List<AudioClip> { Clip("door opens"), Clip("door locked"), Clip("door stuck") };
        return door;
    }

    static DialogGenerator Talker(string name, float x, Transform parent, DialogBranch dialog)
    {
        var npc = Make(name, x, 0, parent, TriggerLayer);
        Box(npc, 2, 2, true);
        npc.AddComponent<SpriteRenderer>();
        var talker = npc.AddComponent<DialogGenerator>();
        talker.dialog = dialog;
        talker.speechBubblePrefab = bubblePrefab;
        return talker;
    }

    static DialogBranch Branch(string answer, int rep, params string[] lines)
    {
        // Each branch gets its own empty child list and its own UnityEvent, so AddRange or
        // AddListener on one branch never reaches another.
        return new DialogBranch { answer = answer, rep = rep, dialog = lines.ToList(), branches = new List<DialogBranch>(), onTalk = new UnityEngine.Events.UnityEvent() };
    }
}
