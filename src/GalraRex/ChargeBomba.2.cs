/*
 * Charges up before Bomba: plays the power-up sounds and the charge animation and slows the
 * character on the server. After an attack-speed-scaled wait, the authority switches to Bomba,
 * which fires the shot.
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
    public class ChargeBomba : BaseSkillState
    {
        public static float baseDuration = 2f;

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // The wait reads EnterBarrage.baseDuration, so it matches the barrage wind-up: 1.25 s
            // at 1x attack speed, 0.625 s at 2x.
            this.duration = EnterBarrage.baseDuration / this.attackSpeedStat;
            Util.PlayAttackSpeedSound("sfx_ultron_powerup", base.gameObject, this.attackSpeedStat);
            Util.PlaySound("sfx_ultron_ult_prep", base.gameObject);
            this.PlayAnimation("Body", "ChargeBarrage", "FireBeam.playbackRate", this.duration, 0f);
            if (NetworkServer.active) base.characterBody.AddBuff(RoR2Content.Buffs.Slow50);
        }

        public override void OnExit()
        {
            base.OnExit();
            // Paired with the server-only AddBuff in OnEnter, so the Slow50 stack is removed
            // whether the charge completes or is interrupted.
            if (NetworkServer.active) base.characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextState(new Bomba());
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Skills of PrioritySkill or higher can cut the charge short before Bomba is reached.
            return InterruptPriority.PrioritySkill;
        }
    }
}
