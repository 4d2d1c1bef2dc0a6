/*
 * A second beam stage that acts like NanoBeam2 but, once held past its limit, hands its current
 * aim to NanoBeam4.
 */
using RoR2.AsyncManagement;
using EntityStates;
using RoR2;
using UnityEngine;

namespace Ultron.GalraRex.Beam2
{
    public class NanoBeam3 : NanoBeam2
    {
        public override EntityState GetNextState()
        {
            return new NanoBeam4
            {
                initialAimVector = this.currentAimVector
            };
        }
    }
}
