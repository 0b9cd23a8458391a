/*
 * Breaks a screen once when hit hard enough. The rock's collision handler passes in its relative
 * velocity. Above breakVelocity, the screen is hidden, sparks are shown, an explosion is spawned
 * and OnSmashedServer fires.
 */
using UnityEngine;
using UnityEngine.Events;

public class BreakableTableController : MonoBehaviour
{
    public UnityEvent OnSmashedServer;
    public GameObject screen;
    public GameObject explosionParticlesPrefab;
    public GameObject sparks;
    public float breakVelocity = 3f;
    private bool broken;

    public void SmashyRockHitMe(SmashyRock smashyRock, Vector3 rockVelocity)
    {
        // The broken latch turns every later hit into a no-op, so the event fires at most once.
        if (broken)
        {
            return;
        }

        float rockVelocityMagnitude = rockVelocity.magnitude;
        // The check is strictly greater: with breakVelocity 3, a hit at exactly 3 leaves the table
        // intact.
        if (rockVelocityMagnitude > breakVelocity)
        {
            Instantiate(explosionParticlesPrefab, screen.transform.position, Quaternion.identity);
            screen.SetActive(false);
            sparks.SetActive(true);
            broken = true;
            OnSmashedServer.Invoke();
        }
    }
}
