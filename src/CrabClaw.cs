/*
 * This animates a crab claw's lower jaw by setting its local rotation about X, or about Z when
 * zAxis is set, between clawRotClosed and clawRotOpen. The Open and Closed states snap straight to
 * one pose. The two animating states loop open and shut, wait between moves, and play a click each
 * time the jaw shuts. All motion stops once the owning Crab is missing or dead, or once severed is
 * set, which CrabDamageRelay does when the limb is torn off.
 */
using UnityEngine;

public class CrabClaw : MonoBehaviour
{

	public enum ClawAnimState{
		Closed,
		Open,
		AnimatingIdle,
		AnimatingAttack
	}

	public Crab ownerCrab;
	/// <summary>
	/// Selects the rotation axis for both poses; the angles are in degrees.
	/// </summary>
	public bool zAxis = false;
	public bool severed = false;

    public ClawAnimState state;

    public Transform clawBottom;
    public float clawRotClosed;
    public float clawRotOpen; 
    public MeshRenderer insides;

    /// <summary>
    /// Seconds left before the next move starts; Start randomises it between 0 and 2, which
    /// staggers claws that spawn together.
    /// </summary>
    private float pauseTime = 0f;
    private bool opening = false;
    private float openSpeed = 5f;

	void Start ()
	{
        pauseTime = Random.Range(0f, 2f);
		ownerCrab = GetComponentInParent<Crab>();
	}
	
	void Update ()
	{
		if(ownerCrab == null || ownerCrab.dead || severed)
		{
			return;
		}
        if (state == ClawAnimState.Open)
        {
            clawBottom.transform.localRotation = (zAxis) ? Quaternion.Euler(0f, 0f, clawRotOpen) : Quaternion.Euler(clawRotOpen, 0f, 0f);
        }
        else if (state == ClawAnimState.Closed)
        {
            clawBottom.transform.localRotation = (zAxis) ? Quaternion.Euler(0f, 0f, clawRotClosed) : Quaternion.Euler(clawRotClosed, 0f, 0f);
        }
        else if (state == ClawAnimState.AnimatingIdle)
        {
            Quaternion rot = clawBottom.transform.localRotation;
            pauseTime -= Time.deltaTime;
            if (pauseTime <= 0f)
            {
                if (opening)
                {
                    Quaternion targetQ = (zAxis) ? Quaternion.Euler(0f, 0f, clawRotOpen) : Quaternion.Euler(clawRotOpen, 0f, 0f);
                    // Slerp by a fixed fraction each frame eases the jaw open: with openSpeed 5
                    // and a 0.02 s frame, each frame covers 10% of the remaining angle. Because it
                    // never lands exactly, the 2 degree check below ends the phase.
                    rot = Quaternion.Slerp(rot, targetQ, Time.deltaTime * openSpeed);
                    if (Quaternion.Angle(rot, targetQ) < 2f)
                    {
                        opening = false;
                        pauseTime = Random.Range(0f, 0.3f);
                    }
                }
                else
                {
                    Quaternion targetQ = (zAxis) ? Quaternion.Euler(0f, 0f, clawRotClosed) : Quaternion.Euler(clawRotClosed, 0f, 0f);
                    // The jaw closes at a constant 600 degrees per second, unlike the eased
                    // opening.
                    rot = Quaternion.RotateTowards(rot, targetQ, 600f * Time.deltaTime);
                    if (Quaternion.Angle(rot, targetQ) < 2f)
                    {
						LansaTor.SoundController.PlaySoundEffect("CrabClawClick", 0.2f, transform.position, 128);
                        opening = true;
                        // Each idle cycle reopens at a random pace between 2 and 10.
                        openSpeed = Random.Range(2f, 10f);
                        pauseTime = Random.Range(0f, 0.3f);
                    }
                }
            }
            clawBottom.transform.localRotation = rot;
        }
        else if (state == ClawAnimState.AnimatingAttack)
        {
            Quaternion rot = clawBottom.transform.localRotation;
            pauseTime -= Time.deltaTime;
            if (pauseTime <= 0f)
            {
                if (opening)
                {
                    Quaternion targetQ = (zAxis) ? Quaternion.Euler(0f, 0f, clawRotOpen) : Quaternion.Euler(clawRotOpen, 0f, 0f);
                    // Attack opening doubles openSpeed, giving 40 once the first attack close has
                    // set it to 20; before that close, it doubles whatever idle value remains.
                    rot = Quaternion.Slerp(rot, targetQ, Time.deltaTime * openSpeed * 2f);
                    if (Quaternion.Angle(rot, targetQ) < 2f)
                    {
                        opening = false;
                        // Attack moves have no pause between them, so the claw snaps open and shut
                        // continuously.
                        pauseTime = 0f;
                    }
                }
                else
                {
                    Quaternion targetQ = (zAxis) ? Quaternion.Euler(0f, 0f, clawRotClosed) : Quaternion.Euler(clawRotClosed, 0f, 0f);
                    rot = Quaternion.RotateTowards(rot, targetQ, 500f * Time.deltaTime);
                    if (Quaternion.Angle(rot, targetQ) < 2f)
                    {
						LansaTor.SoundController.PlaySoundEffect("CrabClawClick", 0.25f, transform.position, 128);
                        opening = true;
                        openSpeed = 20f;
                        pauseTime = 0f;
                    }
                }
            }
            clawBottom.transform.localRotation = rot;
        }
        
	}
}
