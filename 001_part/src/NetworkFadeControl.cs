/*
 * Fades a mesh material's alpha between a starting value and zero, with the server choosing the
 * target and clients animating it. The server writes currentFadeTo in SetFadeState, the sync hook
 * on clients stores it and sets isPlaying, and Update then steps the alpha toward it each frame,
 * disabling the renderer once it reaches zero.
 */
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel=1)]
public class NetworkFadeControl : NetworkBehaviour {
	public float timeToFade = 0.25f;
	public bool startOpaque = true;

	MeshRenderer meshRenderer;
	Material material;
    public bool useMaterialsStartingAlpha;

    float startingAlpha = 1.0f;

    [SyncVar(hook="OnCurrentFadeToChanged")]
	float currentFadeTo = 1.0f;
	float lastFadeTo = -1.0f;

	bool isPlaying = false;


	void Awake() {
		meshRenderer = GetComponent<MeshRenderer>();
		Assert.assert(meshRenderer != null, "meshRenderer != null");

		material = GetComponent<Renderer>().material;
		Assert.assert(material != null, "material != null");

		if (useMaterialsStartingAlpha)
        {
            Color color = material.GetColor("_TintColor");
            startingAlpha = color.a;
        }
	}


	void OnCurrentFadeToChanged(float newFadeTo) {
		// The server already holds the value; other peers store it here because a sync hook runs
		// in place of the field write.
		if (!isServer) {
			currentFadeTo = newFadeTo;
		}
		// A client re-enables its own renderer for a fade-in, as the server does in SetFadeState.
		if (newFadeTo != 0.0f) {
			meshRenderer.enabled = true;
		}

		isPlaying = true;
	}

	public override void OnStartServer() {
		SetFadeState(startOpaque);
	}

	public void SetFadeState(bool enabled) {
		if (!isServer) {
			return;
		}

		currentFadeTo = enabled ? startingAlpha : 0.0f;

		// A renderer disabled at the end of a fade-out is turned back on so the fade-in can be
		// seen.
		if (GetColor().a == 0.0f && currentFadeTo != 0.0f) {
			meshRenderer.enabled = true;
		}
	}

	Color GetColor() {
		Color color;

		if (material.HasProperty("_TintColor")) {
			color = material.GetColor("_TintColor");
		} else {
			color = material.color;
		}

		return color;
	}

	void SetColor(Color color) {
		if (material.HasProperty("_TintColor")) {
			material.SetColor("_TintColor", color);
		} else {
			material.color = color;
		}
	}

	void Update() {
		if (!isClient) {
			return;
		}

		if (!isPlaying) {
			return;
		}

		Color newColor = GetColor();

		if (timeToFade <= 0) {
			newColor.a = currentFadeTo;
		} else {
			// Moves alpha by deltaTime/timeToFade per frame, so a full 0 to 1 change takes
			// timeToFade seconds: with 0.25 and a 0.0167 s frame, each step is about 0.067.
			newColor.a = Mathf.MoveTowards(newColor.a, currentFadeTo, Time.deltaTime / timeToFade);
		}

		SetColor(newColor);

		// Exact equality holds because MoveTowards returns the target itself once it is within one
		// step.
		if (newColor.a == currentFadeTo) {
			if (newColor.a == 0.0f) {
				meshRenderer.enabled = false;
			}
			isPlaying = false;
		}
	}
}
