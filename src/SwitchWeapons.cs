/*
 * Manages one weapon slot holding up to two weapon objects, each tied to an index in the player's
 * weapons array. The slot reacts to the SwitchWeapon button only while the player's current weapon
 * belongs to it. It also reacts to the SwitchWeapon, SwitchCurrentWeapon and HideWeapons messages
 * from PlayerWeapons. SelectPrimary and SelectSecondary keep the active object,
 * player.currentWeapon and player.primary in step.
 */
using System;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/Player/Switch Weapons")]
public class SwitchWeapons : MonoBehaviour
{
    public GameObject primaryWeapon;

    public int primaryIndex;

    public GameObject secondaryWeapon;

    public int secondaryIndex;

    private Player player;

    public virtual void Awake()
    {
        // Takes Player from the root object itself, unlike PlayerWeapons, which searches the
        // root's children.
        player = transform.root.GetComponent<Player>();
    }

    public virtual void Update()
    {
        if (Input.GetButtonDown("SwitchWeapon") && (player.currentWeapon == primaryIndex || player.currentWeapon == secondaryIndex))
        {
            SwitchWeapon();
        }
    }

    public virtual void SwitchWeapon()
    {
            // Toggles: primary goes to secondary, anything else (secondary, or another slot's
            // weapon when a key selects this slot) goes to primary. If both indices are equal,
            // nothing changes.
            if (player.currentWeapon != primaryIndex)
            {
                // SelectPrimary does nothing if the primary isn't owned, so holding the secondary
                // with no primary owned leaves the secondary active.
                SelectPrimary();
            }
            else if (player.currentWeapon != secondaryIndex)
            {
                SelectSecondary();
            }
    }

    public virtual void SwitchCurrentWeapon()
    {
        if (player.currentWeapon == primaryIndex)
        {
            SelectPrimary();
        }
        else if (player.currentWeapon == secondaryIndex)
        {
            SelectSecondary();
        }
    }

    public virtual void SelectPrimary()
    {
        // Requires the object to be assigned and owned; the other weapon is deactivated before
        // this one is activated.
        if (primaryWeapon != null && player.weapons[primaryIndex].hasWeapon)
        {
            if (secondaryWeapon != null)
            {
                secondaryWeapon.SetActive(false);
            }
            primaryWeapon.SetActive(true);
            player.currentWeapon = primaryIndex;
            player.primary = true;
            // Skips WeaponChanged during the first 0.1 seconds after level load, so a selection
            // made at load doesn't announce a change.
            if (!(Time.timeSinceLevelLoad <= 0.1f))
            {
                transform.root.BroadcastMessage("WeaponChanged", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public virtual void SelectSecondary()
    {
        if (secondaryWeapon != null && player.weapons[secondaryIndex].hasWeapon)
        {
            if (primaryWeapon != null)
            {
                primaryWeapon.SetActive(false);
            }
            secondaryWeapon.SetActive(true);
            player.currentWeapon = secondaryIndex;
            player.primary = false;
            if (!(Time.timeSinceLevelLoad <= 0.1f))
            {
                transform.root.BroadcastMessage("WeaponChanged", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public virtual void HideWeapons()
    {
        // Deactivates whichever of this slot's weapons isn't current; for a slot not holding the
        // current weapon, that is both.
        if (primaryWeapon != null && player.currentWeapon != primaryIndex)
        {
            primaryWeapon.SetActive(false);
        }
        if (secondaryWeapon != null && player.currentWeapon != secondaryIndex)
        {
            secondaryWeapon.SetActive(false);
        }
    }

    public virtual void HideCurrentWeapon()
    {
        if (primaryWeapon != null && player.currentWeapon == primaryIndex)
        {
            primaryWeapon.SetActive(false);
        }
        if (secondaryWeapon != null && player.currentWeapon == secondaryIndex)
        {
            secondaryWeapon.SetActive(false);
        }
    }
}
