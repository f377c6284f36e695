// Stand-in for the game's projectiles: fired from a catalog prefab, flying straight at their
// speed, and exploding on an enemy (or the ground) with a blast that damages every enemy in reach.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public GameObject ghostPrefab;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 40f;
        public float lifetime = 5f;

        void FixedUpdate()
        {
            transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
            if ((lifetime -= Time.fixedDeltaTime) <= 0f) GetComponent<ProjectileImpactExplosion>().Explode(false);
        }
    }

    /// <summary>
    /// Explodes when its collider touches an enemy hurtbox, or the ground when destroyOnWorld is
    /// set; at the end of its life it explodes only when explodeOnLifeTimeExpiration is set.
    /// </summary>
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius = 8f;
        public bool destroyOnWorld = true, explodeOnLifeTimeExpiration, applyBlastForce;
        public GameObject impactEffect;

        TeamIndex OwnerTeam()
        {
            GameObject owner = GetComponent<ProjectileController>().owner;
            return owner ? owner.GetComponent<TeamComponent>().teamIndex : TeamIndex.Neutral;
        }

        void FixedUpdate()
        {
            TeamIndex team = OwnerTeam();
            float radius = GetComponent<SphereCollider>().radius;
            bool hitEnemy = Physics.OverlapSphere(transform.position, radius, LayerIndex.entityPrecise.mask)
                .Select(c => c.GetComponent<HurtBox>()).Any(h => h != null && h.healthComponent.alive && h.teamIndex != team);
            if (hitEnemy || (destroyOnWorld && transform.position.y <= 0f)) Explode(true);
        }

        public void Explode(bool impact)
        {
            if (impact || explodeOnLifeTimeExpiration)
            {
                ProjectileDamage dmg = GetComponent<ProjectileDamage>();
                GameObject owner = GetComponent<ProjectileController>().owner;
                TeamIndex team = OwnerTeam();
                Debug.Log($"[explosion] {name} radius {blastRadius:0.##} at {transform.position}");
                var hit = new HashSet<HealthComponent>();
                foreach (HurtBox h in Physics.OverlapSphere(transform.position, blastRadius, LayerIndex.entityPrecise.mask).Select(c => c.GetComponent<HurtBox>()))
                {
                    if (h == null || h.teamIndex == team || !hit.Add(h.healthComponent)) continue;
                    Vector3 push = applyBlastForce ? (h.transform.position - transform.position).normalized * dmg.force : Vector3.zero;
                    h.healthComponent.TakeDamage(new DamageInfo { damage = dmg.damage, crit = dmg.crit, attacker = owner, damageType = dmg.damageType, position = transform.position, force = push });
                }
                if (impactEffect) Destroy(Instantiate(impactEffect, transform.position, Quaternion.identity), 2f);
            }
            Destroy(gameObject);
        }
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// The target argument is ignored in this stub, unlike the game, which passes it to the
        /// projectile's target component.
        /// </summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
        {
            GameObject projectile = Object.Instantiate(prefab, position, rotation);
            projectile.GetComponent<ProjectileController>().owner = owner;
            ProjectileDamage dmg = projectile.GetComponent<ProjectileDamage>();
            dmg.damage = damage; dmg.force = force; dmg.crit = crit; dmg.damageColorIndex = damageColorIndex;
            if (speedOverride > 0f) projectile.GetComponent<ProjectileSimple>().desiredForwardSpeed = speedOverride;
            Debug.Log($"[projectile] {prefab.name} from {owner.name}: damage {damage:0.#}{(crit ? " crit" : "")}, speed {projectile.GetComponent<ProjectileSimple>().desiredForwardSpeed:0.#} ({Time.time:0.00} s)");
        }
    }
}
