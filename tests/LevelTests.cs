/*
 * Plays the tutorial level and checks how its objects react: doors with their key, special key,
 * lever and boss rules, notes that pause the game, dialog started by Use or by walking past, an
 * enemy's shots and death, a boss's death, and footstep and ambience sounds. Most checks read the
 * console lines captured by Play.Run, such as "Text: Locked" or "Player plays step on wood". Count
 * matches whole lines exactly, so it can tell one message from two.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The level: doors, notes, dialog, enemies, bosses, destroyables and sound.
public class LevelTests : Play
{
    [Fact]
    public void ALockedDoorOpensWithAKeyWhenBumped()
    {
        // Walk(5) and Use take the key; Walk(28.5f) then ends past the locked door, which opens on
        // contact and spends the key.
        Run(NewGame, Walk(5), Use, Walk(28.5f));
        Assert.True(Find<Door>("Door").open);
        Assert.Equal(0, Control.keys);
        Assert.True(X > 33);
    }

    [Fact]
    public void DoorsKeepTheirRules()
    {
        Run(NewGame, Walk(33), (Action)(() =>
        {
            Assert.False(Find<Door>("Door").open);
            Assert.Equal(1, Count("Text: Locked"));
            // With no key held, the locked door stops the player at 32.25.
            Assert.Equal(32.25f, X, 2);
            // Two keys are set by hand, so the next bump opens the door and leaves one key over.
            // This shows that the special door does not take an ordinary key.
            Control.keys = 2;
        }), Walk(-1), Walk(4), (Action)(() =>
        {
            Assert.True(Find<Door>("Door").open);
            Assert.False(Find<Door>("Special door").open);
            Assert.Equal(1, Control.keys);
        }), Walk(-0.9f), Use, Walk(1), (Action)(() =>
        {
            // Use after stepping back 0.9 took the special key, and the special door spent it
            // while the ordinary key count stayed at 1.
            Assert.True(Find<Door>("Special door").open);
            Assert.Equal(1, Control.keys);
            Assert.Equal(0, Control.specialKeys);
        }), Walk(8), (Action)(() => Assert.Equal(1, Count("Text: Unopenable"))), Walk(-3), Use, Walk(15), (Action)(() =>
        {
            // Use after stepping back 3 pulled the lever, which opened both the gate and the blast
            // door.
            Assert.True(Find<Door>("Gate").open);
            Assert.True(Find<BlastDoor>("Blast door").open);
            Assert.Equal(1, Count("Player plays lever"));
        }), Walk(5), (Action)(() =>
        {
            Assert.False(Find<Door>("Exit").open);
            // The exit stays shut while no boss has been killed.
            Assert.Equal(1, Count("Text: Kill the boss first"));
        }));
    }

    [Fact]
    public void AnEnemyBumpsLockedDoorsOpenWithoutSpendingAKey()
    {
        // The player takes the key and the gun at 13, stops against the locked door and fires one
        // shot to the right. After 500 waits the enemy has come through both doors, while the
        // player's key count still reads 1.
        Run(NewGame, Walk(5), Use, Walk(8), Use, "press Reload", "wait 60", Walk(19), "mouse 1900 540", "hold Aim", "wait 5", "press Fire1", "release Aim", "wait 500");
        Assert.True(Find<Door>("Special door").open);
        Assert.True(Find<Door>("Door").open);
        Assert.Equal(1, Control.keys);
    }

    [Fact]
    public void UseOpensANoteThatPausesTheGameUntilItIsClosed()
    {
        Run(NewGame, Walk(7), "press Use", (Action)(() =>
        {
            Assert.True(Control.guiManager.note.activeSelf);
            Assert.False(Control.guiManager.ammoText.gameObject.activeSelf);
            Assert.Equal("Keep your lighter close.", Control.guiManager.noteBodyText.text);
            // Opening the note saves at once, with the player's X of 7.
            Assert.Equal(7f, Saved.player.playerX, 1);
        }), Walk(2), (Action)(() =>
        {
            Assert.Equal(0, Time.timeScale);
            // Time scale 0 keeps the 20 waits of walking from moving the player.
            Assert.Equal(7f, X, 1);
        }), "close");
        // The close command ends the note and brings back both time and the HUD ammo text.
        Assert.Equal(1, Time.timeScale);
        Assert.False(Control.guiManager.note.activeSelf);
        Assert.True(Control.guiManager.ammoText.gameObject.activeSelf);
    }

    [Fact]
    public void TalkingShowsBubblesAndAnswersThenTheChosenBranch()
    {
        var oldMan = (DialogGenerator)null;
        Run(NewGame, Walk(10), "press Use", (Action)(() =>
        {
            oldMan = Find<DialogGenerator>("Old man");
            Assert.True(Control.talkingToNpc);
        }), "wait 130", (Action)(() => Assert.Equal("2. No", Control.guiManager.answers[1].text)), "press 1", "wait 120", (Action)(() =>
        {
            Assert.Contains("Speech: Hello.", screen.ToString());
            Assert.Contains("Speech: Thank you.", screen.ToString());
            Assert.Equal(5, Control.reputation);
            Assert.Equal(1, Control.healAmmo);
            Assert.Equal("", Control.guiManager.answers[0].text);
            // Choosing the first answer took its branch away, leaving only the No branch.
            Assert.Equal("No", oldMan.dialog.branches.Single().answer);
            Assert.Equal(5, Saved.player.reputation);
            Assert.Contains("Reputation: 5", screen.ToString());
        }), NewGame);
        // A new game resets the reputation earned by the answer back to 0.
        Assert.Equal(0, Control.reputation);
    }

    [Fact]
    public void ATriggerNpcTalksWhenPassedAndLeavingStopsIt()
    {
        // A branch is added to the Stranger's dialog so that an answer line shows up; walking 4
        // units left passes its trigger and starts the talk without Use.
        Run(NewGame, (Action)(() => Find<DialogGenerator>("Stranger").dialog.branches.Add(new DialogBranch { answer = "Who?" })), Walk(-4), "wait 20", (Action)(() =>
        {
            Assert.Contains("Speech: Psst.", screen.ToString());
            Assert.True(Control.talkingToNpc);
            Assert.Equal("1. Who?", Control.guiManager.answers[0].text);
        }), Walk(-2));
        // Walking 2 more units left leaves the trigger, which ends the talk and clears the
        // answers.
        Assert.False(Control.talkingToNpc);
        Assert.Equal("", Control.guiManager.answers[0].text);
    }

    [Fact]
    public void AnEnemySeesShootsHitsAndDiesAttacking()
    {
        var enemy = (Enemy)null;
        bool shot = false;
        int attacksAtDeath = -1;
        Run(ToEnemy, (Action)(() =>
        {
            enemy = Control.enemies.Single();
            Assert.InRange(enemy.cooldown, 400, 500);
            enemy.health = 2;
            // Two health and one attack on death are set here, so the bat presses below can finish
            // the enemy and the final count can show exactly one extra attack.
            enemy.onDeathAttack = 1;
        }), Enumerable.Repeat(new object[] { "wait 1", (Action)(() => shot |= UnityEngine.Object.FindObjectsOfType<EnemyBullet>().Any()) }, 60).SelectMany(s => s).ToArray(),
            "wait 200", (Action)(() => Assert.True(shot && Control.health < 100)), Enumerable.Repeat(new object[] { "press Middle Mouse", (Action)(() =>
            {
                // Records the attack count once, at the first step where health has reached 0 or
                // less, so the later check can see one more attack after it.
                if (attacksAtDeath < 0 && enemy.health <= 0)
                    attacksAtDeath = Count("Enemy Attack");
            }), "wait 25" }, 16).SelectMany(s => s).ToArray());
        Assert.True(enemy == null);
        Assert.True(enemy.gameObject != null);
        Assert.Equal(0f, enemy.GetComponent<HealthBar>().bar.fillAmount);
        Assert.Equal(1, Count("Enemy(Clone) plays enemy death"));
        Assert.Equal(attacksAtDeath + 1, Count("Enemy Attack"));

        // With only projectile attacks, an enemy that comes close keeps going.
        float closest = float.MaxValue;
        // Take(1) keeps only the first attack; the distance to the player is sampled every 10
        // waits, 30 times.
        Run(ToEnemy, (Action)(() => (enemy = Control.enemies.Single()).attacks = enemy.attacks.Take(1).ToArray()),
            Enumerable.Repeat(new object[] { "wait 10", (Action)(() => closest = Math.Min(closest, Math.Abs(enemy.transform.position.x - X))) }, 30).SelectMany(s => s).ToArray());
        Assert.True(closest < 2);
    }

    [Fact]
    public void ABossDiesIntoADeadBossAndThenTheExitOpens()
    {
        Run(ToEnemy, Walk(5.6f), Use, Walk(12.5f), Enumerable.Repeat(new[] { "press Middle Mouse", "wait 25" }, 6).SelectMany(s => s).ToArray(), (Action)(() =>
        {
            Assert.Empty(Control.bosses);
            // Six bat hits leave the Boss(Clone) object carrying DeadBoss, with its Boss component
            // removed and Control.bosses empty.
            Assert.Null(Find<DeadBoss>("Boss(Clone)").GetComponent<Boss>());
        }), "press Middle Mouse", "wait 60", (Action)(() =>
        {
            // One more hit on the dead boss counts the kill and removes the DeadBoss.
            Assert.Equal(1, Control.bossesKilled);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<DeadBoss>());
        }), Walk(5));
        // With bossesKilled at 1, the exit that refused the player in DoorsKeepTheirRules now
        // opens.
        Assert.True(Find<Door>("Exit").open);
    }

    [Fact]
    public void FootstepsFollowTheSurfaceAndTheCaveSwitchesTheAmbience()
    {
        // The first 13 units are walked on wood; the next 13 reach the cave, where the sound index
        // becomes 1 and both the mixer snapshot and the ambience switch.
        Run(NewGame, Walk(13), (Action)(() => Assert.Contains("Player plays step on wood", screen.ToString())), Walk(13));
        Assert.Equal(1, SoundManager.sound.soundIndex);
        Assert.Contains("Mixer snapshot: Cave", screen.ToString());
        Assert.Contains("Ambience plays cave hum", screen.ToString());
        Assert.Contains("Player plays step in cave", screen.ToString());
    }
}
