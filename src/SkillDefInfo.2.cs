/*
 * Holds the settings for a skill definition as plain public fields. They can be filled one by one
 * after the empty constructor or set through one of two argument constructors. The nine-argument
 * form sets identity, state, interrupt priority, combat flag and recharge, and leaves stock and
 * sprint fields at their declared defaults. The shorter form builds a combat skill with no
 * recharge interval that needs and spends no stock, and it switches sprint handling and the
 * keyword on its agile flag.
 */
using UnityEngine;
using EntityStates;

internal class SkillDefInfo
{
    /// <summary>
    /// Leaves every field at its declared default so callers can assign fields afterwards.
    /// </summary>
    public SkillDefInfo()
    {

    }
    public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon, SerializableEntityStateType activationState, string activationStateMachineName, InterruptPriority interruptPriority, bool isCombatSkill, float baseRechargeInterval)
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
    /// The state machine defaults to "Weapon". Interrupt priority becomes Any, the recharge
    /// interval becomes 0, and both stock counts become 0. With agile true, sprinting is kept on
    /// activation and the agile keyword token is added. With agile false, sprinting is cancelled
    /// and keywordTokens stays empty.
    /// </summary>
    public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon, SerializableEntityStateType activationState, string activationStateMachineName = "Weapon", bool agile = false)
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
        this.cancelSprintingOnActivation = !agile;
        if (agile) this.keywordTokens = new string[] { "KEYWORD_AGILE" };
    }
    public string skillName;
    public string skillNameToken;
    public string skillDescriptionToken;
    /// <summary>
    /// Starts as an empty array, not null, unless the agile path replaces it.
    /// </summary>
    public string[] keywordTokens = new string[] { };
    public Sprite icon;
    public SerializableEntityStateType activationState;
    public InterruptPriority interruptPriority;
    public string activationStateMachineName;
    public int baseMaxStock = 1;
    public float baseRechargeInterval;
    public int rechargeStock = 1;
    public bool beginSkillCooldownOnSkillEnd = false;
    public bool canceledFromSprinting = false;
    public bool forceSprintDuringState = false;
    public bool fullRestockOnAssign = true;
    public bool resetCooldownTimerOnUse = false;
    public bool isCombatSkill = true;
    public bool mustKeyPress = false;
    public bool cancelSprintingOnActivation = true;
    /// <summary>
    /// These defaults of 1 hold for the empty and nine-argument constructors; the short constructor
    /// sets both to 0.
    /// </summary>
    public int requiredStock = 1;
    public int stockToConsume = 1;
}
