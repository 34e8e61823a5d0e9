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
        Run(NewGame, Walk(2), (Action)(() => Assert.Equal(2f, X, 2)), Walk(-1), (Action)(() =>
        {
            Assert.Equal(1f, X, 2);
            Assert.Equal(-1f, Control.player.transform.localScale.x);
        }), "axis Vertical -1", Walk(1), (Action)(() =>
        {
            Assert.True(Control.player.GetComponent<CharacterController2D>().crawling);
            Assert.Equal(1.4f, X, 2);
        }));
    }

    [Fact]
    public void UsePicksUpEachKindOfItem()
    {
        Run(NewGame, Walk(3), Use, Walk(2), Use, Walk(8), Use, Walk(2), Use, Walk(2), Use, Walk(2), Use, Walk(2), Use, Walk(2), Use);
        Assert.True(Control.hasCandle);
        Assert.Equal(1, Control.keys);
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
        Run(NewGame, "press 2", (Action)(() => Assert.Equal(0, Player.equipped)), Walk(3), Use, Walk(10), Use, (Action)(() => Assert.Equal(1, Player.equipped)),
            "press 1", (Action)(() => Assert.Equal(0, Player.equipped)), "axis Mouse ScrollWheel 0.1", "wait 1", "axis Mouse ScrollWheel 0",
            (Action)(() => Assert.Equal(1, Player.equipped)), "press 3", (Action)(() => Assert.Equal(1, Player.equipped)),
            Walk(4), Use, Walk(2), Use, (Action)(() =>
        {
            Assert.Equal(2, Player.equipped);
            Control.health = 40;
        }), "press Fire1", "wait 40", "press Fire1");
        Assert.Equal(90, Control.health);
        Assert.Equal(0, Control.healAmmo);
    }

    [Fact]
    public void AimingAndFiringShootsAlertsEnemiesAndClicksWhenEmpty()
    {
        Run(NewGame, Walk(13), Use, Walk(20), "press Reload", "wait 60", "mouse 1900 540", "hold Aim", "wait 5", "press Fire1", "wait 20", (Action)(() =>
        {
            Assert.Equal(7, Control.ammoInClip[0]);
            Assert.InRange(Control.enemies.Single().cooldown, 550, 600);
        }), "press Fire1", "wait 20", "press Fire1", "wait 20", "press Fire1", "wait 20", "press Fire1", "wait 20", "press Fire1", "wait 20",
            "press Fire1", "wait 20", "press Fire1", "wait 20", "press Fire1");
        Assert.Equal(0, Control.ammoInClip[0]);
        Assert.Equal(8, screen.ToString().Split('\n').Count(l => l == "Player plays pistol shot"));
        Assert.Contains("Player plays empty click", screen.ToString());
    }
}
