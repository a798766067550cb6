/*
 * Moves this transform under parentTo once each time the parentNow flag is set.
 */
using UnityEngine;

public class TestReparent : MonoBehaviour {
	
	public Transform parentTo;
	public bool parentNow;
	
	void Start () {
	
	
	
	}
	
	void Update () {
	
		if (parentNow) {
			parentNow = false;
			
			transform.parent = parentTo;
		}
	
	}
}
