/*
 * Spins a crosshair UI element at a fixed rate and hides its image while the crosshair's current
 * target has Plugin.ultronSlowBuff. Awake caches the components once, and FixedUpdate then drives
 * them each physics step.
 */
using RoR2;
using RoR2.UI;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Ultron
{
    public class CrosshairRotator : MonoBehaviour
    {
        void Awake()
        {
            this.rectTransform = GetComponent<RectTransform>();
            this.crosshair = GetComponentInParent<CrosshairController>();
            this.rawImage = GetComponent<RawImage>();
        }

        void FixedUpdate()
        {
            if (this.rectTransform)
            {
                // The angle grows by speed degrees per second scaled by the fixed step, e.g. 100 ×
                // 0.02 = 2 degrees per step.
                this.rectTransform.eulerAngles = new Vector3(0, 0, this.rectTransform.eulerAngles.z + (Time.fixedDeltaTime * this.speed));
            }

            if (this.crosshair && this.crosshair.hudElement)
            {
                // Visibility defaults to true, so the image comes back once there is no target or
                // the buff is gone.
                bool visible = true;

                if (this.crosshair.hudElement.targetCharacterBody)
                {
                    if (this.crosshair.hudElement.targetCharacterBody.HasBuff(Plugin.ultronSlowBuff))
                        visible = false;
                }

                if (this.rawImage)
                    this.rawImage.enabled = visible;
            }
        }

        public float speed = 100f;
        private CrosshairController crosshair;
        private RectTransform rectTransform;
        private RawImage rawImage;
    }
}
