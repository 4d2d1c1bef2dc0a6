/*
 * Plays a sound on its GameObject when Play is called and stops it when the object is disabled or
 * destroyed. It keeps the single active playing ID.
 */
using RoR2;
using UnityEngine;

namespace Ultron
{
    public class PlaySoundOnEnable : MonoBehaviour
    {
        public string soundString = "sfx_ultron_beam_impact_loop";

        private uint playID = 0;

        public void Play(string s)
        {
            this.soundString = s;

            // Zero means nothing is playing, and any earlier sound is stopped first.
            if (this.playID != 0)
                AkSoundEngine.StopPlayingID(this.playID);
            this.playID = Util.PlaySound(this.soundString, this.gameObject);
        }

        private void OnDisable()
        {
            if (this.playID != 0)
                AkSoundEngine.StopPlayingID(this.playID);
        }

        private void OnDestroy()
        {
            if (this.playID != 0)
                AkSoundEngine.StopPlayingID(this.playID);
        }
    }
}
