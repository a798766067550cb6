/*
 * Scales an eye's mesh up for a moment and lets it come loose in two ways. Enlarge raises a pulse
 * from 1 to at most 3. Update shows the pulse as mesh scale and shrinks it back only while the eye
 * can look. Popout frees the eye but keeps its joint and shows the stringer. Detach, which also
 * runs when the joint breaks, removes the joint and flings the eye away.
 */
using UnityEngine;

public class Eye : MonoBehaviour
{
	public bool poppedOut;
	
	ConfigurableJoint joint;
	
	public GameObject stringer;
	public GameObject mesh;
	
	private float enlargeAmount = 1f;
	
	public bool detached = false;
	
	public bool CanLook
	{
		get
		{
			return !detached && !poppedOut;
		}
	}
	
	public void Enlarge(float amount)
	{
		enlargeAmount = Mathf.Clamp(enlargeAmount + amount, 1f, 3f);
	}
	
	/// <summary>
	/// The scale stops at 2 while the pulse may reach 3, so a strong pulse holds full size before
	/// shrinking. At 7.5 per second a pulse of 3 stays at scale 2 for about 0.13 s and returns to 1
	/// about 0.13 s later.
	/// </summary>
	void Update()
	{
		if(CanLook)
		{
			mesh.transform.localScale = Vector3.one * Mathf.Clamp(enlargeAmount, 1f, 2f);
			enlargeAmount = Mathf.MoveTowards(enlargeAmount, 1f, Time.deltaTime * 7.5f);
		}
		else if(mesh != null)
			mesh.transform.localScale = Vector3.one;
	}
	
	public void Detach()
	{
		transform.parent = null;
		
		// Unlike Popout, the joint is destroyed and the stringer hidden, so nothing holds the eye
		// any more.
		gameObject.AddComponent<DespawnTracker>();
		
		Destroy(joint);
		
		stringer.gameObject.SetActive(false);
		
		detached = true;
		
		GetComponent<Collider>().enabled = true;
		
		GetComponent<Rigidbody>().isKinematic = false;
		// VelocityChange ignores mass, so each detached eye gets a random speed of up to 10 units
		// per second in any direction.
		GetComponent<Rigidbody>().AddForce(Random.insideUnitSphere * 10f, ForceMode.VelocityChange);
	}
	
	/// <summary>
	/// The joint is kept, so the eye dangles from it, with the stringer shown, rather than flying
	/// free.
	/// </summary>
	public void Popout()
	{
		transform.parent = null;
		
		stringer.gameObject.SetActive(true);
		
		poppedOut = true;
		
		GetComponent<Collider>().enabled = true;
		
		GetComponent<Rigidbody>().isKinematic = false;
	}
	
	/// <summary>
	/// Unity calls this when the joint breaks; the detached check keeps Detach from running twice.
	/// </summary>
	void OnJointBreak(float force)
	{
		if(!detached)
			Detach();
	}
	
	void Start()
	{
		joint = GetComponent<ConfigurableJoint>();
	}
}
