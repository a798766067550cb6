/*
 * Holds two mirrored per-hand offset vectors, a controller model and a Fist reference.
 */
using UnityEngine;
using LansaTor;

public class Controller : MonoBehaviour
{
    Vector3 oculusRHOffset = new Vector3(0.0035f, 0f, 0.005f);
    Vector3 oculusLHOffset = new Vector3(-0.0035f, 0f, 0.005f);
    public GameObject controllerModel;
    public Fist fist;
}
