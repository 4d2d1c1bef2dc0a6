/*
 * Turns a SkillDefInfo into a registered SkillDef. The public creators only choose the SkillDef
 * type. One generic method creates the ScriptableObject, copies every field across and adds it to
 * ContentAddition before returning it. So any def made here is already registered by the time the
 * caller puts it into a skill family.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace Ultron.Modules
{
    /// <summary>
    /// Builds skill defs from SkillDefInfo and registers each with the content pack.
    /// </summary>
    internal static class Skills
    {
        /// <summary>
        /// The name token is passed twice, so skillName and skillNameToken come out equal.
        /// </summary>
        public static SkillDef CreatePrimarySkillDef(SerializableEntityStateType state, string stateMachine, string skillNameToken, string skillDescriptionToken, Sprite skillIcon, bool agile)
        {
            return CreateSkillDef(new SkillDefInfo(skillNameToken, skillNameToken, skillDescriptionToken, skillIcon, state, stateMachine, agile));
        }

        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            return CreateSkillDef<SkillDef>(skillDefInfo);
        }

        /// <summary>
        /// Same copying, but the instance is an UltronTrackingSkillDef, handed back typed as
        /// SkillDef.
        /// </summary>
        public static SkillDef CreateTrackingSkillDef(SkillDefInfo skillDefInfo)
        {
            return CreateSkillDef<UltronTrackingSkillDef>(skillDefInfo);
        }

        private static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            // Made through ScriptableObject.CreateInstance, as Unity requires for ScriptableObject
            // types, rather than with new.
            T skillDef = ScriptableObject.CreateInstance<T>();

            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.icon;
            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;
            skillDef.keywordTokens = skillDefInfo.keywordTokens;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;
            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;

            // Runs on every call, so two calls with the same info register two separate defs.
            ContentAddition.AddSkillDef(skillDef);
            return skillDef;
        }
    }
}
