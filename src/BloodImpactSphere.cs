/*
 * Moves a sphere for life seconds while scaling it from startSize to endSize and fading its
 * _TintColor alpha from alphaM down to zero. When that time is up it hides the mesh and is
 * destroyed 0.1 s later.
 */
using UnityEngine;

public class BloodImpactSphere : MonoBehaviour
{
    public float life;
    float counter;
    public float startSize = 0;
    public float endSize;
    public float alphaM;
    public Vector3 velocity;
    public MeshRenderer meshRenderer;
    public TrailRenderer trailRenderer;

    void Update()
    {
        counter += Time.deltaTime;
        if (counter < life)
        {
            // Translate uses local space here, so velocity follows the object's rotation.
            transform.Translate(velocity * Time.deltaTime);
            // With life 0.5 and counter 0.25, f is 0.5, the alpha is half of alphaM and the size
            // is halfway between the two sizes.
            float f = counter / life;
            var col = GetComponent<Renderer>().material.GetColor("_TintColor");
            col.a = (1 - f) * alphaM;
            GetComponent<Renderer>().material.SetColor("_TintColor", col);
            transform.localScale = Vector3.one * Mathf.Lerp(startSize, endSize, f);

        }
        else
        {
            meshRenderer.enabled = false;
            Destroy(this.gameObject, 0.1f);
        }
    }

    void OnDestroy()
    {
        // Reading .material creates a per-object copy, and this frees that copy.
        Destroy(GetComponent<Renderer>().material);
    }
}
