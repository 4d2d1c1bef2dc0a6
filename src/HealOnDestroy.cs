/*
 * Turns a projectile's impact into healing for its own team. When the projectile hits, each
 * teammate inside its explosion's blast radius is healed by a share of the projectile's damage.
 * The projectile must have controller, damage and impact-explosion components and still have an
 * owner, or nothing happens.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace Ultron
{
    public class HealOnDestroy : MonoBehaviour, IProjectileImpactBehavior
    {
        public float fraction = 0.5f;
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            TryHeal();
        }

        void TryHeal()
        {
             ProjectileController projectileController = GetComponent<ProjectileController>();
             ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
             ProjectileImpactExplosion explosion = GetComponent<ProjectileImpactExplosion>();

            if (projectileController && projectileDamage && explosion)
            {
                if (projectileController.owner)
                {
                    var teamMembers = TeamComponent.GetTeamMembers(projectileController.teamFilter.teamIndex);
                    // The explosion's blast radius is also the heal radius, and it is compared in
                    // squared form.
                    float sqrRadius = explosion.blastRadius * explosion.blastRadius;

                    for (int i = 0; i < teamMembers.Count; i++)
                    {
                        if ((teamMembers[i].transform.position - transform.position).sqrMagnitude <= sqrRadius)
                        {
                            HealthComponent healthComponent = teamMembers[i].GetComponent<HealthComponent>();

                            if (healthComponent)
                            {
                                // The heal follows the projectile's damage, e.g. 40 damage with
                                // the default fraction of 0.5 heals 20.
                                healthComponent.Heal(projectileDamage.damage * this.fraction, default(ProcChainMask), true);
                            }
                        }
                    }
                }
            }
        }
    }
}
