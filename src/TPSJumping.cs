/*
 * Serializable holder for jump and fall settings, editable in the inspector, plus runtime jump
 * state in the NonSerialized fields, which Unity doesn't save. It has no logic of its own beyond
 * setting defaults.
 */
using System;
using UnityEngine;

[Serializable]
public class TPSJumping
{
    public AnimationClip jumpingAnimation;

    public float jumpTimeStart;

    public AudioClip jumpingSound;

    public AudioClip landingSound;

    public float jumpLandCrouchAmount;

    public float fallTimeThreshold;

    public bool fallingDamage;

    public float injuredTimeThreshold;

    public float deadTimeThreshold;

    [NonSerialized]
    public bool doJumping;

    [NonSerialized]
    public bool jump;

    [NonSerialized]
    public bool superJump;

    [NonSerialized]
    public bool canJump;

    [NonSerialized]
    public bool doJump;

    [NonSerialized]
    public float currJumpHeight;

    [NonSerialized]
    public float fallingTimer;

    [NonSerialized]
    public bool landSound;

    [NonSerialized]
    public bool injured;

    [NonSerialized]
    public bool dead;

    public TPSJumping()
    {
        // The defaults put injuredTimeThreshold (0.9) below deadTimeThreshold (1.2), and canJump
        // starts true.
        jumpLandCrouchAmount = 1.4f;
        fallTimeThreshold = 0.2f;
        fallingDamage = true;
        injuredTimeThreshold = 0.9f;
        deadTimeThreshold = 1.2f;
        canJump = true;
    }
}
