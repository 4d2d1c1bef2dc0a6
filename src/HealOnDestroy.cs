using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace Ultron
{
    /// <summary>
    /// Heals allies inside the explosion's blast radius when the projectile impacts.
    /// </summary>
    public class HealOnDestroy : MonoBehaviour, IProjectileImpactBehavior
    {
        public float fraction = 0.5f;
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            TryHeal();
        }

        void TryHeal()
        {
             ProjectileController component = GetComponent<ProjectileController>();
             ProjectileDamage component2 = GetComponent<ProjectileDamage>();
             ProjectileImpactExplosion explosion = GetComponent<ProjectileImpactExplosion>();

            // All three components and a live owner are required. Otherwise the impact heals no
            // one.
            if (component && component2 && explosion)
            {
                if (component.owner)
                {
                    var teamMembers = TeamComponent.GetTeamMembers(component.teamFilter.teamIndex);
                    float num2 = explosion.blastRadius * explosion.blastRadius;

                    for (int i = 0; i < teamMembers.Count; i++)
                    {
                        if ((teamMembers[i].transform.position - transform.position).sqrMagnitude <= num2)
                        {
                            HealthComponent healthComponent = teamMembers[i].GetComponent<HealthComponent>();

                            if (healthComponent)
                            {
                                // Scales with the projectile's damage, not the target's health.
                                // For example, 40 damage at 0.5 heals 20.
                                healthComponent.Heal(component2.damage * this.fraction, default(ProcChainMask), true);
                            }
                        }
                    }
                }
            }
        }
    }
}
