/*
 * Drives the game from the menu with Play.Run scripts and checks what each of these leaves behind:
 * a new game, a save made by a pickup, a load, a load with no save, the settings file, pausing,
 * and a fade to the menu. Each test has its own empty data folder, so a save written by one Run in
 * a test is what a later Run in that same test loads.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The menu's buttons, saving, loading, settings, pausing and leaving the level.
public class GameTests : Play
{
    [Fact]
    public void NewGameLoadsTheLevelAndFadesInFromBlack()
    {
        // The first check comes five waits after new, while the screen is still dark; sixty waits
        // later the dark overlay is switched off.
        Run("new", "wait 5", (Action)(() =>
        {
            Assert.Equal("TUTORIAL", SceneManager.GetActiveScene().name);
            Assert.Equal(100, Control.health);
            Assert.Equal(-1, Control.gun);
            Assert.True(Control.guiManager.dark.gameObject.activeSelf);
        }), "wait 60", (Action)(() => Assert.False(Control.guiManager.dark.gameObject.activeSelf)));
    }

    [Fact]
    public void APickupSavesTheWholeGame()
    {
        // Walk(5) reaches the key and Use takes it, which writes Save.ken; Saved reads that file
        // back.
        Run(NewGame, Walk(5), Use);
        var saved = Saved;
        Assert.Equal(1, saved.player.keys);
        Assert.Equal("TUTORIAL", saved.player.scene);
        Assert.Equal(5f, saved.player.playerX, 1);
        Assert.Contains(saved.items, i => i.itemName == "Candle");
        // The taken key drops out of the saved items, while the candle still lying in the level
        // stays in them.
        Assert.DoesNotContain(saved.items, i => i.itemName == "Key");
        Assert.Single(saved.enemies);
        Assert.Equal(4, saved.doors.Count);
    }

    [Fact]
    public void LoadPutsThePlayerBackWithTheLevelAsSaved()
    {
        // This Run only leaves a save made at the special key and quits; the next Run starts again
        // from the menu in the same folder, so load finds that save.
        Run(ToSpecialKey, "quit");
        Run("load", "wait 5", (Action)(() =>
        {
            Assert.Equal(0f, Find<ObjectPos>("Cart").transform.position.y, 2);
            Assert.Equal(34.4f, X, 1);
            // The ordinary key was spent on the locked door on the way to the special key.
            Assert.Equal(0, Control.keys);
            Assert.Equal(1, Control.specialKeys);
            Assert.True(Control.doors.Single(d => d != null && d.name == "Door").open);
            Assert.False(Control.doors.Single(d => d != null && d.name == "Special door").open);
            var items = Control.items.Where(i => i != null).ToList();
            Assert.Equal(8, items.Count);
            Assert.All(items, i => Assert.True(i.loaded));
            Assert.DoesNotContain(items, i => i.itemName == "Key");
            Assert.True(UnityEngine.Object.FindObjectsOfType<Enemy>().Single().loaded);
            Assert.True(UnityEngine.Object.FindObjectsOfType<Boss>().Single().loaded);
            Assert.True(UnityEngine.Object.FindObjectsOfType<Throwable>().Single().loaded);
            Assert.True(UnityEngine.Object.FindObjectsOfType<Destroyable>().Single().loaded);
        }));
    }

    [Fact]
    public void LoadWithNoSaveStartsANewGame()
    {
        // Nothing has written Save.ken in this test's fresh folder.
        Run("load", "wait 5", (Action)(() =>
        {
            Assert.False(Control.loading);
            Assert.Equal("TUTORIAL", SceneManager.GetActiveScene().name);
            Assert.Equal(0f, X);
        }));
    }

    [Fact]
    public void SettingsAreReadAtStartAndWrittenOnQuit()
    {
        File.WriteAllText(Path.Combine(folder, "Settings.json"), "{\"showHealthBar\":false,\"showScreenBlood\":true,\"ambientBrightness\":0.2,\"bloom\":false,\"pixelLightCount\":1}");
        Run(NewGame, (Action)(() =>
        {
            Assert.False(Control.profile.bloom.enabled);
            Assert.True(Control.profile.vignette.enabled);
            Assert.Equal(0.2f, RenderSettings.ambientLight.r);
            Assert.Equal(1, QualitySettings.pixelLightCount);
            Assert.False(Control.guiManager.health.gameObject.activeSelf);
            // Changed during play, so only the write on quit can put it into the file read after
            // Run.
            Control.settings.showAmmoAsClips = true;
        }), "quit");
        Assert.Contains("\"showAmmoAsClips\":true", File.ReadAllText(Path.Combine(folder, "Settings.json")));
    }

    [Fact]
    public void CancelPausesAndResumes()
    {
        // With time scale 0 the held axis cannot move the player over 20 waits; after the second
        // Cancel it does.
        Run(NewGame, "press Cancel", (Action)(() => Assert.Equal(0, Time.timeScale)), "axis Horizontal 1", "wait 20", (Action)(() =>
        {
            Assert.Equal(0f, X);
            Assert.True(Control.guiManager.GetComponent<PauseMenuManager>().IsPaused);
        }), "press Cancel", "wait 20", (Action)(() => Assert.True(X > 1)));
    }

    [Fact]
    public void FadeToDarkensThenGoesToTheMenu()
    {
        Run(NewGame, (Action)(() => Control.guiManager.StartCoroutine(Control.guiManager.FadeTo(1, 0.25f, Color.black, "MENU"))), "wait 50",
            (Action)(() => Assert.True(Control.guiManager.dark.color.a > 0.5f)), "wait 60", (Action)(() =>
        {
            Assert.Equal("MENU", SceneManager.GetActiveScene().name);
            Assert.True(Camera.main.GetComponent<Animator>().parameters["Skip"] is true);
        }));
    }
}
