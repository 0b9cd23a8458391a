/*
 * Switches the boss from animation to physics when EngagedByTractorBeam is called. It starts a
 * coroutine that waits 0.01 seconds, disables the Animator and makes every Rigidbody under
 * rootBone non-kinematic.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FatUnicornBossController : MonoBehaviour
{
    public GameObject rootBone;
    public Animator animator;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    private IEnumerator ChangeToRagdoll()
    {
        yield return new WaitForSeconds(0.01f);
        // The Animator is turned off first so it stops driving the bone transforms that the
        // now-dynamic bodies move.
        animator.enabled = false;
        Rigidbody [] rbs = rootBone.transform.GetComponentsInChildren<Rigidbody>();
        Debug.Log("RBS: " + rbs);
        foreach (Rigidbody rb in rbs)
        {
            Debug.Log("RB: " + rb);
            rb.isKinematic = false;
        }
    }
    
    void EngagedByTractorBeam(GameObject sourceObject)
    {
        Debug.Log("Engaged!");
        StartCoroutine(ChangeToRagdoll());
    }
}
