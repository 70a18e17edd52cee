// Stand-in for the engine's standard character motor script (an outside script): each frame it
// moves its CharacterController at inputMoveDirection x maxForwardSpeed while canControl, with
// gravity, and jumps while inputJump is set and it is grounded.
using System;
using UnityEngine;

[Serializable]
public class CharacterMotorMovement
{
    public float maxForwardSpeed = 10;
    public float maxGroundAcceleration = 30;
    public float maxAirAcceleration = 20;
}

[RequireComponent(typeof(CharacterController))]
public class CharacterMotor : MonoBehaviour
{
    const float Gravity = 20, JumpSpeed = 7;

    public bool canControl = true;
    public CharacterMotorMovement movement = new CharacterMotorMovement();
    [NonSerialized] public Vector3 inputMoveDirection = Vector3.zero;
    [NonSerialized] public bool inputJump;
    [NonSerialized] public bool grounded = true;
    CharacterController controller;
    Vector3 velocity;

    void Awake()
    {
        controller = GetComponent<CharacterController>();
    }

    void Update()
    {
        Vector3 move = canControl ? inputMoveDirection * movement.maxForwardSpeed : Vector3.zero;
        velocity = new Vector3(move.x, velocity.y - Gravity * Time.deltaTime, move.z);
        if (canControl && inputJump && grounded) velocity.y = JumpSpeed;
        controller.Move(velocity * Time.deltaTime);
        grounded = controller.isGrounded;
        if (grounded) velocity.y = 0;
    }
}
