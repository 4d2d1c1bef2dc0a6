/*
 * Fires one large orb on entry, with damage multiplied by the charges field set by whoever created
 * the state. After an attack-speed-scaled duration, the authority returns to the main state.
 * Entering spends all remaining special stock, slows the body with Slow50 for the state's lifetime
 * and, on the authority, pushes the body backwards along the aim ray.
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
    public class Bomba : EntityStates.BaseSkillState
    {
		public int charges = 1;

		public float baseDuration = 1.5f;

		public float baseDamageCoefficient = 25f;

		private float duration;

 
		public override void OnEnter()
		{
			base.OnEnter();
			duration = this.baseDuration / base.attackSpeedStat;

			// All stock is consumed here whatever charges says, so the caller has to read the
			// stock into charges before this state starts.
			base.skillLocator.special.DeductStock(base.skillLocator.special.stock);

			if (NetworkServer.active)
				base.characterBody.AddBuff(RoR2Content.Buffs.Slow50);

			Fire();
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


			if (base.isAuthority)
				if (base.fixedAge >= duration)
				{
					outer.SetNextStateToMain();
				}
        }
        
        private void Fire()
        {
			bool isCrit = base.RollCrit();

			Util.PlaySound("sfx_ultron_fire_orb_crit", base.gameObject);

			Util.PlaySound("sfx_ultron_fire_orb_crit", base.gameObject);

			Util.PlaySound("sfx_ultron_fire_orb_crit", base.gameObject);

			base.characterBody.AddSpreadBloom(8f);

			EffectManager.SimpleMuzzleFlash(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarGolem/MuzzleflashLunarGolemTwinShot.prefab").WaitForCompletion(), base.gameObject, "Muzzle", false);

			base.PlayAnimation("Body", "FireBomba", "FireBeam.playbackRate", duration + 0.5f, 0f);

			if (base.isAuthority)
            {
				float speedMod = 8 / base.attackSpeedStat;
				base.AddRecoil(-0.4f * speedMod, -0.8f * speedMod, -0.3f * speedMod, 0.3f * speedMod);

				Ray aimRay = base.GetAimRay();
				// The kick is 50 units of velocity opposite the aim direction, added to whatever
				// velocity the body already has.
				base.rigidbody.velocity += aimRay.direction * -50;

				// With charges 3 and damageStat 12, damage is 12 × 25 × 3 = 900. Charges of 0
				// gives zero damage. The projectile uses no force and a speed override of 200.
				ProjectileManager.instance.FireProjectile(Plugin.megaOrbProjectile, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, this.damageStat * (this.baseDamageCoefficient * charges), 0f, isCrit, DamageColorIndex.Default, null, 200f);
			}
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
			// Only states at Frozen priority or above can interrupt this one, for its full
			// duration.
			return InterruptPriority.Frozen;
		}
    }
}
