/*
 * A short burst of movement: on entry it picks a direction from the move input, or from the aim if
 * there is no input. For 0.15 seconds it then overwrites the rigidbody velocity every tick. On
 * entry the server grants invincibility for the dash length and a 7 second speed buff, and the
 * authority adds a barrier of a quarter of full barrier, applies recoil and spawns a jump effect.
 * On exit, velocity is scaled down so the body does not keep full dash speed. The buff, effect and
 * damping steps are virtual, so subclasses can replace them.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Ultron.GalraRex
{
	public class Dash : MainState
	{
		public float baseDuration = 0.15f;

		protected Vector3 slipVector = Vector3.zero;

		public float duration = 0.15f;

		public override void OnEnter()
		{
			base.OnEnter();

			duration = this.baseDuration;
			// When standing still, the dash follows the aim direction, so it can go up or down.
			if (base.inputBank.moveVector == Vector3.zero)
				slipVector = base.GetAimRay().direction;
			else
				slipVector = base.inputBank.moveVector;

			ApplyBuff();
			CreateDashEffect();
			base.PlayCrossfade("Dash", "Dash", 0.1f);
			Util.PlaySound("sfx_ultron_dash", base.gameObject);
			base.characterBody.TriggerJumpEventGlobally();
		}

		public virtual void ApplyBuff()
        {
			if (NetworkServer.active)
			{
				base.characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, duration);
				base.characterBody.AddTimedBuff(Plugin.ultronSpeedBuff, 7f);
			}

			if (base.isAuthority)
				base.healthComponent.AddBarrierAuthority(0.25f * base.healthComponent.fullBarrier);

		}
		public virtual void CreateDashEffect()
        {
			float modifier = 3f;
			if (base.isAuthority)
				base.AddRecoil(-1f * modifier, -2f * modifier, -0.5f * modifier, 0.5f * modifier);

			EffectData effectData = new EffectData();
			effectData.rotation = Util.QuaternionSafeLookRotation(slipVector);
			effectData.origin = base.transform.position;
			EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/BoostJumpEffect"), effectData, false);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			// The speed is moveSpeedStat × 300 × fixedDeltaTime, times slipVector's length. For
			// example, move speed 7 at a fixed step of 0.02 gives 42 units per second.
			base.rigidbody.velocity = slipVector * moveSpeedStat * 300f * Time.fixedDeltaTime;

			if (base.isAuthority)
            {
				if(base.fixedAge >= duration)
					outer.SetNextStateToMain();
			}
		}

		public virtual void DampenVelocity()
        {
			base.rigidbody.velocity *= 0.54f;
		}

		public override void OnExit()
		{
			// Damping runs before base.OnExit and leaves 54 percent of the dash velocity.
			DampenVelocity();
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			// Only death can interrupt the dash.
			return InterruptPriority.Death;
		}
	}
}
