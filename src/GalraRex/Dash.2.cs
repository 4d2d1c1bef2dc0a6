/*
 * Performs a short burst dash. It picks a direction from movement input, or from the aim direction
 * when there is no input, then for 0.15 s overwrites the rigidbody velocity along it every tick.
 * On entry it grants brief invincibility and a 7-second speed buff on the server and a barrier
 * top-up on the authority. On exit it cuts the leftover velocity, and the virtual helpers let a
 * subclass change the buffs, effect or slowdown.
 */
using EntityStates;
using UnityEngine;
using RoR2;
using RoR2.Projectile;
using RoR2.UI;
using RoR2.Skills;
using UnityEngine.Playables;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using LegacyResourcesAPI = RoR2.LegacyResourcesAPI;
using Run = RoR2.Run;
using Inventory = RoR2.Inventory;
using ShopTerminalBehavior = RoR2.ShopTerminalBehavior;
using Ultron.GalraRex;

namespace Ultron.GalraRex
{
    public class Dash : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // Not divided by attack speed, unlike the attack states, so the dash always lasts
            // baseDuration.
            this.duration = this.baseDuration;
            if (base.inputBank.moveVector == Vector3.zero) this.slipVector = base.GetAimRay().direction;
            else this.slipVector = base.inputBank.moveVector;
            this.ApplyBuff();
            this.CreateDashEffect();
            base.PlayCrossfade("Dash", "Dash", 0.1f);
            Util.PlaySound("sfx_ultron_dash", base.gameObject);
            base.characterBody.TriggerJumpEventGlobally();
        }

        public virtual void ApplyBuff()
        {
            if (NetworkServer.active)
            {
                // Invincibility lasts exactly the dash length; the speed buff outlives it at 7 s.
                base.characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, this.duration);
                base.characterBody.AddTimedBuff(Plugin.ultronSpeedBuff, 7f);
            }
            // Adds a quarter of full barrier, e.g. 25 for a full barrier of 100.
            if (base.isAuthority) base.healthComponent.AddBarrierAuthority(0.25f * base.healthComponent.fullBarrier);
        }

        public virtual void CreateDashEffect()
        {
            float recoil = 3f;
            if (base.isAuthority) base.AddRecoil(-1f * recoil, -2f * recoil, -0.5f * recoil, 0.5f * recoil);
            EffectData effectData = new EffectData();
            effectData.rotation = Util.QuaternionSafeLookRotation(this.slipVector);
            effectData.origin = base.transform.position;
            EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/BoostJumpEffect"), effectData, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Velocity is replaced, not added: move speed 7 and fixedDeltaTime 0.02 give 7 × 300 ×
            // 0.02 = 42 along a unit-length slipVector.
            base.rigidbody.velocity = slipVector * moveSpeedStat * 300f * Time.fixedDeltaTime;
            if (base.isAuthority && base.fixedAge >= this.duration)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public virtual void DampenVelocity()
        {
            // Keeps 54% of the dash speed, e.g. 42 drops to about 22.7, so some momentum carries
            // out of the dash.
            base.rigidbody.velocity *= 0.54f;
        }

        public override void OnExit()
        {
            DampenVelocity();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only Death priority can interrupt, so nothing else cuts the dash short.
            return InterruptPriority.Death;
        }

        public float baseDuration = 0.15f;

        protected Vector3 slipVector = Vector3.zero;
        public float duration = 0.15f;
    }
}
