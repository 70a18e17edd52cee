/*
 * Routes weapon input to the slot objects under this one. Start binds the Player found under the
 * root, which Update relies on. Update turns the Reload button, the scroll wheel or queued
 * next/previous requests, and the number keys into messages. SelectWeapon and SelectCurrentWeapon
 * send a switch message to matching slot children, then broadcast HideWeapons so each slot
 * deactivates what is no longer current.
 */
using System;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/Player/Player Weapons")]
public class PlayerWeapons : MonoBehaviour
{
    private Player player;

    /// <summary>
    /// Scroll cursor into player.weapons; only Start and the scroll steps move it, not the number
    /// keys.
    /// </summary>
    private int currentWeapon;

    private int numWeapons;

    /// <summary>
    /// Set by NextWeapon and consumed by Update only while GameStatus.scrollSelectsWeapons is true.
    /// </summary>
    private bool nextWeapon;

    private bool previousWeapon;

    public virtual void Start()
    {
        player = transform.root.GetComponentInChildren<Player>();
        currentWeapon = player.currentWeapon;
        numWeapons = player.weapons.Length;
        SelectCurrentWeapon(player.currentWeapon);
    }

    public virtual void Update()
    {
        if (Input.GetButtonDown("Reload"))
        {
            BroadcastMessage("Reload");
        }
        if (GameStatus.scrollSelectsWeapons)
        {
            // Wheel down steps forward only while the cursor is locked; the cursor stops at the
            // last index, e.g. with 5 weapons it stays at 4.
            if ((Screen.lockCursor && Input.GetAxis("Mouse ScrollWheel") < 0f) || nextWeapon)
            {
                if (currentWeapon + 1 < numWeapons)
                {
                    currentWeapon += 1;
                }
                // Switches only if the weapon at the cursor is owned and is not the same as the
                // current one.
                if (player.weapons[currentWeapon].hasWeapon && !player.IsSameWeapon(currentWeapon, player.currentWeapon))
                {
                    player.currentWeapon = player.FindPrimary(currentWeapon);
                    SelectCurrentWeapon(player.currentWeapon);
                }
                nextWeapon = false;
            }
            else if ((Screen.lockCursor && Input.GetAxis("Mouse ScrollWheel") > 0f) || previousWeapon)
            {
                // Stepping back stops at 1, so the cursor never reaches index 0.
                if (currentWeapon - 1 >= 1)
                {
                    currentWeapon -= 1;
                }
                if (player.weapons[currentWeapon].hasWeapon && !player.IsSameWeapon(currentWeapon, player.currentWeapon))
                {
                    player.currentWeapon = player.FindPrimary(currentWeapon);
                    SelectCurrentWeapon(player.currentWeapon);
                }
                previousWeapon = false;
            }
        }
        // Keys pick child positions, not weapon indices: backtick is child 0, 1–9 are children
        // 1–9, and 0 is child 10.
        if (Input.GetKeyDown("`"))
        {
            SelectWeapon(0);
        }
        if (Input.GetKeyDown("1"))
        {
            SelectWeapon(1);
        }
        if (Input.GetKeyDown("2"))
        {
            SelectWeapon(2);
        }
        if (Input.GetKeyDown("3"))
        {
            SelectWeapon(3);
        }
        if (Input.GetKeyDown("4"))
        {
            SelectWeapon(4);
        }
        if (Input.GetKeyDown("5"))
        {
            SelectWeapon(5);
        }
        if (Input.GetKeyDown("6"))
        {
            SelectWeapon(6);
        }
        if (Input.GetKeyDown("7"))
        {
            SelectWeapon(7);
        }
        if (Input.GetKeyDown("8"))
        {
            SelectWeapon(8);
        }
        if (Input.GetKeyDown("9"))
        {
            SelectWeapon(9);
        }
        if (Input.GetKeyDown("0"))
        {
            SelectWeapon(10);
        }
    }

    public virtual void SelectWeapon(int index)
    {
        // A position past the last child sends nothing, but HideWeapons still goes out.
        for (int i = 0; i < transform.childCount; i++)
        {
            if (i == index)
            {
                transform.GetChild(i).SendMessage("SwitchWeapon");
            }
        }
        // Runs after the switch so slots compare against the updated player.currentWeapon; sent
        // first, the old weapon's slot would stay visible.
        BroadcastMessage("HideWeapons");
    }

    public virtual void SelectCurrentWeapon(int weapon)
    {
        foreach (SwitchWeapons slot in GetComponentsInChildren<SwitchWeapons>())
        {
            if (slot.primaryIndex == weapon || slot.secondaryIndex == weapon)
            {
                slot.transform.SendMessage("SwitchCurrentWeapon");
            }
        }
        BroadcastMessage("HideWeapons");
    }

    public virtual void NextWeapon()
    {
        nextWeapon = true;
    }

    public virtual void PreviousWeapon()
    {
        previousWeapon = true;
    }

    public virtual void ShowOptics()
    {
        foreach (Renderer weaponRenderer in gameObject.GetComponentsInChildren<Renderer>())
        {
            if (weaponRenderer.name != "laserSight")
            {
                weaponRenderer.enabled = false;
            }
        }
    }

    public virtual void HideOptics()
    {
        foreach (Renderer weaponRenderer in gameObject.GetComponentsInChildren<Renderer>())
        {
            if (weaponRenderer.name != "laserSight")
            {
                weaponRenderer.enabled = true;
            }
        }
    }
}
