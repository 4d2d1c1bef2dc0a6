/*
 * Fires one projectile as soon as the state starts, then holds the body under a server-side slow
 * until the authority returns to the main state once the scaled duration has passed.
 */
using EntityStates;
using EntityStates.GolemMonster;
using R2API;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Ultron.GalraRex
{
    public class FireOrb : BaseSkillState
    {

        public float baseDuration = 0.75f;

        public float damageCoefficient = 2.2f;


        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: at attack speed 1.5 the duration is 0.5 s.
            duration = baseDuration / attackSpeedStat;

            if (NetworkServer.active) characterBody.AddBuff(RoR2Content.Buffs.Slow50);

            Fire();
        }

        public override void OnExit()
        {
            base.OnExit();
            // Removes the slow the server added on entry.
            if (NetworkServer.active) characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);
        }



        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        private void Fire()
        {
            // One crit roll decides both the sound and the projectile's crit flag.
            bool crit = RollCrit();

            if (crit) Util.PlaySound("sfx_ultron_fire_orb_crit", gameObject);
            else Util.PlaySound("sfx_ultron_fire_orb", gameObject);

            characterBody.AddSpreadBloom(4f);
            EffectManager.SimpleMuzzleFlash(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/MuzzleflashFMJ.prefab").WaitForCompletion(), gameObject, "Muzzle", false);
            PlayAnimation("Body", "FireOrb", "FireBeam.playbackRate", duration + 0.1f, 0f);

            if (isAuthority)
            {
                // recoilMult is 5 at attack speed 1 and shrinks as attack speed rises.
                float recoilMult = 5 / attackSpeedStat;
                AddRecoil(-0.4f * recoilMult, -0.8f * recoilMult, -0.3f * recoilMult, 0.3f * recoilMult);

                Ray aimRay = GetAimRay();

                Vector3 pos = aimRay.origin;

                // The projectile starts at the aim origin facing the aim direction, with 2.2 ×
                // damageStat, zero force, no target and a speed override of 150.
                ProjectileManager.instance.FireProjectile(Plugin.basicOrbProjectile, pos, Util.QuaternionSafeLookRotation(aimRay.direction), gameObject, damageStat * damageCoefficient, 0f, crit, DamageColorIndex.Default, null, 150f);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
