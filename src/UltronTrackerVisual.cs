/*
 * Switches the reticle between a heal set and a shock set of child objects on every tick,
 * according to isHealing, which the tracker writes. Start finds six children by exact name, and
 * the "(Clone)" variants form the shock set. Each toggle is skipped if its object is missing.
 */
using RoR2;
using UnityEngine;

namespace Ultron
{
    public class UltronTrackerVisual : MonoBehaviour
	{
		public GameObject healPip { get; set; }
		public GameObject shockPip { get; set; }
		public GameObject healHolder { get; set; }
		public GameObject shockHolder { get; set; }
		public GameObject healCore { get; set; }
		public GameObject shockCore
        { get; set; }

		public bool isHealing = false;

		private void Start()
        {
			// Each of these children must exist under exactly these names when Start runs.
			healPip = transform.Find("Core Pip").gameObject;
			shockPip = transform.Find("Core Pip(Clone)").gameObject;
			healHolder = transform.Find("Holder").gameObject;
			shockHolder = transform.Find("Holder(Clone)").gameObject;
			healCore = transform.Find("Core, Dark").gameObject;
			shockCore = transform.Find("Core, Dark(Clone)").gameObject;
        }

		private void FixedUpdate()
        {
            if (healPip)
                healPip.SetActive(isHealing);
            if (shockPip)
                shockPip.SetActive(!isHealing);
            if (healHolder)
                healHolder.SetActive(isHealing);
            if (shockHolder)
                shockHolder.SetActive(!isHealing);
            if (healCore)
                healCore.SetActive(isHealing);
            if (shockCore)
                shockCore.SetActive(!isHealing);
        }
    }
}
