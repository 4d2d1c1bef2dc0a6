/*
 * Xunit tests for the combat skills in the primary, secondary and special slots. Each test spawns
 * enemies or allies, aims, presses or holds a skill, and then reads the damage, heal, projectile
 * and state-change lines from the session log. The tests also check the buffs, skill stock and
 * Rigidbody velocity left on the player body.
 */
using System.Linq;
using RoR2;
using Xunit;

namespace Tests
{
    public class CombatTests
    {
        /// <summary>
        /// Picks the first live object whose CharacterBody has this name; "b &amp;&amp;" uses
        /// Unity's bool conversion to skip objects without that component.
        /// </summary>
        static CharacterBody Body(string name) => Host.World.Live.Select(g => g.GetComponent<CharacterBody>()).First(b => b && b.name == name);

        [Fact]
        public void EncephaloRayTicksAlongTheAimThenBlastsTheAimPointWhileSlowed()
        {
            var s = new Session().Run("spawn", "enemy 0 10 20 500", "aim 0 10 20", "press primary", "wait 0.1");
            var player = s.Game.Player;
            // Firing applies two slows at once, the stock Slow50 and the plugin's own buff.
            Assert.True(player.HasBuff(RoR2Content.Buffs.Slow50) && player.HasBuff(Ultron.Plugin.ultronSlowBuff));
            // With both slows on, speed is 3.5, a quarter of the 14 that an unslowed body has in
            // FlightTests.
            Assert.Equal(3.5f, player.moveSpeed);
            s.Run("wait 2");
            var hits = s.Matching("damage ").ToList();
            // Every hit except the last is a 4.8125 tick from the ray, and the final hit is the
            // 55-damage blast at the aim point.
            Assert.True(hits.Count > 1 && hits.Take(hits.Count - 1).All(l => l.Contains("damage 4.8125 to CommandoBody(Clone)")));
            Assert.Contains("damage 55 to CommandoBody(Clone)", hits.Last());
            // Both slow buffs are gone once the blast has landed.
            Assert.Empty(player.activeBuffs);
        }

        [Fact]
        public void RepulsorBlastHurtsEnemiesAndHealsAlliesAroundItsImpact()
        {
            var s = new Session().Run("variant primary 1", "spawn", "enemy 0 10 20 500", "ally 4 10 20 10", "aim 0 10 20", "press primary");
            // Variant 1 fires one orb from (0, 10, 0) toward the aim point.
            Assert.Single(s.Matching("projectile RobUltronBasicOrbProjectile fired by RobUltronBody(Clone) from (0, 10, 0) damage 35.2 speed 250"));
            Assert.True(s.Game.Player.HasBuff(RoR2Content.Buffs.Slow50));
            s.Run("wait 1");
            Assert.Single(s.Matching("damage 35.2 to CommandoBody(Clone)"));
            // The ally sits 4 units from the impact and goes from 10 to 45.2 health, which is 10
            // plus 35.2, the same amount the enemy took as damage.
            Assert.Single(s.Matching("heal 35.2 to Drone2Body(Clone), health 45.2/150"));
            Assert.Contains(s.Lines, l => l.EndsWith("Weapon: FireOrb -> Idle"));
        }

        [Fact]
        public void NeutralizeFiresTheTazerAt70PercentAndSpendsOneOfThreeCharges()
        {
            var s = new Session().Run("variant secondary 1", "spawn", "enemy 0 10 20 500", "aim 0 10 20", "press secondary");
            var slot = s.Game.Player.skillLocator.secondary;
            // One press takes stock from 3 to 2.
            Assert.Equal(2, slot.stock);
            Assert.Single(s.Matching("object RobUltronZapChargeEffect(Clone)"));
            s.Run("wait 0.7");
            // The tazer projectile appears only 0.7 s after the press, not straight away.
            Assert.Single(s.Matching("projectile CaptainTazer fired"));
            s.Run("wait 0.8");
            Assert.Single(s.Matching("damage 3.3 to CommandoBody(Clone)"));
            // Three more presses: the first two spend stock 2 and then 1, and the third finds
            // stock 0 and does not run. That gives three executions in all and stock 0.
            s.Run("press secondary", "wait 1.1", "press secondary", "wait 1.1", "press secondary", "wait 1.1");
            Assert.Equal(3, s.Matching("skill IMPERATIVE: NEUTRALIZE executed").Count());
            Assert.Equal(0, slot.stock);
        }

        [Fact]
        public void ExterminateChargesThenFiresFiveHealingOrbs()
        {
            var s = new Session().Run("spawn", "enemy 0 10 30 2000", "ally 3 10 30 10", "aim 0 10 30", "press special", "wait 1.2");
            // 1.2 s in, no orb has launched yet, but stock has already dropped from 3 to 2, so the
            // charge is spent when the wind-up starts.
            Assert.Empty(s.Matching("projectile RobUltronOrbProjectile fired"));
            Assert.Equal(2, s.Game.Player.skillLocator.special.stock);
            s.Run("wait 1.8");
            Assert.Equal(5, s.Matching("projectile RobUltronOrbProjectile fired by RobUltronBody(Clone) from (0, 10, 0) damage 55 speed 150").Count());
            Assert.Equal(5, s.Matching("to CommandoBody(Clone)").Count());
            // The ally 3 units from the enemy is healed 27.5 per orb, half of each orb's 55
            // damage.
            Assert.Equal(5, s.Matching("heal 27.5 to Drone2Body(Clone)").Count());
        }

        [Fact]
        public void HoldingExterminateWithStockLeftChainsAnotherBarrage()
        {
            var s = new Session().Run("spawn", "enemy 0 10 30 2000", "aim 0 10 30", "hold special 4");
            // With stock left, a 4 s hold enters Barrage twice.
            Assert.Equal(2, s.Lines.Count(l => l.EndsWith("-> Barrage")));
        }

        [Fact]
        public void PulseCannonFiresOneOrbOfAllHeldChargesAndPushesTheBodyBack()
        {
            var s = new Session().Run("variant special 1", "spawn", "enemy 0 10 30 5000", "aim 0 10 30", "press special", "wait 1.3");
            var player = s.Game.Player;
            // All held charges go into one orb of 825 damage, 15 times the 55 of a single
            // Exterminate orb.
            Assert.Single(s.Matching("projectile RobUltronMegaOrbProjectile fired by RobUltronBody(Clone) from (0, 10, 0) damage 825 speed 200"));
            Assert.Equal(0, player.skillLocator.special.stock);
            // The aim points along +z, so the push-back leaves the body moving faster than 45
            // along -z.
            Assert.True(player.GetComponent<UnityEngine.Rigidbody>().velocity.z < -45f);
            s.Run("wait 1.7");
            Assert.Single(s.Matching("to CommandoBody(Clone)"));
        }
    }
}
