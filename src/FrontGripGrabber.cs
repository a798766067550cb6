using UnityEngine;

//  Checks for whether the front grip of the object is within reach of the fist, and if so will grab it
//  Necessary for two handed weapons (eg. lance of baleful rowe)
public class FrontGripGrabber : MonoBehaviour
{
    GrabHand grabHand;
    Collider[] results = new Collider[15];

    void Awake()
    {
        grabHand = GetComponent<GrabHand>();
    }

	void FixedUpdate()
    {
        if (grabHand.GrabbedObject == null)
        {
            // Up to 15 colliders are checked within radius 5; anything beyond that is ignored.
            int count = Physics.OverlapSphereNonAlloc(transform.position, 5f, results);
            for (int i = 0; i < count; i++)
            {
                Grabbable grabbable = results[i].gameObject.GetComponent<Grabbable>();
                if (grabbable != null)
                {
                    if (grabbable.isCurrentlyGrabbale)
                    {
                        // Only front grips are taken, and only while their weapon's back grip is
                        // being wielded.
                        if (grabbable.GetComponent<TwoHandedWeaponFrontGrip>() != null)
                        {
                            if (grabbable.GetComponent<TwoHandedWeaponFrontGrip>().backGrip.GetComponent<WeaponHandle>().BeingWielded)
                            {
                                Debug.Break();
                                grabHand.GrabObject(grabbable);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // The front grip assumes the held object has a TwoHandedWeaponFrontGrip, and it lets
            // go as soon as the back grip is released.
            if (!grabHand.GrabbedObject.GetComponent<TwoHandedWeaponFrontGrip>().backGrip.GetComponent<WeaponHandle>().IsGrabbed)
            {
                grabHand.LetGo();
            }
        }
    }
}
