// Stand-in for the engine's standard first-person input script (an outside script): each frame
// it sets its CharacterMotor's move from the Horizontal and Vertical axes, in the object's facing,
// and its jump from the Jump button.
using UnityEngine;

[RequireComponent(typeof(CharacterMotor))]
public class FPSInputController : MonoBehaviour
{
    CharacterMotor motor;

    void Awake()
    {
        motor = GetComponent<CharacterMotor>();
    }

    void Update()
    {
        Vector3 direction = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
        if (direction.magnitude > 1) direction = direction.normalized;
        motor.inputMoveDirection = transform.rotation * direction;
        motor.inputJump = Input.GetButton("Jump");
    }
}
