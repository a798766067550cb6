/*
 * Relays gaze enter and exit to objectToNotify through SendMessage, passing itself; missing
 * receivers are ignored.
 */
using UnityEngine;

public class GazeTrigger : MonoBehaviour {
	public GameObject objectToNotify;
	
	public void OnGazeEnter(){
		objectToNotify.SendMessage("OnGazeEnter", this, SendMessageOptions.DontRequireReceiver);
	}

	public void OnGazeExit(){
		objectToNotify.SendMessage("OnGazeExit", this, SendMessageOptions.DontRequireReceiver);
	}
}
