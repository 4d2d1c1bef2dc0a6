/*
 * Lets animation events play a sound, named by the event, from this component's GameObject.
 */
using RoR2;
using UnityEngine;

namespace Ultron
{
    public class UltronAnimationEvents : MonoBehaviour
	{

        public void PlaySound(string soundString)
        {
            Util.PlaySound(soundString, gameObject);
        }
    }
}
