using UnityEngine;

/// <summary>
/// Base type with empty hooks; subclasses override Update.
/// </summary>
public class PlayerWeapon : UnityEngine.MonoBehaviour {


	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	protected virtual void Update () {
		
	}
}
