/*
 * Tests the player through Play.Run scripts: walking and crawling, the pickups along the start of
 * the level, equipping, firing, reloading and automatic fire, the bat against barrels and bullets,
 * carrying and throwing a crate, the HUD, fall damage, enemy bullets and dying. Walk amounts add
 * up to positions. For example, Walk(5), Use, Walk(8), Use takes the key at 5 and then the gun at
 * 13, which is why later walks are counted from the earlier ones.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The player: walking, pickups, items, guns, the bat, throwing, the HUD, damage and death.
public class PlayerTests : Play
{
    [Fact]
    public void WalksFacingTheWayAndCrawlsSlower()
    {
        // Walk(2) becomes the axis at 1 for 20 waits, moving 2 units; walking left flips
        // localScale.x to -1.
        Run(NewGame, Walk(2), (Action)(() => Assert.Equal(2f, X, 2)), Walk(-1), (Action)(() =>
        {
            Assert.Equal(1f, X, 2);
            Assert.Equal(-1f, Control.player.transform.localScale.x);
        }), "axis Vertical -1", Walk(1), (Action)(() =>
        {
            Assert.True(Control.player.GetComponent<CharacterController2D>().crawling);
            // Holding down, the same ten waits that walked 1 unit cover only 0.4.
            Assert.Equal(1.4f, X, 2);
        }));
    }

    [Fact]
    public void UsePicksUpEachKindOfItem()
    {
        // Eight pickups, at 3, 5, 13, 15, 17, 19, 21 and 23.
        Run(NewGame, Walk(3), Use, Walk(2), Use, Walk(8), Use, Walk(2), Use, Walk(2), Use, Walk(2), Use, Walk(2), Use, Walk(2), Use);
        Assert.True(Control.hasCandle);
        Assert.Equal(1, Control.keys);
        // Five ammo slots, of which the pickups filled the first three.
        Assert.Equal(new[] { 32, 18, 24, 0, 0 }, Control.ammo);
        Assert.True(Control.hasMedkit);
        Assert.Equal(1, Control.healAmmo);
        Assert.True(Control.hasBat);
        Assert.Equal(1, Control.gun);
        Assert.Contains("Text: Revolver", screen.ToString());
        Assert.DoesNotContain(Control.items, i => i != null && i.itemName == "Bat");
    }

    [Fact]
    public void EquipsOnlyWhatIsOwnedAndHealsWithTheMedkit()
    {
        // Pressing 2 at the start leaves equipped at 0; the gun at 13 makes it 1. Pressing 3 is
        // ignored until the pickups at 17 and 19.
        Run(NewGame, "press 2", (Action)(() => Assert.Equal(0, Player.equipped)), Walk(3), Use, Walk(10), Use, (Action)(() => Assert.Equal(1, Player.equipped)),
            "press 1", (Action)(() => Assert.Equal(0, Player.equipped)), "axis Mouse ScrollWheel 0.1", "wait 1", "axis Mouse ScrollWheel 0",
            (Action)(() => Assert.Equal(1, Player.equipped)), "press 3", (Action)(() => Assert.Equal(1, Player.equipped)),
            Walk(4), Use, Walk(2), Use, (Action)(() =>
        {
            Assert.Equal(2, Player.equipped);
            // One heal of 50 takes health from 40 to 90; with healAmmo then at 0, the second press
            // adds nothing.
            Control.health = 40;
        }), "press Fire1", "wait 40", "press Fire1");
        Assert.Equal(90, Control.health);
        Assert.Equal(0, Control.healAmmo);
    }

    [Fact]
    public void AimingAndFiringShootsAlertsEnemiesAndClicksWhenEmpty()
    {
        // The gun is taken at 13 and the player walks up to the locked door, aiming to the right
        // with the mouse.
        Run(NewGame, Walk(13), Use, Walk(20), "press Reload", "wait 60", "mouse 1900 540", "hold Aim", "wait 5", "press Fire1", "wait 20", (Action)(() =>
        {
            // One shot from a clip of 8 leaves 7 and alerts the enemy, whose cooldown is then
            // between 550 and 600.
            Assert.Equal(7, Control.ammoInClip[0]);
            Assert.InRange(Control.enemies.Single().cooldown, 550, 600);
        }), "press Fire1", "wait 20", "press Fire1", "wait 20", "press Fire1", "wait 20", "press Fire1", "wait 20", "press Fire1", "wait 20",
            "press Fire1", "wait 20", "press Fire1", "wait 20", "press Fire1");
        // Nine presses in all: eight empty the clip and the ninth only clicks.
        Assert.Equal(0, Control.ammoInClip[0]);
        Assert.Equal(8, screen.ToString().Split('\n').Count(l => l == "Player plays pistol shot"));
        Assert.Contains("Player plays empty click", screen.ToString());
    }

    [Fact]
    public void ReloadsByClipOrBulletByBullet()
    {
        // The pistol reloads a whole clip at once, between 40 and 60 waits, taking 8 of the 16
        // spare rounds.
        Run(NewGame, Walk(13), Use, "press Reload", "wait 40", (Action)(() => Assert.Equal(0, Control.ammoInClip[0])), "wait 20", (Action)(() =>
        {
            Assert.Equal(8, Control.ammoInClip[0]);
            Assert.Equal(8, Control.ammo[0]);
        }), Walk(10), Use, "press Reload", "wait 35", (Action)(() => Assert.Equal(2, Control.ammoInClip[1])), "wait 100", (Action)(() =>
        {
            // The revolver loads one bullet at a time: 2 after 35 waits, then 6 with six reload
            // sounds, taking 18 spare down to 12.
            Assert.Equal(6, Control.ammoInClip[1]);
            Assert.Equal(12, Control.ammo[1]);
            Assert.Equal(6, Count("Player plays revolver reload"));
            Control.ammoInClip[1] = 2;
            Control.ammo[1] = 3;
        }), "press Reload", "wait 100");
        // With 2 in the clip and only 3 spare, the reload stops at 5 when the spare runs out.
        Assert.Equal(5, Control.ammoInClip[1]);
        Assert.Equal(0, Control.ammo[1]);
    }

    [Fact]
    public void AutomaticGunsFireWhileFire1IsHeld()
    {
        Run(NewGame, Walk(25), Use, "press Reload", "wait 100", "mouse 1900 540", "hold Aim", "hold Fire1", "wait 30", "release Fire1");
        // Holding Fire1 for 30 waits keeps firing, so more than one round leaves the clip.
        Assert.InRange(Control.ammoInClip[2], 17, 19);
    }

    [Fact]
    public void TheBatBreaksABarrel()
    {
        // The bat taken at 21 reaches the barrel at 28. The first hit leaves the barrel at 20
        // health, and the third breaks it, taking it out of both the scene and
        // Control.destroyables.
        Run(NewGame, Walk(21), Use, Walk(7), "press Middle Mouse", "wait 25", (Action)(() => Assert.Equal(20, UnityEngine.Object.FindObjectsOfType<Destroyable>().Single().health)),
            "press Middle Mouse", "wait 25", "press Middle Mouse", "wait 2");
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Destroyable>());
        Assert.Contains("Destroyable broken", screen.ToString());
        Assert.DoesNotContain(Control.destroyables, d => d != null);
    }

    [Fact]
    public void ACrateIsPickedUpAimedAlongItsTrajectoryAndThrown()
    {
        var crate = (Throwable)null;
        Run(NewGame, Walk(27), "press Use", (Action)(() =>
        {
            crate = Player.thrower;
            // While carried, the crate has a gravity scale of 0.
            Assert.Equal(0, crate.GetComponent<Rigidbody2D>().gravityScale);
        }), "mouse 1900 1000", "hold Aim", "wait 2", (Action)(() =>
        {
            var line = Player.laser.GetComponent<LineRenderer>();
            Assert.True(line.positionCount > 2);
            // The aim line rises to the right, and its second segment rises less than the first,
            // so the path bends downward.
            Assert.True(line.GetPosition(1).x > line.GetPosition(0).x && line.GetPosition(1).y > line.GetPosition(0).y);
            Assert.True(line.GetPosition(2).y - line.GetPosition(1).y < line.GetPosition(1).y - line.GetPosition(0).y);
        }), "press Fire1", "release Aim", (Action)(() => Assert.Null(Player.thrower)), "wait 100");
        // Thrown, the crate lands past 30 and rests at y 0.
        Assert.True(crate.transform.position.x > 30);
        Assert.Equal(0f, crate.transform.position.y, 2);
    }

    [Fact]
    public void CrawlingDropsWhatIsHeld()
    {
        var crate = (Throwable)null;
        Run(NewGame, Walk(27), "press Use", (Action)(() => crate = Player.thrower), "axis Vertical -1", "wait 2");
        Assert.Null(Player.thrower);
        // Crawling lets the crate go and gives it back a gravity scale of 1.
        Assert.Equal(1, crate.GetComponent<Rigidbody2D>().gravityScale);
    }

    [Fact]
    public void TheHudShowsHealthAmmoKeysReputationAndTheItem()
    {
        Run(NewGame, Walk(5), Use, (Action)(() => Assert.Contains("Keys: x 1", screen.ToString())), Walk(8), Use, (Action)(() =>
        {
            Assert.Contains("Ammo: 16", screen.ToString());
            Assert.Equal("gun icon 0", Control.guiManager.item.sprite.name);
            Control.settings.showAmmoAsClips = true;
            Control.health = 40;
        }), "wait 1", (Action)(() =>
        {
            // With showAmmoAsClips on, 16 spare pistol rounds show as 2 clips of 8.
            Assert.Equal("2", Control.guiManager.ammoText.text);
            Assert.Equal(0.4f, Control.guiManager.health.fillAmount, 3);
            // The screen blood alpha is 0.75 minus 0.01333 per health point, so at 40 health it is
            // 0.75 - 0.533 = 0.217.
            Assert.Equal(0.75f - 40 * 0.01333f, Control.guiManager.damage.color.a, 3);
        }), Walk(4), Use, Walk(2), Use);
        Assert.Equal("item icon 2", Control.guiManager.item.sprite.name);
        Assert.Equal("1", Control.guiManager.ammoInClipText.text);
        // With the item from 19 equipped, the clip text shows 1 and the spare ammo text is empty.
        Assert.Equal("", Control.guiManager.ammoText.text);
    }

    [Fact]
    public void FallingHurts()
    {
        // Walking 9.5 units left goes over the edge; the fall ends at y -30 and costs between 20
        // and 30 health.
        Run(NewGame, Walk(-9.5f), "wait 150");
        Assert.Equal(-30f, Control.player.transform.position.y, 2);
        Assert.InRange(Control.health, 70, 80);
    }

    [Fact]
    public void EnemyBulletsHurtThePlayer()
    {
        Run(NewGame, (Action)(() =>
        {
            // A bullet from the first attack of the first enemy prefab is spawned at x -6, pushed
            // right, and given a damage of 5.
            var bullet = UnityEngine.Object.Instantiate(Control.enemyPrefabs[0].GetComponent<Enemy>().attacks[0].prefab, new Vector3(-6, 1), Quaternion.identity);
            bullet.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(10, 0), ForceMode2D.Impulse);
            bullet.GetComponent<EnemyBullet>().damage = 5;
        }), "wait 40");
        Assert.Equal(95, Control.health);
        // Hitting the player also removes the bullet.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<EnemyBullet>());
    }

    [Fact]
    public void TheBatSendsAnEnemyBulletAway()
    {
        var bullet = (GameObject)null;
        Run(NewGame, Walk(21), Use, (Action)(() =>
        {
            // The bullet is turned 180 degrees, so the push sends it left toward the player at 21;
            // 14 waits later the bat swing sends it upward before it can do damage.
            bullet = UnityEngine.Object.Instantiate(Control.enemyPrefabs[0].GetComponent<Enemy>().attacks[0].prefab, new Vector3(25.5f, 1.5f), Quaternion.Euler(0, 0, 180));
            bullet.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(10, 0), ForceMode2D.Impulse);
            bullet.GetComponent<EnemyBullet>().damage = 5;
        }), "wait 14", "press Middle Mouse", "wait 30");
        Assert.Equal(100, Control.health);
        Assert.True(bullet.GetComponent<Rigidbody2D>().velocity.y > 5);
    }

    [Fact]
    public void DyingRunsOnDieAndLoadsTheLastSave()
    {
        int died = 0;
        // After ToEnemy, 1500 waits let the enemy kill the player. onDie runs once, and the save
        // made at the special key is loaded with full health.
        Run(ToEnemy, (Action)(() => Control.onDie.AddListener(() => died++)), "wait 1500", (Action)(() =>
        {
            Assert.Equal(1, died);
            Assert.True(Control.loading);
            Assert.Equal(100, Control.health);
            Assert.Equal(34.4f, X, 1);
        }));
    }
}
