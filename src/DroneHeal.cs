/*
 * On the server, heals and adds barrier to each member of the projectile's team within a radius,
 * once, when the component wakes. TryHeal runs from Awake and reads the team from the
 * ProjectileController. It then applies a fractional heal plus a barrier to each nearby
 * HealthComponent.
 */
using RoR2;
using RoR2.Projectile;
using RoR2.UI;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Ultron
{
    public class DroneHeal : MonoBehaviour
    {
        [Tooltip("The area of effect.")]
        public float radius = 32.0f;
        [Tooltip("Heal amount (based on percentage)")]
        public float healAmount = 0.05f;
        [Tooltip("Heal amount (based on percentage)")]
        public float barrierAmount = 0.05f;

        void Awake()
        {
            TryHeal();
        }

        void TryHeal()
        {
            // Health changes are applied only on the server, and clients return here without doing
            // anything.
            if (!NetworkServer.active) return;

            ProjectileController projectileController = GetComponent<ProjectileController>();

            if (projectileController)
            {
                ReadOnlyCollection<TeamComponent> teamMembers = TeamComponent.GetTeamMembers(projectileController.teamFilter.teamIndex);
                // Comparing squared distances avoids a square root per member, so with a radius of
                // 32 the limit is 1024.
                float sqrRadius = radius * radius;

                for (int i = 0; i < teamMembers.Count; i++)
                {
                    if ((teamMembers[i].transform.position - transform.position).sqrMagnitude <= sqrRadius)
                    {
                        HealthComponent healthComponent = teamMembers[i].GetComponent<HealthComponent>();

                        if (healthComponent)
                        {
                            healthComponent.HealFraction(healAmount, default(ProcChainMask));
                            // Barrier is a share of the target's full barrier, e.g. 0.05 × 200 =
                            // 10.
                            healthComponent.AddBarrier(healthComponent.fullBarrier * barrierAmount);
                        }
                    }
                }
            }
        }
    }
}
