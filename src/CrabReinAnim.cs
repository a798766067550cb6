using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Draws a rope as a row of instanced meshes between reinAnchor and the grab anchor of the
/// connected limb.
/// </summary>
public class CrabReinAnim : MonoBehaviour
{
    public Mesh mesh;
    public Material material;
    public int midPoints;
    public SeverableLimb connectedTo;
    public Transform reinAnchor;
    private bool showing;

    public void Show()
    {
        this.showing = true;
    }

    public void Hide()
    {
        this.showing = false;
    }

    private void Start()
    {
    }

    private void LateUpdate()
    {
        if (this.showing && this.connectedTo != null)
        {
            // The array is sized to midPoints and rebuilt each frame; midPoints of zero draws
            // nothing. The connected limb must carry a GrabHand or the lookup below throws.
            Matrix4x4[] matrices = new Matrix4x4[this.midPoints];
            Vector3 forward = this.connectedTo.transform.position - this.reinAnchor.transform.position;
            for (int i = 0; i < this.midPoints; i++)
            {
                // t runs from 0 up to (midPoints-1)/midPoints, so the last segment sits one step
                // short of the far anchor; with 4 points t is 0, 0.25, 0.5, 0.75.
                Vector3 pos = Vector3.Lerp(this.reinAnchor.position, this.connectedTo.GetComponent<GrabHand>().anchorPoint.position, 1f * (float)i / (float)this.midPoints);
                // Alternating the up vector between right and up turns every other segment 90
                // degrees around the rope axis, like chain links.
                matrices[i].SetTRS(pos, Quaternion.LookRotation(forward, (i % 2 != 0) ? base.transform.right : base.transform.up), Vector3.one);
            }
            Graphics.DrawMeshInstanced(mesh, 0, this.material, matrices, this.midPoints, null, ShadowCastingMode.Off, false);
        }
    }
}
