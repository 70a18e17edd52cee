// Stand-ins for outside scripts that the project's components name: a procedural leg animation
// system (it animates nothing here), a touch joystick (only a field type), and the A* pathfinding
// component that the AIs talk to in AStar mode.
using UnityEngine;

public class LegAnimator : MonoBehaviour
{
    public bool startAutomatically;
}

public class Joystick : MonoBehaviour { }

/// <summary>Answers TargetPosition with CurrentWaypoint, the next point of a straight path there.</summary>
public class AStarPathfinder : MonoBehaviour
{
    void TargetPosition(Vector3 target)
    {
        SendMessage("CurrentWaypoint", target, SendMessageOptions.DontRequireReceiver);
    }
}
