using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the start with typed commands, with Application.persistentDataPath in a temporary folder.
// An Action among the commands runs between two of them, to look at the game then.
public class Play : IDisposable
{
    /// <summary>
    /// Each test gets its own instance, so its own empty folder; Dispose deletes the folder with
    /// everything in it.
    /// </summary>
    protected readonly string folder = Directory.CreateTempSubdirectory("tyl").FullName;
    protected StringWriter screen;
    protected static readonly string[] NewGame = { "new", "wait 60" };
    protected static readonly string[] Use = { "press Use", "wait 25" };
    // From the start, the key (5) to the special key (34.5), through the locked door.
    protected static readonly string[] ToSpecialKey = NewGame.Concat(Walk(5)).Concat(Use).Concat(Walk(29.5f)).Concat(Use).ToArray();
    // The same with the bat (21), then Use opens the special door (36), and the enemy behind it comes.
    protected static readonly string[] ToEnemy = NewGame.Concat(Walk(5)).Concat(Use).Concat(Walk(16)).Concat(Use).Concat(Walk(13.5f)).Concat(Use).Concat(Use).ToArray();

    /// <summary>
    /// Single throws unless exactly one component of that type has the name.
    /// </summary>
    protected static T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().Single(c => c.name == name);
    /// <summary>
    /// Only whole output lines that match exactly are counted.
    /// </summary>
    protected int Count(string line) => screen.ToString().Split('\n').Count(l => l == line);

    public Play()
    {
        // This is set before any Run so saves and settings land in the folder.
        Application.persistentDataPath = folder;
    }

    public void Dispose() => Directory.Delete(folder, true);

    protected static GameManager Control => GameManager.control;
    protected static Player2D Player => Control.player.GetComponent<Player2D>();
    protected static float X => Control.player.transform.position.x;
    protected SaveData Saved => JsonUtility.FromJson<SaveData>(File.ReadAllText(Path.Combine(folder, "Save.ken")));

    // Walks that far (a negative number walks left) at 5 units a second.
    protected static string[] Walk(float units) => new[] { "axis Horizontal " + Math.Sign(units), "wait " + Math.Round(Math.Abs(units) * 10), "axis Horizontal 0", "wait 1" };

    /// <summary>
    /// Steps are strings, Actions or arrays of them. Arrays are flattened one level, and a string[]
    /// passes as object[].
    /// </summary>
    protected void Run(params object[] steps)
    {
        var stdout = Console.Out;
        // Console output is what the tests read as the screen.
        Console.SetOut(screen = new StringWriter());
        try
        {
            Game.Run(new Script(steps.SelectMany(s => s as object[] ?? new[] { s }).GetEnumerator()));
        }
        finally
        {
            // Output is restored even when the game throws.
            Console.SetOut(stdout);
        }
        // Any exception the game printed fails the test.
        Assert.DoesNotContain("Exception", screen.ToString());
    }

    class Script : TextReader
    {
        IEnumerator<object> steps;
        public Script(IEnumerator<object> steps) { this.steps = steps; }

        public override string ReadLine()
        {
            // Actions run as they come and are never returned as lines. Null tells the reader the
            // script has ended.
            while (steps.MoveNext())
            {
                if (steps.Current is Action look)
                    look();
                else
                    return (string)steps.Current;
            }
            return null;
        }
    }
}
