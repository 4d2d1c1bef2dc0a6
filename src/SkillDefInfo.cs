/*
 * Holds the settings for building a skill definition. By default a skill has one stock charge, is
 * a combat skill, cancels sprinting on activation and restocks fully on assign. One constructor
 * takes interrupt priority, combat flag and cooldown explicitly. The other sets up a skill with no
 * cooldown and no stock cost, and can mark it agile.
 */
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;

class SkillDefInfo
{
    public string skillName;
    public string skillNameToken;
    public string skillDescriptionToken;
    public Sprite icon;
    public SerializableEntityStateType activationState;
    public InterruptPriority interruptPriority;
    /// <summary>
    /// Defaults to an empty array rather than null.
    /// </summary>
    public string[] keywordTokens = new string[] { };
    public string activationStateMachineName;
    public int baseMaxStock = 1;
    public int rechargeStock = 1;
    public int requiredStock = 1;
    public int stockToConsume = 1;
    public float baseRechargeInterval;
    public bool isCombatSkill = true;
    public bool canceledFromSprinting;
    public bool forceSprintDuringState;
    public bool cancelSprintingOnActivation = true;
    public bool fullRestockOnAssign = true;
    public bool beginSkillCooldownOnSkillEnd;
    public bool resetCooldownTimerOnUse;
    public bool mustKeyPress;

    public SkillDefInfo()
    {

    }

    /// <summary>
    /// Interrupt priority, combat flag and cooldown are given explicitly, and the stock fields keep
    /// their defaults of 1.
    /// </summary>
    public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken,
        Sprite skillIcon, EntityStates.SerializableEntityStateType activationState, string activationStateMachineName,
        EntityStates.InterruptPriority interruptPriority, bool isCombatSkill, float baseRechargeInterval)
    {
        this.skillName = skillName;
        this.skillNameToken = skillNameToken;
        this.skillDescriptionToken = skillDescriptionToken;
        this.icon = skillIcon;
        this.activationState = activationState;
        this.activationStateMachineName = activationStateMachineName;
        this.interruptPriority = interruptPriority;
        this.isCombatSkill = isCombatSkill;
        this.baseRechargeInterval = baseRechargeInterval;
    }

    /// <summary>
    /// Defaults to the "Weapon" state machine and Any interrupt priority. With zero cooldown and
    /// zero required and consumed stock, the skill neither needs nor spends stock.
    /// </summary>
    public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken,
        Sprite skillIcon, EntityStates.SerializableEntityStateType activationState, string activationStateMachineName = "Weapon", bool agile = false)
    {
        this.skillName = skillName;
        this.skillNameToken = skillNameToken;
        this.skillDescriptionToken = skillDescriptionToken;
        this.icon = skillIcon;
        this.activationState = activationState;
        this.activationStateMachineName = activationStateMachineName;
        this.interruptPriority = InterruptPriority.Any;
        this.isCombatSkill = true;
        this.baseRechargeInterval = 0;
        this.requiredStock = 0;
        this.stockToConsume = 0;
        // When agile, activation does not cancel sprinting and the KEYWORD_AGILE token is added
        // below. Otherwise the keyword list stays empty.
        this.cancelSprintingOnActivation = !agile;

        if (agile)
            this.keywordTokens = new string[] { "KEYWORD_AGILE" };
    }
}
