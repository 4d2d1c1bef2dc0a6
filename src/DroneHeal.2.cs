/*
 * As soon as the component wakes, and only on the server, restores health and barrier to each
 * member of the projectile's team within a fixed radius of this object. The effect runs once per
 * spawn, from Awake.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Projectile;

namespace Ultron
{
    public class DroneHeal : MonoBehaviour
    {
        [TooltipAttribute("The area of effect.")]
        public float radius = 32f;
        [TooltipAttribute("Heal amount (based on percentage)")]
        public float healAmount = 0.05f;
        [TooltipAttribute("Heal amount (based on percentage)")]
        public float barrierAmount = 0.05f;

        private void Awake()
        {
            TryHeal();
        }

        private void TryHeal()
        {
            // On clients, Awake returns here without healing anyone.
            if (!NetworkServer.active) return;

            ProjectileController projCont = GetComponent<ProjectileController>();
            if ((bool)projCont)
            {
                var teamMembers = TeamComponent.GetTeamMembers(projCont.teamFilter.teamIndex);
                // Squared distances avoid a square root per member; the default 32 becomes 1024.
                float sqrRad = (radius * radius);
                for (int i = 0; i < teamMembers.Count; i++)
                {
                    if ((teamMembers[i].transform.position - transform.position).sqrMagnitude <= sqrRad)
                    {
                        HealthComponent hp = teamMembers[i].GetComponent<HealthComponent>();
                        if ((bool)hp)
                        {
                            // healAmount is passed as a fraction, so the default 0.05 means five
                            // percent.
                            hp.HealFraction(healAmount, default);
                            // Barrier scales with the target's own full barrier: with fullBarrier
                            // 200 and 0.05, 10 is added.
                            hp.AddBarrier(hp.fullBarrier * barrierAmount);
                        }
                    }
                }
            }
        }
    }
}
