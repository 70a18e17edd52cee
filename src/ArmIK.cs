using UnityEngine;

[System.Serializable]
public class Arm {
	public Transform hand;
	public Transform aimWeapon;				// Where the hand holds the weapon
	public float adjustment;				// 0 leaves the hand to the animation, 1 puts it on aimWeapon
}

public class ArmIK : MonoBehaviour {
	public Arm[] arms;						// AIAnimation sets arms[0].adjustment
	
	public virtual void LateUpdate () {
		foreach(Arm arm in arms)
			if(arm.aimWeapon != null)
			{
				arm.hand.position = Vector3.Lerp(arm.hand.position, arm.aimWeapon.position, arm.adjustment);
				arm.hand.rotation = Quaternion.Slerp(arm.hand.rotation, arm.aimWeapon.rotation, arm.adjustment);
			}
	}
}
