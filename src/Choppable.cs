/*
 * Cuts wound decals into an enemy's skinned mesh where damage lands. ShowDamage bakes the current
 * pose, finds posed vertices near the world hit point, keeps at most 40 of them at random, and
 * draws a circle at each one's UV through the CharacterDamageDisplay on the shared renderer. The
 * damage type scales the circle size and strength, and arrows replace the damage and radius with
 * fixed values. Floor hits first ask the display whether that damage amount should be shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class Choppable : MonoBehaviour {

    public Enemy owner;

    public SkinnedMeshRenderer meshRenderer { get; set; }

    public bool canBeChopped;
    public bool canBeChoppedByHeavy;
    public bool hasBeenChopped;
    public Transform[] bones;
    public Choppable[] children;
    
    public Transform parentBoneTransform;
    public MeshBloodSpurter parentSpurter;
    // Use this for initialization
    void Awake()
    {
        // Awake takes the renderer from the parent Enemy, so a Choppable needs an Enemy above it
        // in the hierarchy.
        owner = GetComponentInParent<Enemy>();
        meshRenderer = owner.meshRenderer;
    }

    


    

	
	public void ShowDamage(Vector3 point, float damage, DamageType damageType, float size = 1.5f, bool isFloor = false)
    {
        if(isFloor)
        {
            if (!meshRenderer.GetComponent<CharacterDamageDisplay>().ShouldDisplayFloorDamage(damage))
                return;

            meshRenderer.GetComponent<CharacterDamageDisplay>().UpdateLastFloorDamage(damage);
        }
        
        float startTime = Time.realtimeSinceStartup;
        Mesh denseMesh = new Mesh();
        // Baking captures the animated pose, so the vertex positions match what is on screen at
        // the moment of the hit.
        meshRenderer.BakeMesh(denseMesh);
        Vector3[] verts = denseMesh.vertices;
        Vector2[] uvs = denseMesh.uv;
        Destroy(denseMesh);


        float circleSizeFactor = 1;
        float circleScaleFactor = 1;

        if(damageType == DamageType.Fist)
        {
            circleSizeFactor = 0.65f;
            circleScaleFactor = 0.65f;
        }
        else if(damageType == DamageType.Cut || damageType == DamageType.Arrow || damageType == DamageType.Blunt)
        {
            // A negative scale factor flips the sign of the last DrawCircle argument for these
            // cutting types.
            circleScaleFactor = -1;
        }
        else if (damageType == DamageType.Stab)
        {
            circleScaleFactor = -4;
            circleSizeFactor = 4;
            if (damage < 10)
                damage = 10;
        }
        if(damageType == DamageType.Arrow)
        {
            damage = 10;
            circleSizeFactor = 2;
            circleScaleFactor = -2;
            // Arrows override whatever the earlier branches set. The radius test compares squared
            // distance with size, so 0.1 means about 0.32 units.
            size = 0.1f;
        }

        List<int> drawVerts = new List<int>(100);
        //checking verts within distance
        for (int i = 0; i < verts.Length; i++)
        {
            if (IsVertWithinDist(i, verts, point, size, meshRenderer.transform))
            {
                drawVerts.Add(i);
            }
        }

        while(drawVerts.Count > 40)
        {
            drawVerts.RemoveAt(UnityEngine.Random.Range(0, drawVerts.Count));
        }

        // Each circle's size and strength are divided by the number of chosen vertices, so the
        // total wound stays about the same as more vertices fall in range. Example: 40 vertices,
        // damage 20, Fist gives sharpAmount 0.025, circle size 0.025*4*20*0.15*0.65 = 0.195 and
        // last argument 0.025*20*0.175*0.65 ≈ 0.057. With no vertices the loop does not run.
        float sharpAmount = 1f / (float)drawVerts.Count;
        for (int i = 0; i < drawVerts.Count; i++)
        {
            meshRenderer.GetComponent<CharacterDamageDisplay>().DrawCircle(
                uvs[drawVerts[i]], UnityEngine.Random.Range(3, 10), sharpAmount * 4* damage * 0.15f * circleSizeFactor, 0, 0, sharpAmount * damage * 0.175f * circleScaleFactor,true);
        }
    }

    /// <summary>
    /// The baked vertices are in the renderer's local space, so each one is moved to world space
    /// before it is compared with the hit point. The squared distance is tested against the distSq
    /// argument unchanged, so a size of 1.5 is a radius of about 1.22.
    /// </summary>
    static bool IsVertWithinDist(int vert, Vector3[] bakedMeshVerts, Vector3 pos, float distSq, Transform meshTransform)
    {
        
        Vector3 v = meshTransform.TransformPoint(bakedMeshVerts[vert]) - pos;
        float sqrMag = v.sqrMagnitude;
        
        return sqrMag < distSq;
        
    }

}
