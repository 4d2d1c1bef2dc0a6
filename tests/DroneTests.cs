/*
 * Xunit tests for the secondary drone, its targeting reticle, the skins and the small sound and
 * animation components. A drone is sent only at a tracked target: it pulses shocks on an enemy, or
 * heals and barrier on allies, then bursts. Some tests build components by hand and check the log
 * after a short wait, without going through the skills.
 */
using System.Linq;
using Host;
using RoR2;
using RoR2.Projectile;
using Ultron;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DroneTests
    {
        /// <summary>
        /// Returns null when no live object has this exact name; callers test the result with
        /// Unity's bool conversion.
        /// </summary>
        static GameObject Live(string name) => World.Live.FirstOrDefault(g => g.name == name);

        [Fact]
        public void TheReticleShowsShockOverAnEnemyHealOverAnAllyAndNothingWithoutTarget()
        {
            var s = new Session().Run("spawn", "enemy 0 10 20", "ally 20 10 0 10", "aim 0 10 20", "wait 0.2");
            // Status names the tracked body and the reticle style: shock over an enemy, heal over
            // an ally.
            Assert.Contains("tracked: CommandoBody(Clone), shock style", s.Status());
            s.Run("aim 20 10 0", "wait 0.2");
            Assert.Contains("tracked: Drone2Body(Clone), heal style", s.Status());
            s.Run("aim 0 10 -20", "wait 0.2");
            // Aiming at empty space clears the target and hides the reticle.
            Assert.Contains("tracked: none, no reticle", s.Status());
        }

        [Fact]
        public void TheReticleHidesWithoutSecondaryStock()
        {
            var s = new Session().Run("spawn", "enemy 0 10 20", "aim 0 10 20", "wait 0.2");
            // Setting stock to 0 by hand is enough to hide the reticle on the next update.
            s.Game.Player.skillLocator.secondary.stock = 0;
            s.Run("wait 0.1");
            Assert.Contains("no reticle", s.Status());
        }

        [Fact]
        public void PatchSendsADroneThatShocksTheEnemyEachSecondThenBursts()
        {
            // The 0.2 s wait lets the tracker find the enemy before the press, since Patch needs a
            // tracked target.
            var s = new Session().Run("spawn", "enemy 0 10 20 500", "aim 0 10 20", "wait 0.2", "press secondary", "wait 0.1");
            var drone = Live("RobUltronHelperDrone(Clone)");
            // The drone starts at under 0.2 scale and 14 units high.
            Assert.True(drone.transform.localScale.x < 0.2f);
            Assert.Equal(14f, drone.transform.position.y, 3);
            s.Run("wait 1.5");
            // After 1.5 s the drone sits 3 units above the enemy at (0, 10, 20).
            Assert.Equal(new Vector3(0f, 13f, 20f), drone.transform.position);
            s.Run("wait 6.4");
            // Five 11-damage shocks come in 8 s, each fired as its own damage projectile.
            Assert.Equal(5, s.Matching("damage 11 to CommandoBody(Clone) from RobUltronBody(Clone) [Shock5s]").Count());
            Assert.Equal(5, s.Matching("projectile RobUltronDroneDamageProjectile fired").Count());
            // The final burst deals 33, three times a shock, and adds a 1 s stun.
            Assert.Single(s.Matching("damage 33 to CommandoBody(Clone) from RobUltronBody(Clone) [Stun1s]"));
            Assert.Single(s.Matching("effect OmniExplosionVFXCommandoGrenade"));
            // Unity's overloaded bool is false once the drone object has been destroyed.
            Assert.False(drone);
            // Stock is still 0 about 8 s after the press and is back to 1 after 3.3 s more.
            Assert.Equal(0, s.Game.Player.skillLocator.secondary.stock);
            s.Run("wait 3.3");
            Assert.Equal(1, s.Game.Player.skillLocator.secondary.stock);
        }

        [Fact]
        public void PatchOnAnAllyHealsAndShieldsAlliesNearTheDroneAndTriplesAtTheEnd()
        {
            var s = new Session().Run("spawn", "ally 0 10 20 10", "ally 0 10 45 10", "aim 0 10 20", "wait 0.2", "press secondary", "wait 8");
            // Both allies share the name Drone2Body(Clone), so the count of ten 7.5 heals can
            // include either of them.
            Assert.Equal(10, s.Matching("heal 7.5 to Drone2Body(Clone)").Count());
            Assert.Equal(5, s.Matching("projectile RobUltronDroneHealProjectile fired").Count());
            // The final heal and barrier of 22.5 are three times a pulse's 7.5.
            Assert.Single(s.Matching("heal 22.5 to Drone2Body(Clone)"));
            Assert.Single(s.Matching("barrier +22.5 to Drone2Body(Clone)"));
        }

        [Fact]
        public void PatchWithoutATrackedTargetDoesNothing()
        {
            var s = new Session().Run("spawn", "press secondary", "wait 0.1");
            // With no aim, nothing is tracked, so the press neither runs the skill nor spends its
            // one stock.
            Assert.Empty(s.Matching("IMPERATIVE: PATCH executed"));
            Assert.Equal(1, s.Game.Player.skillLocator.secondary.stock);
        }

        [Fact]
        public void AnEncephaloRayBlastOnADronesTargetMakesThatDronePulse()
        {
            var s = new Session().Run("spawn", "enemy 0 10 20 500", "aim 0 10 20", "wait 0.2", "press secondary", "wait 2.4");
            // The test counts shock pulses so far, so that only the extra pulse caused by the
            // blast is measured below.
            int pulses = s.Matching("[Shock5s]").Count();
            s.Run("press primary", "wait 0.56");
            // Within 0.56 s of firing the ray, the blast on the drone's target adds exactly one
            // pulse.
            Assert.Equal(pulses + 1, s.Matching("[Shock5s]").Count());
        }

        [Fact]
        public void SkinsChangeTheModelTheOrbGhostsAndTheDrone()
        {
            // Each tuple is a skin index with the mesh, the orb ghost and the drone prefab it
            // should use.
            foreach (var (skin, mesh, ghost, drone) in new[] { (0, "meshHELP", "RobUltronBasicOrbProjectileGhost", "RobUltronHelperDrone"), (1, "meshJellyfish", "VagrantCannonGhost", "RobJellyDrone"), (2, "meshWisp", "WispCannonGhost", "RobWispDrone"), (3, "meshUltron", "RobUltronBasicOrbProjectileGhost", "RobUltronDrone") })
            {
                // Firing the orb and then Patch makes both the orb ghost and the drone spawn for
                // this skin.
                var s = new Session().Run($"skin {skin}", "variant primary 1", "spawn", "enemy 0 10 20 500", "aim 0 10 20", "press primary", "wait 0.7", "press secondary", "wait 0.1");
                Assert.Contains($" {mesh};", s.Status());
                Assert.Single(s.Matching($"ghost {ghost}"));
                Assert.True(Live(drone + "(Clone)"));
            }
            var jelly = new Session().Run("skin 1", "spawn");
            // The jellyfish skin hides the three jets at y scale 1 and the pointer, and shows the
            // tentacles.
            Assert.Contains("model: matJellyfish meshJellyfish; JetL:hidden(y 1) JetR:hidden(y 1) JetCenter:hidden(y 1) Tentacles:shown Pointer:hidden", jelly.Status());
        }

        [Fact]
        public void TheCrosshairsInnerCircleTurnsAndHidesWhileSlowed()
        {
            var s = new Session().Run("spawn", "wait 1");
            // After 1 s the inner circle has turned to angle 100; it hides while the primary's
            // slow is on and shows again once the slow ends.
            Assert.Contains("crosshair inner circle: angle 100, shown", s.Status());
            s.Run("press primary", "wait 0.1");
            Assert.Contains(", hidden", s.Status());
            s.Run("wait 1");
            Assert.Contains(", shown", s.Status());
        }

        [Fact]
        public void DroneHealOnALiveProjectileHealsAndShieldsAlliesInRangeOnce()
        {
            var s = new Session().Run("spawn", "ally 0 10 20 10", "ally 0 10 60 10");
            // The heal projectile is built by hand at the player's position and tagged with the
            // Player team, and DroneHeal is added to it, so no skill input is needed.
            var zone = Object.Instantiate(Plugin.droneHealProjectile, new Vector3(0f, 10f, 0f), Quaternion.identity);
            zone.GetComponent<TeamFilter>().teamIndex = TeamIndex.Player;
            zone.AddComponent<DroneHeal>();
            s.Run("wait 1");
            // Only the ally at z 20 is healed, from 10 to 17.5; the one at z 60 gets no heal.
            Assert.Single(s.Matching("heal 7.5 to Drone2Body(Clone), health 17.5/150"));
            Assert.Single(s.Matching("barrier +2.5 to RobUltronBody(Clone)"));
            // Exactly two barrier lines: 2.5 on the player and one more.
            Assert.Equal(2, s.Matching("barrier +").Count());
        }

        [Fact]
        public void PlaySoundOnEnableStopsItsPlayWhenDisabledOrDestroyed()
        {
            var s = new Session();
            var sound = new GameObject("speaker").AddComponent<PlaySoundOnEnable>();
            sound.Play("sfx_test");
            Assert.Single(s.Matching("sound sfx_test on speaker"));
            // Disabling and then destroying the component stops the sound once, not twice.
            sound.enabled = false;
            Object.Destroy(sound.gameObject);
            s.Run("wait 0.02");
            Assert.Single(s.Matching("sound stopped"));

            var other = new GameObject("speaker2").AddComponent<PlaySoundOnEnable>();
            other.Play("sfx_other");
            // Destroying an object whose component is still enabled stops the sound as well,
            // bringing the total to two.
            Object.Destroy(other.gameObject);
            s.Run("wait 0.02");
            Assert.Equal(2, s.Matching("sound stopped").Count());
        }

        [Fact]
        public void UltronAnimationEventsPlaysTheNamedSoundOnItsObject()
        {
            var s = new Session().Run("spawn");
            // The sound plays on the model object that holds the component, not on the body root.
            s.Game.Player.GetComponentInChildren<UltronAnimationEvents>().PlaySound("sfx_ultron_step");
            Assert.Single(s.Matching("sound sfx_ultron_step on mdlUltron(Clone)"));
        }
    }
}
