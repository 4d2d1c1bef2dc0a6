/*
 * Spins the attached UI element around its Z axis at a steady rate on each physics step.
 */
using UnityEngine;

namespace Ultron
{
    public class CrosshairRotator : MonoBehaviour
    {
        private RectTransform rectTransform;
        public float speed = 100f;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        private void FixedUpdate()
        {
            if ((bool)rectTransform)
            {
                // Adds speed degrees per second of physics time, so the default 100 with a 0.02 s
                // step turns it 2 degrees per tick.
                rectTransform.eulerAngles = new Vector3(0, 0, rectTransform.eulerAngles.z + Time.fixedDeltaTime * speed);
            }
        }
    }
}
