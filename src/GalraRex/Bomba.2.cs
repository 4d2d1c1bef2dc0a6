/*
 * Releases the charged mega orb once on entry: a single high-damage projectile, a backward shove
 * on the shooter, and a Slow50 debuff that lasts until the state ends. It is entered from
 * ChargeBomba and returns to the main state after its attack-speed-scaled duration, a switch that
 * only the authority makes.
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
    public class Bomba : BaseSkillState
    {
        public float baseDuration = 1.5f;
        public float damageCoefficient = 40f;

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // E.g. 1.5 s at 1x attack speed, 0.75 s at 2x; Fire runs after this is set because the
            // animation length passed there depends on it.
            this.duration = this.baseDuration / this.attackSpeedStat;
            if (NetworkServer.active) base.characterBody.AddBuff(RoR2Content.Buffs.Slow50);
            this.Fire();
        }

        public override void OnExit()
        {
            base.OnExit();
            if (NetworkServer.active) base.characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (base.isAuthority && base.fixedAge >= this.duration)
            {
                this.outer.SetNextStateToMain();
            }
        }

        private void Fire()
        {
            // Crit is rolled before the authority check, but only the authority's roll reaches the
            // projectile.
            bool crit = base.RollCrit();

            Util.PlaySound("sfx_ultron_fire_orb_crit", base.gameObject);
            Util.PlaySound("sfx_ultron_fire_orb_crit", base.gameObject);
            Util.PlaySound("sfx_ultron_fire_orb_crit", base.gameObject);

            var muzzleFlashEffect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarGolem/MuzzleflashLunarGolemTwinShot.prefab").WaitForCompletion();

            base.characterBody.AddSpreadBloom(8f);

            EffectManager.SimpleMuzzleFlash(muzzleFlashEffect, base.gameObject, "Muzzle", false);

            this.PlayAnimation("Body", "FireBomba", "FireBeam.playbackRate", this.duration + 0.5f, 0f);

            if (base.isAuthority)
            {
                float recoilAmplitude = 8f / this.attackSpeedStat;
                this.AddRecoil(-0.4f * recoilAmplitude, -0.8f * recoilAmplitude, -0.3f * recoilAmplitude, 0.3f * recoilAmplitude);
                Ray aimRay = base.GetAimRay();

                // Pushes the shooter 50 units per second opposite the aim direction, added on top
                // of its current velocity.
                base.rigidbody.velocity += aimRay.direction * -50f;

                // Damage is damageStat times 40 by default, with no knockback force and projectile
                // speed overridden to 200.
                ProjectileManager.instance.FireProjectile(Plugin.megaOrbProjectile, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, this.damageStat * this.damageCoefficient, 0f, crit, DamageColorIndex.Default, null, 200f);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only Frozen or higher priorities can interrupt, so ordinary skills cannot cancel the
            // shot's recovery.
            return InterruptPriority.Frozen;
        }
    }
}
