/*
 * Xunit tests for the primary beam variants. Each test drives a Session with text commands, then
 * checks the log in Lines, Matching or Status, or the live objects the session built. Weapon-state
 * changes appear in the log as "Weapon: A -> B". Some tests skip the skill input: they put a state
 * straight onto the Weapon machine, or set a private field on the live state through reflection.
 */
using System.Linq;
using System.Reflection;
using RoR2;
using Ultron.GalraRex;
using Ultron.GalraRex.Beam2;
using Xunit;

namespace Tests
{
    public class BeamTests
    {
        /// <summary>
        /// Picks the EntityStateMachine whose customName is "Weapon" out of the player's machines;
        /// First throws if the body has none by that name.
        /// </summary>
        static EntityStateMachine Weapon(Session s) => s.Game.Player.GetComponents<EntityStateMachine>().First(m => m.customName == "Weapon");

        [Fact]
        public void PlasmaCutterChargesThenShootsWhileHeldAndStopsOnRelease()
        {
            // Variant 2 is the plasma cutter; the enemy at (0, 10, 20) has 500 health, so it
            // outlives every hit below.
            var s = new Session().Run("variant primary 2", "spawn", "enemy 0 10 20 500", "aim 0 10 20", "hold primary 1");
            Assert.Contains(s.Lines, l => l.EndsWith("Weapon: EnterNanoBeam -> NanoBeam2"));
            var laser = s.Game.Player.GetComponent<ModelLocator>().modelTransform.Find("Muzzle/LaserMajorConstruct(Clone)");
            // The beam's end is found by path under the model, so renaming Muzzle, the laser
            // prefab or LaserEnd makes Find return null and this line throws.
            Assert.Equal(17f, laser.Find("LaserEnd").position.z, 3);
            s.Run("hold primary 3", "wait 1");
            // The count covers both holds, 1 s and then 3 s, with a second of waiting after
            // release.
            Assert.Equal(3, s.Matching("damage 2.75 to CommandoBody(Clone)").Count());
            // The loop sound starts once and stops once across the whole hold, even though the
            // state changed from EnterNanoBeam to NanoBeam2 along the way.
            Assert.Single(s.Matching("sound sfx_ultron_beam on"));
            Assert.Single(s.Matching("sound stopped"));
            Assert.Contains(s.Lines, l => l.EndsWith("Weapon: NanoBeam2 -> Idle"));
        }

        [Fact]
        public void PlasmaCutterHealsAMechanicalAllyThroughTheMacroAndHurtsItNot()
        {
            var s = new Session().Run("variant primary 2", "spawn", "ally 0 10 20 10", "aim 0 10 20", "hold primary 2.5");
            // The ally starts at 10 health and takes an 11-point heal from the beam.
            Assert.Contains(s.Lines, l => l.Contains("heal 11 to Drone2Body(Clone)"));
            Assert.Empty(s.Matching("damage "));
        }

        [Fact]
        public void HoldingPastMaxDurationWalksNanoBeam2To3To4ToIdle()
        {
            var s = new Session().Run("variant primary 2", "spawn", "aim 0 10 20");
            // maxDuration is a private instance field, so the test reaches it by reflection; if
            // the field is renamed, GetField returns null and SetValue throws.
            var maxDuration = typeof(NanoBeam2).GetField("maxDuration", BindingFlags.Instance | BindingFlags.NonPublic);
            // 150 steps of 0.02 s come to 3 s of held input.
            for (int i = 0; i < 150; i++)
            {
                // The field lives on whichever NanoBeam2 instance is running, so it is written
                // again on every step while that state is active. This shortens its run to 0.2 s
                // and forces the hand-off to NanoBeam3.
                if (Weapon(s).state is NanoBeam2 beam) maxDuration.SetValue(beam, 0.2f);
                s.Run("hold primary 0.02");
            }
            Assert.Contains(s.Lines, l => l.EndsWith("NanoBeam2 -> NanoBeam3"));
            Assert.Contains(s.Lines, l => l.EndsWith("NanoBeam3 -> NanoBeam4"));
            Assert.Contains(s.Lines, l => l.EndsWith("NanoBeam4 -> Idle"));
        }

        [Fact]
        public void TheSurvivorsHitOnItsOwnTeamHealsThatAmountInstead()
        {
            var s = new Session().Run("spawn", "ally 0 10 20 10", "aim 0 10 20", "press primary", "wait 2");
            // The default primary against an ally heals 4.8125 a tick, the same amount its damage
            // ticks deal to an enemy in CombatTests.
            Assert.True(s.Matching("heal 4.8125 to Drone2Body(Clone)").Count() > 1);
            Assert.Empty(s.Matching("damage "));
        }

        [Fact]
        public void NanoBeamTicksAlongTheAimWhilePrimaryIsHeldAndEndsOnRelease()
        {
            var s = new Session().Run("spawn", "enemy 0 10 20 500", "aim 0 10 20");
            // The state is set by hand, so NanoBeam runs without any skill input.
            Weapon(s).SetState(new NanoBeam());
            s.Run("hold primary 1");
            Assert.Equal(4, s.Matching("damage 2.75 to CommandoBody(Clone)").Count());
            // The extra 0.1 s after release gives the state time to exit, which plays CancelBeam
            // exactly once.
            s.Run("wait 0.1");
            Assert.Contains(s.Lines, l => l.EndsWith("Weapon: NanoBeam -> Idle"));
            Assert.Single(s.Matching("CancelBeam"));
        }

        [Fact]
        public void EndNanoBeamPlaysCancelBeamAndReturnsToTheMainState()
        {
            var s = new Session().Run("spawn");
            Weapon(s).SetState(new EndNanoBeam());
            s.Run("wait 0.1");
            Assert.Single(s.Matching("CancelBeam"));
            Assert.Contains(s.Lines, l => l.EndsWith("Weapon: EndNanoBeam -> Idle"));
        }
    }
}
