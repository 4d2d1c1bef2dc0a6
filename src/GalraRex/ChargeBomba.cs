/*
 * Wind-up for Bomba: plays the power-up and prep sounds and the charge animation, and slows the
 * body on the server. When the duration ends, the authority switches to Bomba with charges set to
 * the special slot's current stock.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Ultron.GalraRex
{
    public class ChargeBomba : EntityStates.BaseSkillState
    {
		private float duration;

		public static float baseDuration = 2f;
 
		public override void OnEnter()
		{
			base.OnEnter();
			// The duration comes from EnterBarrage.baseDuration (1.25), not from this class's own
			// field, so at attack speed 1 the wind-up lasts 1.25 seconds.
			duration = EnterBarrage.baseDuration / base.attackSpeedStat;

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
				// Stock is captured here because Bomba's OnEnter deducts all of it; reading it any
				// later would give zero.
				outer.SetNextState(new Bomba()
				{
					charges = base.skillLocator.special.stock
				});
			}
        }
        

        public override InterruptPriority GetMinimumInterruptPriority()
        {
			return InterruptPriority.PrioritySkill;
        }
    }
}
