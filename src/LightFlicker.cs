/*
 * Animates a light each frame. Its intensity and range follow sine waves around base values, and
 * its local position wobbles around its start point. Unless alwaysOn is set, it also switches the
 * light and its shadows by distance from the camera.
 */
using UnityEngine;

public class LightFlicker : MonoBehaviour {

    Light pointLight;

    public float rangeVariance;
    public float intensityVariance;

    public float rangeSpeed;
    public float intensitySpeed;
    public float movementRange;
    public float movementSpeed;

    float rangeCounter;
    float intensityCounter;
    float movementCounter;

    public float baseRange;
    public float baseIntensity;

    public Transform CameraTransform;

    Vector3 basePos;

    public bool alwaysOn;

    void Start() {
        pointLight = GetComponent<Light>();

        // A base of zero means the light's own range or intensity is used instead.
        if (baseRange == 0.0f) {
            baseRange = pointLight.range;
        }

        if (baseIntensity == 0.0f) {
            baseIntensity = pointLight.intensity;
        }

        // Random starting phases, so several lights with the same settings don't pulse in step.
        rangeCounter = Random.value * rangeSpeed;
        intensityCounter = Random.value * intensitySpeed;
        movementCounter = Random.value * movementSpeed;

        // Offsets in Update are applied around this local position.
        basePos = transform.localPosition;

        if (CameraTransform == null) {
            CameraTransform = Camera.main.transform;
        }
    }

    void Update() {

        float distanceFade = 1.0f;

        float distanceFromCamera = Vector3.Distance(transform.position, CameraTransform.position);
        if (!alwaysOn) {
            // The light turns off beyond 100 units, or when it is more than 20 units below the
            // camera.
            if (distanceFromCamera > 100 || transform.position.y < CameraTransform.position.y - 20.0f) {
                pointLight.enabled = false;
                pointLight.shadows = LightShadows.None;
            } else if (distanceFromCamera < 50.0f) {
                pointLight.enabled = true;
                pointLight.shadows = LightShadows.Hard;
            } else if (distanceFromCamera < 100.0f) {
                pointLight.enabled = true;
                distanceFade = Mathf.InverseLerp(100.0f, 50.0f, distanceFromCamera);
            }
        }

        rangeCounter += Time.deltaTime * rangeSpeed;
        intensityCounter += Time.deltaTime * intensitySpeed;
        movementCounter += Time.deltaTime * movementSpeed;

        pointLight.intensity = (baseIntensity + (Mathf.Sin(intensityCounter) * intensityVariance)) * distanceFade;
        pointLight.range = baseRange + (Mathf.Sin(rangeCounter) * rangeVariance);

        // Different frequencies on each axis keep the wobble from repeating a simple loop.
        transform.localPosition = basePos + new Vector3(Mathf.Sin(movementCounter), Mathf.Cos(movementCounter * 0.88f), Mathf.Sin(movementCounter * 1.35f)) * movementRange;
    }
}
