/*
 * Emits cash particles at three per second while this object's TractorBeamGrabbable reports it is
 * being tractor-beamed, and stops emission otherwise, checking at most every quarter second.
 */
using UnityEngine;

public class ATMController : MonoBehaviour {

    TractorBeamGrabbable tractorBeamGrabbable;
    ParticleSystem cashParticles;

    float lastTimeTractorBeamChecked;
    float timeBetweenTractorBeamChecks = 0.25f;
	
    void Awake()
    {
        tractorBeamGrabbable = GetComponent<TractorBeamGrabbable>();
        Assert.assert(tractorBeamGrabbable != null, "tractorBeamGrabbable != null");

        cashParticles = transform.Find("Cash Particles").GetComponent<ParticleSystem>();
    }

	// Update is called once per frame
	void Update () {
        // lastTimeTractorBeamChecked starts at 0, so the first check happens once Time.time
        // reaches 0.25, and each later check comes at least 0.25 s after the previous one.
        if (Time.time < lastTimeTractorBeamChecked + timeBetweenTractorBeamChecks)
        {
            return;
        }
        
        lastTimeTractorBeamChecked = Time.time;

        var emission = cashParticles.emission;

        if (tractorBeamGrabbable.IsBeingTractorBeamed())
        {
            emission.rateOverTime = 3.0f;
        }
        else
        {
            emission.rateOverTime = 0.0f;
        }
	}
}
