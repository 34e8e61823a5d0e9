using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameTests : Play
{
    [Fact]
    public void NewGameLoadsTheLevelAndFadesInFromBlack()
    {
        Run("new", "wait 5", (Action)(() =>
        {
            Assert.Equal("TUTORIAL", SceneManager.GetActiveScene().name);
            Assert.Equal(100, Control.health);
            Assert.Equal(-1, Control.gun);
            Assert.True(Control.guiManager.dark.gameObject.activeSelf);
        }), "wait 60", (Action)(() => Assert.False(Control.guiManager.dark.gameObject.activeSelf)));
    }
}
