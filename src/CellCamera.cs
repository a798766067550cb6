/*
 * Eases the camera toward the player's head each frame and turns the Camera on 0.3 seconds after
 * start; in the editor it then disables itself and enables SimpleCameraMoveAndPush.
 */
using UnityEngine;

public class CellCamera : MonoBehaviour {

    public Transform playerHead;
    public Canvas hackHideCanvas;

    void Start () {
        Invoke("EnableCamera", 0.3f);
	}
	
	void Update () {

        // Unscaled time keeps it following even at time scale zero; at 60 fps each frame closes
        // 5/60 of the remaining gap.
        transform.position = Vector3.Lerp(transform.position, playerHead.position, Time.unscaledDeltaTime * 5f);
        transform.rotation = Quaternion.Lerp(transform.rotation, playerHead.rotation, Time.unscaledDeltaTime * 5f);

        if (Input.GetKeyDown(KeyCode.Z))
        {
            hackHideCanvas.gameObject.SetActive(!hackHideCanvas.gameObject.activeSelf);
        }

    }

    void EnableCamera()
    {
        GetComponent<Camera>().enabled = true;

        if (Application.isEditor)
        {
            enabled = false;
            GetComponent<SimpleCameraMoveAndPush>().enabled = true;
        }

    }
}
