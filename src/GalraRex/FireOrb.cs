/*
 * Fires one orb projectile as soon as the state starts, then holds the state for 0.6 s divided by
 * attack speed before returning to the main state. The server applies Slow50 on entry and removes
 * it on exit. Only the authority applies recoil and spawns the projectile, while the sound, muzzle
 * flash, bloom and animation play on every instance.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using R2API;
using EntityStates.Commando;

namespace Ultron.GalraRex
{
    public class FireOrb : BaseSkillState
    {
        public float baseDuration = 0.6f;
        public float damageCoefficient = 3.2f;

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();

            this.duration = this.baseDuration / base.attackSpeedStat;

            if(NetworkServer.active) base.characterBody.AddBuff(RoR2Content.Buffs.Slow50);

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

            if (this.isAuthority && base.fixedAge >= this.duration)
            {
                this.outer.SetNextStateToMain();
            }
        }

        private void Fire()
        {
            // Crit is rolled once, so the chosen sound matches the projectile's crit flag.
            bool crit = base.RollCrit();
            if (crit) Util.PlaySound("sfx_ultron_fire_orb_crit", this.gameObject);
            else Util.PlaySound("sfx_ultron_fire_orb", this.gameObject);

            base.characterBody.AddSpreadBloom(4f);

            EffectManager.SimpleMuzzleFlash(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/MuzzleflashFMJ.prefab").WaitForCompletion(), base.gameObject, "Muzzle", false);

            base.PlayAnimation("Body", "FireOrb", "FireBeam.playbackRate", this.duration + 0.1f);

            if (base.isAuthority)
            {
                // Recoil is divided by attack speed: five times the base values at 1, 2.5 times at
                // 2.
                float recoilMult = 5f / (attackSpeedStat);
                base.AddRecoil(-0.4f * recoilMult, -0.8f * recoilMult, -0.3f * recoilMult, 0.3f * recoilMult);

                Ray aimRay = base.GetAimRay();
                // Projectile damage is 3.2 × damageStat with zero force, aimed along the current
                // aim ray.
                ProjectileManager.instance.FireProjectile(Plugin.basicOrbProjectile, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, damageStat * this.damageCoefficient, 0f, crit, DamageColorIndex.Default, null, 250f);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
