/*
 * Keeps persistent blood marks for a surface in a render texture that its material reads as
 * _BlendTex. Hit stamps DrawTexture directly. MakeBlob adds blobs, which Update drips down or
 * grows over time, and follows the spray with more raycasts. Those raycasts queue joins that a
 * coroutine draws as chains of stamps. A second coroutine keeps drawing FadeMaterial over the
 * whole texture so old marks fade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BloodSprayableSurface : MonoBehaviour {

    public bool horizontal = true;
    Material material;
    float counter;
    public bool isFloor;
    public bool dontGrow;

    static Dictionary<int, Texture2D> blankTexDict = new Dictionary<int, Texture2D>();

    static System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

    private RenderTexture blendTex;
    private bool isDirty;

    public Texture2D DrawTexture;
    public int blendTexWidth = 1024;
    public int blendTexHeight = 1024;
    public float UVToWorldScale = 15f;
    public Material FadeMaterial;
    public float FadeDelay = 0.05f;
    List<BloobBlobInfo> blobs = new List<BloobBlobInfo>();
    class BloobBlobInfo
    {
        public Vector2 pos;
        public int growsLeft;
        public int size;
        public float speedM;
        public float updateDelay;
    }

    // Use this for initialization
    void Start () {
        // With persistent blood off, the component removes itself before any texture or coroutine
        // is created.
        if (Options.Instance.persistentBlood == false)
        {
            Destroy(this);
            return;
        }
		//Create main render texture
		this.blendTex = new RenderTexture(this.blendTexWidth, this.blendTexHeight, 0, RenderTextureFormat.RG16, RenderTextureReadWrite.Linear);
		this.blendTex.filterMode = FilterMode.Bilinear;
		this.blendTex.wrapMode = TextureWrapMode.Clamp;

        joinBlobJobs = new List<JoinBlobJob>();
        StartCoroutine(JoinBlobsWorker());

        StartCoroutine(FadeBlood());

        material = GetComponent<Renderer>().material;
        material.SetTexture("_BlendTex", blendTex);
    }

    void OnDestroy()
    {
        Destroy(blendTex);
        Destroy(material);
    }

    // Update is called once per frame
    void Update () {
		for(int i=0;i<blobs.Count;i++)
		{
			blobs[i].updateDelay -= Time.deltaTime;
			if(blobs[i].updateDelay <= 0)
			{
                // On horizontal surfaces blobs drip. Each step moves x by -1 to 1 and y down by
                // 1–2 texels, since the int Random.Range excludes its maximum. There is a 30%
                // chance to shrink, and the blob ends at size zero.
                if (horizontal)
                {
                    blobs[i].updateDelay = UnityEngine.Random.Range(0.1f, 0.5f) * blobs[i].speedM;
                    if (UnityEngine.Random.value < 0.3f)
                        blobs[i].size--;
                    //Move it
                    blobs[i].pos.x += UnityEngine.Random.Range(-1, 2);
                    blobs[i].pos.y -= UnityEngine.Random.Range(1, 3);

                    //Draw it
                    DrawCircle((int)blobs[i].pos.x, (int)blobs[i].pos.y, blobs[i].size, Color.white);
                    if (blobs[i].size <= 0 || dontGrow)
                    {
                        blobs.RemoveAt(i);
                        i--;
                    }
                }
                else
                {
                    // On other surfaces blobs spread in place. Each step grows the blob by one,
                    // with longer waits as it gets bigger, for growsLeft steps. dontGrow drops
                    // either kind after one draw.
                    blobs[i].updateDelay = UnityEngine.Random.Range(0.05f, 0.1f) * blobs[i].size;
                    blobs[i].size++;
                    blobs[i].growsLeft--;
                    //Move it
                    blobs[i].pos.x += UnityEngine.Random.Range(-1, 2);
                    blobs[i].pos.y += UnityEngine.Random.Range(-1, 2);

                    //Draw it
                    DrawCircle((int)blobs[i].pos.x, (int)blobs[i].pos.y, blobs[i].size, Color.white);
                    if (blobs[i].growsLeft < 0 || dontGrow)
                    {
                        blobs.RemoveAt(i);
                        i--;
                    }
                }
			}	
		}
    }

    public void Hit(RaycastHit hit, float size)
    {
        Vector2 hitTexCoord = hit.textureCoord;
        // Both axes are scaled by the texture width to turn UVs into texels. The radius is
        // truncated: size 0.1 with scale 15 gives 1.
        Vector2 pos = hitTexCoord * blendTex.width;
        if (size * UVToWorldScale <= 1f)
        {
            DrawCircle((int)pos.x, (int)pos.y, (int)(size * UVToWorldScale), Color.white);
            isDirty = true;
        }
        else
        {
            DrawCircle((int)pos.x, (int)pos.y, (int)(size * UVToWorldScale), Color.white);
            isDirty = true;
        }
    }

    public void LateUpdate()
    {
        //We need to cleanup the stopwatch value, so it won't overload if we had a slow frame.
        stopwatch.Reset();
    }

    /// <summary>
    /// Loops without end, one pass every FadeDelay seconds. How much each pass fades is set by
    /// FadeMaterial.
    /// </summary>
    IEnumerator FadeBlood()
    {
        while (true)
        {
            RenderTexture.active = blendTex;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, blendTexWidth, 0, blendTexHeight);
            Graphics.DrawTexture(new Rect(0, 0, blendTexWidth, blendTexHeight), Texture2D.blackTexture, FadeMaterial);
            GL.PopMatrix();
            RenderTexture.active = null;
            yield return new WaitForSeconds(FadeDelay);
        }
    }

    public void MakeBlob(RaycastHit hit, float size, Vector3 velocity)
    {
        // Blobs and joins use the second UV set, unlike Hit.
        Vector2 hitTexCoord = hit.textureCoord2;
        Vector2 hitCoord = hitTexCoord * blendTex.width;

		BloobBlobInfo info = new BloobBlobInfo();
		info.pos = hitCoord;
		info.size = (int)(size * UVToWorldScale);
		// For example, size 0.5 with scale 15 gives radius 7 and 2 growth steps.
		info.growsLeft = (int)(size * 4);
		info.speedM = UnityEngine.Random.Range(0.1f,2f);
		info.updateDelay = UnityEngine.Random.Range(0f, Time.unscaledDeltaTime*10f);
		blobs.Add(info);

        while (size > 0.15f)
        {

            Vector3 normal = hit.normal;
            float dot = Vector3.Dot(hit.normal, velocity.normalized);
            // relativeMagnitude is 1 for a grazing spray and 0 for a head-on one. For example, dot
            // 0.5 gives 0.75, so size 0.5 becomes 0.3. The trail goes on while size stays above
            // 0.15.
            float relativeMagnitude = 1f - Mathf.Pow(Mathf.Abs(dot), 2f);
            Vector3 driftDirection = velocity - normal * ((1f - relativeMagnitude) * velocity.magnitude);

            float newSize = size * relativeMagnitude * 0.8f;
            int layer = BloodController.BloodLayer;
            RaycastHit nextHit;

            // The ray starts one unit off the surface, shifted back against the drift. It looks up
            // to 20 units along the negative normal, on the blood layer, for the next landing
            // spot.
            if (newSize > 0f && Physics.Raycast(hit.point + hit.normal - driftDirection * 0.02f, -hit.normal, out nextHit, 20f, layer))
            {
                // A join is queued only when the current hit lies on this surface. Each end's size
                // is scaled by a random 0–2.
                if (hit.collider == GetComponent<Collider>())
                {
                    JoinBlobs(hit, size * UnityEngine.Random.Range(0f, 2f), nextHit, newSize * UnityEngine.Random.Range(0f, 2f));
                }
                size = newSize;
                hit = nextHit;
            }
            else
            {
                size = 0f;
            }
        }
    }

    List<JoinBlobJob> joinBlobJobs;
    class JoinBlobJob
    {
        public RaycastHit hit1;
        public RaycastHit hit2;
        public float size1;
        public float size2;

        public JoinBlobJob(RaycastHit hit1, float size1, RaycastHit hit2, float size2)
        {
            this.hit1 = hit1;
            this.hit2 = hit2;
            this.size1 = size1;
            this.size2 = size2;
        }
    }

    IEnumerator JoinBlobsWorker()
    {
        while (true)
        {
            stopwatch.Start();
            int iterations = 0;
            while (joinBlobJobs.Count > 0)
            {
                iterations++;
                // Jobs are taken from the end of the list, newest first.
                JoinBlobJob job = joinBlobJobs[joinBlobJobs.Count - 1];
                joinBlobJobs.RemoveAt(joinBlobJobs.Count - 1);
                Vector2 hit1Coord = job.hit1.textureCoord2;
                Vector2 pos1 = hit1Coord * blendTex.width;
                Vector2 hit2Coord = job.hit2.textureCoord2;
                Vector2 pos2 = hit2Coord * blendTex.width;
                float distance = Vector2.Distance(pos1, pos2);
                // Points 50 or more texels apart are not joined. Otherwise the stamp count is
                // distance over average size, clamped to 2–50; 30 texels with sizes 1 and 2 gives
                // 20.
                if (distance < 50f)
                {
                    float iterLength = Mathf.Clamp(distance / (job.size1 * 0.5f + job.size2 * 0.5f), 2f, 50f);
                    for (float i = 0; i < iterLength; i++)
                    {
                        var bloodPos = Vector2.Lerp(pos1, pos2, i / iterLength);
                        var bloodSize = Mathf.Lerp(job.size1, job.size2, i / iterLength);
                        DrawCircle((int)bloodPos.x, (int)bloodPos.y, (int)(bloodSize * UVToWorldScale), Color.white);
                    }
                }
            }
            stopwatch.Stop();
            // After a pass that handled jobs, the worker waits for a physics step and then a frame
            // before checking the queue again.
            if (iterations > 0)
                yield return new WaitForFixedUpdate();
            yield return null;
        }
    }

    public void JoinBlobs(RaycastHit hit1, float size1, RaycastHit hit2, float size2)
    {
        joinBlobJobs.Add(new JoinBlobJob(hit1, size1, hit2, size2));
    }

    public void DrawCircle(int centerX, int centerY, int radius, Color color)
    {
        RenderTexture.active = blendTex;
        GL.PushMatrix();
        GL.LoadPixelMatrix(0, blendTexWidth, 0, blendTexHeight);
        // The stamp's rectangle starts at the given point and has sides of radius texels, in the
        // pixel space set by LoadPixelMatrix.
        Graphics.DrawTexture(new Rect(new Vector2(centerX, centerY), Vector2.one * radius), DrawTexture);
        GL.PopMatrix();
        RenderTexture.active = null;
    }


}
