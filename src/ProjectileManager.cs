using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the bullets that the shooters fire. A bullet flies along its rotation with the velocity it
/// inherited added, and is gone after its lifetime or when it meets a collider other than the one
/// it ignores. Damage is dealt by the shooters, not here.
/// </summary>
public class ProjectileManager : MonoBehaviour
{
    class Projectile
    {
        public GameObject bullet;
        public Vector3 velocity;
        public float age;
        public Collider colliderToIgnore;
    }

    public static ProjectileManager instance;

    public GameObject projectilePrefab;
    public float projectileSpeed = 60f;
    public float projectileLifetime = 1f;
    public LayerMask hitLayers;

    List<Projectile> projectiles = new List<Projectile>();
    RecycleStack projectilePool = new RecycleStack();

    void Awake()
    {
        instance = this;
    }

    public void AddProjectile(Vector3 a_position, Quaternion a_rotation, Vector3 a_inheritedVelocity, Collider a_colliderToIgnore)
    {
        Projectile projectile = new Projectile();
        projectile.bullet = projectilePool.RetrieveOrCreate(projectilePrefab, true);
        projectile.bullet.transform.position = a_position;
        projectile.bullet.transform.rotation = a_rotation;
        projectile.velocity = a_rotation * Vector3.forward * projectileSpeed + a_inheritedVelocity;
        projectile.colliderToIgnore = a_colliderToIgnore;
        projectiles.Add(projectile);
    }

    void Update()
    {
        for (int i = projectiles.Count - 1; i >= 0; i--)
        {
            Projectile projectile = projectiles[i];
            Transform bulletTransform = projectile.bullet.transform;
            Vector3 step = projectile.velocity * Time.deltaTime;
            projectile.age += Time.deltaTime;

            // The ignored collider is switched off for the cast, so that a bullet leaving its
            // shooter's car is not stopped by it.
            bool ignoredWasEnabled = projectile.colliderToIgnore != null && projectile.colliderToIgnore.enabled;
            if (ignoredWasEnabled)
            {
                projectile.colliderToIgnore.enabled = false;
            }
            bool hitSomething = step.magnitude > 0f && Physics.Raycast(new Ray(bulletTransform.position, step), step.magnitude, hitLayers);
            if (ignoredWasEnabled)
            {
                projectile.colliderToIgnore.enabled = true;
            }

            bulletTransform.position += step;

            if (hitSomething || projectile.age > projectileLifetime)
            {
                projectilePool.Return(projectile.bullet);
                projectiles.RemoveAt(i);
            }
        }
    }
}
