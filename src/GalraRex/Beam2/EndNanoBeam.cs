using EntityStates;
using RoR2;

namespace Ultron.GalraRex.Beam2
{
    /// <summary>
    /// Ends the nano beam: plays the beam's cancel animation, then returns to the main state.
    /// </summary>
    public class EndNanoBeam : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            base.PlayAnimation("Body", "CancelBeam");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority)
                this.outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
