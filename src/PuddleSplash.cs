/*
 * Turns a splash particle on while the object is inside water. Initialise spawns the particle with
 * its emission off. The trigger callbacks then count Water overlaps and switch emission on at the
 * first entry and off when the last exit brings the count back to zero.
 */
using UnityEngine;

public class PuddleSplash : MonoBehaviour
{
    ParticleSystem puddleSplashSpawnedParticle;
    bool initialised;
    bool puddleActive;
    /// <summary>
    /// Counts overlapping Water triggers, so leaving one of two overlapping puddles keeps the
    /// splash running.
    /// </summary>
    int puddleEntries;

    public void Initialise(GameObject a_puddleSplashParticle, float a_groundOffset)
    {
        Particle particleStats = a_puddleSplashParticle.GetComponent<Particle>();
        bool useParentRotation = particleStats.useParentRotation;

        Vector3 spawnPosition = transform.position + new Vector3(0, a_groundOffset, 0);

        GameObject spawnParticle = GameObject.Instantiate(a_puddleSplashParticle, spawnPosition, useParentRotation ? transform.rotation : Quaternion.identity);

        if (particleStats.attachToParent)
        {
            spawnParticle.transform.SetParent(transform);
        }

        puddleSplashSpawnedParticle = spawnParticle.GetComponent<ParticleSystem>();

        ParticleSystem.EmissionModule emissionModule = puddleSplashSpawnedParticle.emission;
        // Emission starts off and only runs while the object is inside water.
        emissionModule.enabled = false;

        initialised = true;
    }

    void OnTriggerEnter(Collider a_other)
    {
        // Triggers that arrive before Initialise are ignored.
        if(initialised && a_other.CompareTag("Water"))
        {
            puddleEntries += 1;
            if(!puddleActive)
            {
                puddleActive = true;
                ParticleSystem.EmissionModule emissionModule = puddleSplashSpawnedParticle.emission;
                emissionModule.enabled = true;
            }
        }
    }

    void OnTriggerExit(Collider a_other)
    {
        if (initialised && a_other.CompareTag("Water"))
        {
            puddleEntries -= 1;
            if (puddleActive && puddleEntries == 0)
            {
                puddleActive = false;
                ParticleSystem.EmissionModule emissionModule = puddleSplashSpawnedParticle.emission;
                emissionModule.enabled = false;
            }
        }
    }

}
