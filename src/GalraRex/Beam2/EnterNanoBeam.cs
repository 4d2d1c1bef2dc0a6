/*
 * Plays a charge-up before the nano beam. It scales the wind-up by attack speed and attaches a
 * charge effect to the "Muzzle" child. When the wind-up ends, the authority switches the state
 * machine to NanoBeam2. Timing, sound and the charge effect come from the static fields of
 * EnterEngiLaserCutter. The charge effect is either pooled or instantiated, and OnExit releases it
 * whichever way it was made.
 */
using EntityStates;
using EntityStates.Engi.EngiWeapon;
using RoR2;
using UnityEngine;
using EntityStates.AI.Walker;

namespace Ultron.GalraRex.Beam2
{
    public class EnterNanoBeam : BaseSkillState
    {
        private GameObject chargeInstance;
        private EffectManagerHelper _emh_chargeInstance;
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            base.StartAimMode(2f, false);
            // The wind-up shrinks with attack speed: if baseDuration were 2, an attack speed of 2
            // would give 1 second.
            this.duration = EnterEngiLaserCutter.baseDuration / this.attackSpeedStat;
            Util.PlayAttackSpeedSound(EnterEngiLaserCutter.enterSoundString, base.gameObject, this.attackSpeedStat);
            base.PlayCrossfade("Body", "FireOrb", "FireBeam.playbackRate", 10f, this.duration * 0.5f);
            if (EnterEngiLaserCutter.chargeEffectPrefab)
            {
                Transform muzzle = base.FindModelChild("Muzzle");
                if (muzzle)
                {
                    // A pooled effect must go back to its pool, so its helper is kept in
                    // _emh_chargeInstance, which lets DestroyChargeEffect tell the two cases
                    // apart.
                    if (!EffectManager.ShouldUsePooledEffect((GameObject)EnterEngiLaserCutter.chargeEffectPrefab))
                        this.chargeInstance = UnityEngine.Object.Instantiate<GameObject>(EnterEngiLaserCutter.chargeEffectPrefab.gameObject, muzzle.position, muzzle.rotation);
                    else
                    {
                        this._emh_chargeInstance = EffectManager.GetAndActivatePooledEffect(EnterEngiLaserCutter.chargeEffectPrefab.gameObject, muzzle.position, muzzle.rotation);
                        this.chargeInstance = this._emh_chargeInstance.gameObject;
                    }
                    // Parenting keeps the effect on the muzzle as the model moves, and the
                    // particle duration is stretched to match the wind-up.
                    this.chargeInstance.transform.parent = muzzle;
                    this.chargeInstance.GetComponent<ScaleParticleSystemDuration>().newDuration = this.duration;
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= this.duration)
                this.outer.SetNextState(new NanoBeam2());
        }

        public override void OnExit()
        {
            this.DestroyChargeEffect();
            base.OnExit();
        }

        protected void DestroyChargeEffect()
        {
            if (!this.chargeInstance)
                return;
            if (this._emh_chargeInstance != null && this._emh_chargeInstance.OwningPool != null)
            {
                this._emh_chargeInstance.OwningPool.ReturnObject(this._emh_chargeInstance);
            }
            else
            {
                Destroy(this.chargeInstance);
            }
            // Clearing both fields makes any repeat call return early at the null check.
            this.chargeInstance = null;
            this._emh_chargeInstance = null;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
