/*
 * Xunit tests for spawning, flight and the Flee dash. They read Rigidbody velocity, movement
 * speed, barrier, skill stock and jet scales after timed holds of jump, sprint and move input. The
 * values come back through the body's ModelLocator and ChildLocator.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FlightTests
    {
        /// <summary>
        /// Goes from body to model to ChildLocator; it returns null if that child name is not
        /// registered there.
        /// </summary>
        static Transform Part(CharacterBody body, string name) => body.GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>().FindChild(name);

        [Fact]
        public void SpawnsIntoMainStateThenJumpClimbsSprintDescendsAndMoveMoves()
        {
            var s = new Session().Run("spawn", "wait 2");
            var body = s.Game.Player;
            Assert.Contains(s.Lines, l => l.EndsWith("Body: SpawnTeleporterState -> MainState"));
            Assert.Contains("Body: MainState\n  Weapon: Idle", s.Status());
            // Base state is speed 14 and 50 of 50 health.
            Assert.Equal((14f, 50f, 50f), (body.moveSpeed, body.healthComponent.health, body.healthComponent.fullHealth));

            var rb = body.GetComponent<Rigidbody>();
            s.Run("hold jump 1");
            // Holding jump climbs at 10 times (1 + 0.2 per max jump); for example, with
            // maxJumpCount 1 that is 12.
            Assert.Equal(10f * (1f + 0.2f * body.maxJumpCount), rb.velocity.y, 3);
            s.Run("hold sprint 1");
            Assert.Equal(-12f, rb.velocity.y, 3);
            s.Run("hold jump sprint 1");
            // Jump and sprint held together cancel to zero vertical speed.
            Assert.Equal(0f, rb.velocity.y, 3);
            s.Run("move 0 0 1", "wait 1");
            Assert.Equal(14f, rb.velocity.z, 3);
            // After ordinary movement, the left jet is back at y scale 1.
            Assert.Equal(1f, Part(body, "JetL").localScale.y);
        }

        [Fact]
        public void FleeDashesAlongTheMoveInputAddsBarrierAndTheSpeedBuffThenCoolsDownFromItsEnd()
        {
            var s = new Session().Run("spawn", "move 1 0 0", "press utility", "wait 0.04");
            var body = s.Game.Player;
            var rb = body.GetComponent<Rigidbody>();
            // The dash speed is 14 × 300 × 0.02 minus 50 × 0.02, which is 84 − 1 = 83 along +x,
            // the move direction.
            Assert.Equal(14f * 300f * 0.02f - 50f * 0.02f, rb.velocity.x, 3);
            // The barrier of 12.5 is a quarter of the 50 full health, and speed 19 is the base 14
            // plus 5 from the buff.
            Assert.Equal(12.5f, body.healthComponent.barrier);
            Assert.Equal(19f, body.moveSpeed);
            Assert.True(body.isSprinting);
            Assert.Equal(5f, Part(body, "JetR").localScale.y);
            Assert.Single(s.Matching("sound sfx_ultron_dash"));

            s.Run("wait 0.2");
            Assert.Contains(s.Lines, l => l.EndsWith("Body: Dash -> MainState"));
            s.Run("press utility", "wait 6.8");
            // The second press finds no stock, so only one Dash is ever entered, and the speed
            // buff wears off within about 7 s.
            Assert.Single(s.Matching("-> Dash"));
            Assert.False(body.HasBuff(Ultron.Plugin.ultronSpeedBuff));
            Assert.Equal(14f, body.moveSpeed);

            s.Run("wait 5");
            // Stock is still 0 at 12.04 s after the press and back at 1 by 12.24 s.
            Assert.Equal(0, body.skillLocator.utility.stock);
            s.Run("wait 0.2");
            Assert.Equal(1, body.skillLocator.utility.stock);
        }

        [Fact]
        public void FleeWithoutMoveInputDashesAlongTheAim()
        {
            var s = new Session().Run("spawn", "aim 0 10 -20", "press utility", "wait 0.1");
            var v = s.Game.Player.GetComponent<Rigidbody>().velocity;
            // With no move input, the dash follows the aim along -z with almost no sideways speed.
            Assert.True(v.z < -50f && Mathf.Abs(v.x) < 0.01f);
        }
    }
}
