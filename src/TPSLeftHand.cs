/*
 * Serializable group of three flags with no logic of its own.
 */
using System;

[Serializable]
public class TPSLeftHand
{
    public bool alwaysSnapHandToWeapon;

    public bool includingJump;

    public bool includingIdle;
}
