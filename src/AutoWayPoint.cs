using UnityEngine;
using System.Collections.Generic;

public class AutoWayPoint : MonoBehaviour {
	// Every live waypoint, of all groups
	public static List<AutoWayPoint> waypoints = new List<AutoWayPoint>();
	
	public float pauseTime = 3.0f;			// Time an AI waits at this waypoint
	public string groupName = "Shared";		// AIs walk only between waypoints of their waypointsGroupName
	
	// Waypoints of this group with a clear line to or from this one, worked out in Start
	[HideInInspector]
	public List<AutoWayPoint> connected = new List<AutoWayPoint>();
	
	public virtual void OnEnable () {
		waypoints.Add(this);
	}
	
	public virtual void OnDisable () {
		waypoints.Remove(this);
	}
	
	public virtual void Start () {
		connected.Clear();
		foreach(AutoWayPoint w in waypoints)
			if(w != this && w.groupName == groupName && (!Physics.Linecast(transform.position, w.transform.position) || !Physics.Linecast(w.transform.position, transform.position)))
				connected.Add(w);
	}
	
	// The nearest waypoint of the group, or null when the group has none
	public static AutoWayPoint FindClosest (Vector3 pos, string group) {
		AutoWayPoint closest = null;
		float distance = Mathf.Infinity;
		foreach(AutoWayPoint w in waypoints)
		{
			float d = (w.transform.position - pos).sqrMagnitude;
			if(w.groupName == group && d < distance)
			{
				closest = w;
				distance = d;
			}
		}
		return closest;
	}
}
