/*
 * Routes every line the Game emits into Lines, resets World and discards loading output for each
 * test, then runs commands in order so tests can check captured lines or status.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Host;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The plugin as the loader loads it (once a process), and a fresh world for each test.</summary>
    public class Session
    {
        public readonly List<string> Lines = new List<string>();
        public readonly Game Game;

        public Session()
        {
            Game = new Game(Lines.Add);
            Game.Load(System.Reflection.Assembly.Load("Ultron"));
            World.Reset();
            // Clearing after Load keeps loading output out of Matching results.
            Lines.Clear();
        }

        public Session Run(params string[] commands)
        {
            foreach (string c in commands) Game.Run(c);
            // Returning this lets Run chain into Matching or Status.
            return this;
        }

        public IEnumerable<string> Matching(string part) => Lines.Where(l => l.Contains(part));
        public string Status() => string.Join("\n", Game.Status());
    }
}
