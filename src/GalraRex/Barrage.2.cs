/*
 * Fires the ultimate's volley: five orb projectiles spread over the first 60% of an
 * attack-speed-scaled window, with the character slowed throughout. It is entered from
 * EnterBarrage. Once the window ends, the authority can chain straight into a fresh Barrage by
 * holding the special key while special stock remains, spending one stock. Otherwise the state
 * lingers half a second, plays the reload sound and returns to the main state.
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
    public class Barrage : BaseSkillState
    {
        /// <summary>
        /// Window length, e.g. 1 / 2 attack speed = 0.5 s; the shot times and both exit checks
        /// below are measured against it.
        /// </summary>
        private float duration;
        /// <summary>
        /// One flag per delayed shot, so each fires only once even though FixedUpdate keeps passing
        /// its threshold every tick afterwards.
        /// </summary>
        private bool fired1;
        private bool fired2;
        private bool fired3;
        private bool fired4;

        public override void OnEnter()
        {
            base.OnEnter();
            this.duration = this.baseDuration / this.attackSpeedStat;
            this.FireOrb();
            // Slow50 is added only on the server and removed in OnExit, so when Barrage chains
            // into itself the old stack is removed before the new one is added.
            if (NetworkServer.active) base.characterBody.AddBuff(RoR2Content.Buffs.Slow50);
        }

        public override void OnExit()
        {
            base.OnExit();
            if (NetworkServer.active) base.characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // With duration 0.5 the four delayed shots land at 0.075, 0.15, 0.225 and 0.3 s,
            // following the first shot fired in OnEnter.
            if (this.fixedAge >= 0.15f * this.duration && !this.fired1)
            {
                this.fired1 = true;
                this.FireOrb();
            }

            if (this.fixedAge >= 0.3 * this.duration && !this.fired2)
            {
                this.fired2 = true;
                this.FireOrb();
            }

            if (this.fixedAge >= 0.45f * this.duration && !this.fired3)
            {
                this.fired3 = true;
                this.FireOrb();
            }

            if (this.fixedAge >= 0.6 * this.duration && !this.fired4)
            {
                this.fired4 = true;
                this.FireOrb();
            }

            // Chaining is decided only by the authority; the return stops the exit branch below
            // from also running in the same tick.
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                if (base.inputBank.skill4.down && base.skillLocator.special.stock > 0)
                {
                    base.skillLocator.special.DeductStock(1);
                    this.outer.SetNextState(new Barrage());
                    return;
                }
            }
            // The 0.5 s tail is added unscaled, so it stays half a second at any attack speed.
            if (this.fixedAge >= 0.5f + this.duration)
            {
                Util.PlaySound("sfx_ultron_reload", base.gameObject);
                if (base.isAuthority) this.outer.SetNextStateToMain();
            }
                
        }

        /// <summary>
        /// Sound, animation, bloom and muzzle flash run on every machine; recoil and the projectile
        /// run only on the authority, which rolls crit separately for each orb.
        /// </summary>
        private void FireOrb()
        {
            Util.PlaySound("sfx_ultron_ult_fire", base.gameObject);
            base.PlayAnimation("Body", "FireBarrage", "FireBeam.playbackRate", 2f, 0f);

            var muzzleFlashEffect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/MuzzleflashSmokeRing.prefab").WaitForCompletion();

            base.characterBody.AddSpreadBloom(4f);

            EffectManager.SimpleMuzzleFlash(muzzleFlashEffect, base.gameObject, "Muzzle", false);

            if (base.isAuthority)
            {
                // Recoil shrinks as attack speed grows: amplitude 5 at 1x, 2.5 at 2x.
                float recoilAmplitude = 5f / this.attackSpeedStat;
                this.AddRecoil(-0.4f * recoilAmplitude, -0.8f * recoilAmplitude, -0.3f * recoilAmplitude, 0.3f * recoilAmplitude);
                Ray aimRay = base.GetAimRay();

                // Damage is damageStat times damageCoefficient (6 by default), with force 500 and
                // projectile speed overridden to 150.
                ProjectileManager.instance.FireProjectile(Plugin.ultOrbProjectile, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, this.damageStat * this.damageCoefficient, 500f, base.RollCrit(), DamageColorIndex.Default, null, 150f);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // After the window any state may interrupt, so other skills can cancel the half-second
            // tail.
            if (fixedAge >= this.duration) return InterruptPriority.Any;
            return InterruptPriority.PrioritySkill;
        }

        public float baseDuration = 1f;
        public float damageCoefficient = 6f;
    }
}
