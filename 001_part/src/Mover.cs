using System;
using UnityEngine;

/// <summary>
/// Moves its object between waypoint transforms at a steady speed. With keepGoing it carries on
/// to the next waypoint after each arrival, wrapping round to the first; with a reset time it
/// returns to initialWaypoint after standing idle elsewhere for that long.
/// </summary>
public class Mover : MonoBehaviour {

	public Transform[] waypoints;
	public float speed = 5f;
	public int initialWaypoint = 0;
	public bool keepGoing = false;
	public bool isPlaying = true;
	// Zero means the mover never returns to initialWaypoint by itself.
	public float resetAfterInactivityTime = 0f;

	// (waypoint being left, waypoint being headed for)
	public event Action<int, int> onWaypointChanged;
	public event Action<int> onWaypointReached;

	int currentWaypoint;
	int targetWaypoint;
	bool inTransit;
	float lastActiveTime;

	void Awake() {
		this.currentWaypoint = this.initialWaypoint;
		this.targetWaypoint = this.initialWaypoint;
	}

	void Start() {
		// A move requested before Start keeps its course; otherwise the object starts on its
		// initial waypoint.
		if (!this.inTransit) {
			this.currentWaypoint = this.initialWaypoint;
			this.targetWaypoint = this.initialWaypoint;
			this.transform.position = this.waypoints[this.initialWaypoint].position;
		}
		this.lastActiveTime = Time.time;
	}

	public void GoToWaypoint(int waypoint) {
		this.lastActiveTime = Time.time;
		if (waypoint == this.targetWaypoint) {
			return;
		}
		int leaving = this.currentWaypoint;
		this.targetWaypoint = waypoint;
		this.inTransit = true;
		if (this.onWaypointChanged != null) {
			this.onWaypointChanged(leaving, waypoint);
		}
	}

	public void GoToNext() {
		this.GoToWaypoint((this.targetWaypoint + 1) % this.waypoints.Length);
	}

	public void SetIsPlaying(bool isPlaying) {
		this.isPlaying = isPlaying;
		this.lastActiveTime = Time.time;
	}

	public bool IsInTransit() {
		return this.inTransit;
	}

	void Update() {
		if (!this.isPlaying) {
			return;
		}

		if (this.inTransit) {
			Vector3 target = this.waypoints[this.targetWaypoint].position;
			this.transform.position = Vector3.MoveTowards(this.transform.position, target, this.speed * Time.deltaTime);
			if (this.transform.position == target) {
				this.inTransit = false;
				this.currentWaypoint = this.targetWaypoint;
				this.lastActiveTime = Time.time;
				// Listeners may stop the mover here (keepGoing = false) or send it elsewhere.
				if (this.onWaypointReached != null) {
					this.onWaypointReached(this.currentWaypoint);
				}
			}
			return;
		}

		if (this.keepGoing) {
			this.GoToNext();
			return;
		}

		if (this.resetAfterInactivityTime > 0f && this.currentWaypoint != this.initialWaypoint &&
			Time.time >= this.lastActiveTime + this.resetAfterInactivityTime) {
			this.GoToWaypoint(this.initialWaypoint);
		}
	}
}
