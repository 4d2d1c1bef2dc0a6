/*
 * The final beam stage: holding past its limit moves to Idle instead of another beam.
 */
using RoR2.AsyncManagement;
using EntityStates;

namespace Ultron.GalraRex.Beam2
{
    public class NanoBeam4 : NanoBeam2
    {
        public override EntityState GetNextState()
        {
            return new Idle();
        }
    }
}
