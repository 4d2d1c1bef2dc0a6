/*
 * When the projectile impacts, heals each teammate inside its impact explosion's blast radius by a
 * share of the projectile's damage. The controller supplies the team, the damage component
 * supplies the amount, and the explosion supplies the radius. If any of the three is absent, or
 * the projectile has no owner, nothing happens.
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

        private void TryHeal()
        {
            ProjectileController projCont = GetComponent<ProjectileController>();
            ProjectileDamage projDmg = GetComponent<ProjectileDamage>();
            ProjectileImpactExplosion projExp = GetComponent<ProjectileImpactExplosion>();
            if ((bool)projCont && (bool)projDmg && (bool)projExp)
            {
                if ((bool)projCont.owner)
                {
                    var teamMembers = TeamComponent.GetTeamMembers(projCont.teamFilter.teamIndex);
                    // The blast radius is squared to compare against squared distances, so a
                    // radius of 10 gives 100.
                    float sqrRad = (projExp.blastRadius * projExp.blastRadius);
                    for (int i = 0; i < teamMembers.Count; i++)
                    {
                        if ((teamMembers[i].transform.position - transform.position).sqrMagnitude <= sqrRad)
                        {
                            HealthComponent hp = teamMembers[i].GetComponent<HealthComponent>();
                            if ((bool)hp)
                            {
                                // The heal is damage times fraction: 40 damage at the default 0.5
                                // heals 20 for each teammate in range.
                                hp.Heal(projDmg.damage * fraction, default, true);
                            }
                        }
                    }
                }
            }
        }
    }
}
