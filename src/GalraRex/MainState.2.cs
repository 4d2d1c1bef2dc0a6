/*
 * The flying main state for the body. Each fixed tick it sets the sprinting flag from a speed
 * buff, lets the authority push the rigidbody motor up with jump and down with the sprint key, and
 * stretches the jet transforms while sprinting. Each frame it recomputes the walk animation
 * parameters from the move input and the aim direction.
 */
using RoR2;
using UnityEngine;

namespace Ultron.GalraRex
{
    public class MainState : EntityStates.FlyState
    {

        private RigidbodyMotor motor;
        private Transform jetL;
        private Transform jetR;
        private Transform jetCenter;

        protected CharacterAnimParamAvailability characterAnimParamAvailability;

        private CharacterAnimatorWalkParamCalculator animatorWalkParamCalculator;

        protected BodyAnimatorSmoothingParameters.SmoothingParameters smoothingParameters;

        public override void OnEnter()
        {
            base.OnEnter();
            // Caches the motor, smoothing parameters and jet transforms; a jet that is not found
            // stays null and is skipped later.
            this.motor = base.GetComponent<RigidbodyMotor>();
            base.GetBodyAnimatorSmoothingParameters(out this.smoothingParameters);
            if (modelAnimator)
            {
                this.characterAnimParamAvailability = CharacterAnimParamAvailability.FromAnimator(modelAnimator);
            }
            ChildLocator component = base.GetModelTransform().GetComponent<ChildLocator>();
            if (component)
            {
                jetL = component.FindChild("JetL");
                jetR = component.FindChild("JetR");
                jetCenter = component.FindChild("JetCenter");
            }
        }

        public override void Update()
        {
            base.Update();
            UpdateAnimationParameters();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Sprinting does not come from input: it is true exactly while the speed buff is
            // present.
            base.characterBody.isSprinting = base.characterBody.HasBuff(Plugin.ultronSpeedBuff);

            Vector3 verticalMoveVec;
            if (this.isAuthority)
            {
                Vector3 jetForce = Vector3.zero;
                // Extra jumps raise vertical thrust: with maxJumpCount 1, forceMult is 1.2, so
                // each held key adds or subtracts 12 on y.
                float forceMult = 1f + 0.2f * base.characterBody.maxJumpCount;
                if (base.inputBank.jump.down) jetForce.y += 10 * forceMult;
                if (base.inputBank.rawSprintInput.down) jetForce.y -= 10 * forceMult;
                // Added after base.FixedUpdate, so it stacks on whatever the base state left in
                // moveVector this tick.
                this.motor.moveVector += jetForce;
            }

            verticalMoveVec = Vector3.one;
            // Jets keep unit scale normally and are stretched to 5 on y while sprinting.
            if (characterBody.isSprinting) verticalMoveVec.y = 5;
            if (jetL) jetL.transform.localScale = verticalMoveVec;
            if (jetR) jetR.transform.localScale = verticalMoveVec;
            if (jetCenter) jetCenter.transform.localScale = verticalMoveVec;
        }

        protected virtual void UpdateAnimationParameters()
        {
            float deltaTime = base.GetDeltaTime();
            Vector3 vector = base.inputBank ? base.inputBank.moveVector : Vector3.zero;
            bool isMoving = (vector != Vector3.zero) && characterBody.moveSpeed > Mathf.Epsilon;
            // Walk parameters follow the aim direction when a rigidbody direction exists,
            // otherwise the body's forward vector.
            this.animatorWalkParamCalculator.Update(vector, base.rigidbodyDirection ? base.rigidbodyDirection.aimDirection : base.transform.forward, ref this.smoothingParameters, deltaTime);
            modelAnimator.SetFloat(AnimationParameters.forwardSpeed, this.animatorWalkParamCalculator.animatorWalkSpeed.x, this.smoothingParameters.forwardSpeedSmoothDamp, Time.deltaTime);
            modelAnimator.SetFloat(AnimationParameters.rightSpeed, this.animatorWalkParamCalculator.animatorWalkSpeed.y, this.smoothingParameters.rightSpeedSmoothDamp, Time.deltaTime);
        }
    }
}
