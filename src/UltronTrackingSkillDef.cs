/*
 * A skill definition that can only be used while the body's tracker has a target. When the skill
 * is assigned to a slot, per-slot instance data caches the UltronTracker found on that slot's
 * object. CanExecute and IsReady each require the tracker to report a target, on top of the base
 * checks.
 */
using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using JetBrains.Annotations;

namespace Ultron
{
    public class UltronTrackingSkillDef : SkillDef
    {
		protected class InstanceData : BaseSkillInstanceData
        {
			public UltronTracker tracker;
        }

		public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
			return new InstanceData
			{
				tracker = skillSlot.GetComponent<UltronTracker>()
			};
        }
		private static bool HasTarget([NotNull] GenericSkill skillSlot)
        {
			// Returns false when there is no instance data, no tracker or no current target. A
			// HurtBox that is null or destroyed converts to false.
			return ((InstanceData)skillSlot.skillInstanceData)?.tracker?.GetTrackingTarget();
        }

		public override bool CanExecute([NotNull] GenericSkill skillSlot)
        {
			return HasTarget(skillSlot) && base.CanExecute(skillSlot);
        }

		public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
			return base.IsReady(skillSlot) && HasTarget(skillSlot);
        }
    }

}
