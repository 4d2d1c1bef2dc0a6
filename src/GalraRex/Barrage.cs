/*
 * Fires five orb projectiles over one attack-speed-scaled cycle: one on entry, then four more at
 * 15, 30, 45 and 60 percent of the duration. Each of the four has its own flag, so it fires once
 * even though FixedUpdate keeps checking the time. The body carries Slow50 for the whole state:
 * the server adds it in OnEnter and removes it in OnExit. Once the duration has passed, holding
 * the special input with stock left spends one stock and starts a fresh Barrage. Otherwise, half a
 * second after the duration, the state plays the reload sound and returns to the main state.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Ultron.GalraRex
{
    public class Barrage : EntityStates.BaseSkillState
    {
		public float baseDuration = 1f;

		public float damageCoefficient = 5f;

		private float duration;

		private bool fired1;
		private bool fired2;
		private bool fired3;
		private bool fired4;
 
		public override void OnEnter()
		{
			base.OnEnter();
			// With baseDuration 1 and attack speed 2, duration is 0.5, so the four timed orbs fire
			// at 0.075, 0.15, 0.225 and 0.3 seconds.
			duration = this.baseDuration / base.attackSpeedStat;
			FireOrb();

			if(NetworkServer.active)
				base.characterBody.AddBuff(RoR2Content.Buffs.Slow50);
		}

		public override void OnExit()
        {
            base.OnExit();
            if (NetworkServer.active)
                base.characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);
        }
        

        public override void FixedUpdate()
		{
			base.FixedUpdate();

			if (base.fixedAge >= 0.15f * duration && !fired1)
			{
				fired1 = true;
				FireOrb();
            }

            if (base.fixedAge >= 0.30 * duration && !fired2)
            {
				fired2 = true;
				FireOrb();
			}

            if (base.fixedAge >= 0.45f * duration && !fired3)
            {
                fired3 = true;
                FireOrb();
            }

            if (base.fixedAge >= 0.60 * duration && !fired4)
            {
                fired4 = true;
                FireOrb();
            }

            // The chain check comes before the exit timer, so the window to chain runs from
            // duration to duration plus 0.5 seconds. The new instance starts with all fire flags
            // false.
            if (base.fixedAge >= duration && base.isAuthority && base.inputBank.skill4.down && base.skillLocator.special.stock > 0)
            {
				base.skillLocator.special.DeductStock(1);

				outer.SetNextState(new Barrage());
				return;
            }

			if (base.fixedAge >= 0.5f + duration)
			{
				Util.PlaySound("sfx_ultron_reload", base.gameObject);
				if (base.isAuthority)
					outer.SetNextStateToMain();
			}
        }
        
        private void FireOrb()
        {
			Util.PlaySound("sfx_ultron_ult_fire", base.gameObject);

			base.PlayAnimation("Body", "FireBarrage", "FireBeam.playbackRate", 2f, 0f);

			base.characterBody.AddSpreadBloom(4f);
			EffectManager.SimpleMuzzleFlash(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/MuzzleflashSmokeRing.prefab").WaitForCompletion(), base.gameObject, "CannonMuzzle", false);

			if(base.isAuthority)
            {
				// Recoil shrinks as attack speed grows: speedMod is 5 at attack speed 1 and 2.5 at
				// attack speed 2.
				float speedMod = 5 / base.attackSpeedStat;
				base.AddRecoil(-0.4f * speedMod, -0.8f * speedMod, -0.3f * speedMod, 0.3f * speedMod);

				Ray aimRay = base.GetAimRay();
				// Damage is damageStat times damageCoefficient, so 5 times base damage by default.
				// The projectile uses force 500 and a speed override of 150, and only the
				// authority spawns it.
				ProjectileManager.instance.FireProjectile(Plugin.ultOrbProjectile, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, this.damageStat * this.damageCoefficient, 500f, base.RollCrit(), DamageColorIndex.Default, null, 150f);
			}
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
			// Before the duration ends, only PrioritySkill or higher can interrupt. After that,
			// anything can, which is what lets Barrage chain into itself.
			if (base.fixedAge >= this.duration)
				return InterruptPriority.Any;
            return InterruptPriority.PrioritySkill;
        }
    }
}
