/*
 * At Start, turns on either the Vive or the Oculus object and turns the other off, based on
 * InputReader.IsUsingOculus.
 */
using UnityEngine;

public class OculusOrViveSwitcher : MonoBehaviour {

	public GameObject viveObject;
	public GameObject oculusObject;

	// Use this for initialization
	void Start () 
	{
		viveObject.gameObject.SetActive( !InputReader.IsUsingOculus );
		oculusObject.gameObject.SetActive( InputReader.IsUsingOculus );
	}

}
