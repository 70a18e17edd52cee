using UnityEngine;

public class AIWeapons : MonoBehaviour {
	public int weaponIndex;					// The current weapon
	public UniversalGun[] universalWeapons;	// One gun a weapon; only the current one is active
	
	public virtual void Start () {
		// Through SendMessage, so CharacterDamage learns the weapon the corpse must hold.
		SendMessage("SelectWeapon", weaponIndex);
	}
	
	// Sent by CharacterDamage to the respawned body and to the corpse
	public virtual void SelectWeapon (int index) {
		weaponIndex = index;
		for(int i=0; i<universalWeapons.Length; i++)
			if(universalWeapons[i] != null) universalWeapons[i].gameObject.SetActive(i == index);
	}
}
