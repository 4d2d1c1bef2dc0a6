/*
 * Wind-up for Barrage: scales its duration by attack speed, plays the power-up and prep sounds and
 * the charge animation, and keeps Slow50 on the body while active. When time is up, the authority
 * switches to Barrage, whose OnEnter fires its first orb at once.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Ultron.GalraRex
{
    public class EnterBarrage : EntityStates.BaseSkillState
    {
		private float duration;

		/// <summary>
		/// This static value is also read by ChargeBomba, so changing it changes both wind-ups.
		/// </summary>
		public static float baseDuration = 1.25f;
 
		public override void OnEnter()
		{
			base.OnEnter();
			duration = baseDuration / base.attackSpeedStat;

			Util.PlayAttackSpeedSound("sfx_ultron_powerup", base.gameObject, base.attackSpeedStat);

			Util.PlaySound("sfx_ultron_ult_prep", base.gameObject);

			base.PlayAnimation("Body", "ChargeBarrage", "FireBeam.playbackRate", duration, 0f);

			if (NetworkServer.active)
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
			if (base.fixedAge >= duration && base.isAuthority)
            {
				outer.SetNextState(new Barrage());
			}
        }
        

        public override InterruptPriority GetMinimumInterruptPriority()
        {
			return InterruptPriority.PrioritySkill;
        }
    }
}
