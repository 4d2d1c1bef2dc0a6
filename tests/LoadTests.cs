/*
 * Xunit tests for plugin loading and the command line. A new Session alone is enough to register
 * the survivor and its assets, and the tests read the registry text back through Game.Registered.
 * A second test checks that a malformed command prints the usage line and that later commands
 * still run.
 */
using System.Linq;
using Example;
using Xunit;

namespace Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoaderCreatesPluginAndAwakeRegistersTheSurvivor()
        {
            var s = new Session();
            // The registry lines are joined into one string, so each check is a substring match.
            string registered = string.Join("\n", s.Game.Registered());
            Assert.Contains("survivor HEL-P: body RobUltronBody, display RobUltronDisplay (model raised 1.75)", registered);
            Assert.Contains("body RobUltronBody: HEL-P, 4 skill slots", registered);
            Assert.Contains("primary UltronPrimary: ENCEPHALO-RAY, REPULSOR BLAST, PLASMA CUTTER", registered);
            Assert.Contains("skins: Default, Jellyfish, Wisp, Ultron", registered);
            Assert.Contains("projectiles (5)", registered);
            Assert.Contains("buffs (2): bdUltronSpeed, bdUltronSlow", registered);
            Assert.Contains("skill families (4)", registered);
            // The count of 15 entity states includes EndNanoBeam, which is also checked by name
            // below.
            Assert.Contains("entity states (15)", registered);
            Assert.Contains("EndNanoBeam", registered);
        }

        [Fact]
        public void AWrongCommandPrintsTheUsageLineAndTheSessionGoesOn()
        {
            var s = new Session().Run("bogus", "hold primary", "status");
            // Both "bogus" and "hold primary" with no duration print the usage line, and the
            // "status" after them still prints its "time" line.
            Assert.Equal(2, s.Lines.Count(l => l == Game.Usage));
            Assert.Contains(s.Lines, l => l.StartsWith("time "));
        }
    }
}
