/*
 * Holds a Grabbable in one of two ways. Non-player hands with kinematicGrab parent the item to the
 * hand. Otherwise the hand adds a ConfigurableJoint to its own GameObject, with the item's
 * grabRigidbody as the connected body. GrabObject builds and tunes that joint through CreateJoint
 * and the SetupJointGrab helpers; FixedUpdate then retunes its drives and rotation target on every
 * physics step while something is held; LetGo destroys it and hands on a smoothed release
 * velocity. The joint, the held object, the velocity samples and the default springs are state
 * shared across these calls, so grab, step and release must run in that order.
 */
using UnityEngine;
using Valve.VR;
public class GrabHand : MonoBehaviour
{
    /// <summary>
    /// Added by CreateJoint during a joint grab and destroyed in LetGo; it stays null for kinematic
    /// grabs.
    /// </summary>
    ConfigurableJoint joint;
    public Transform anchorPoint;
    /// <summary>
    /// Null means an empty hand, which makes FixedUpdate return at once and LetGo do nothing.
    /// </summary>
    Grabbable _grabbedObject = null;
    public Collider colliderToDisable;
    public Fist ownerFist;
    /// <summary>
    /// Velocity samples taken once per physics step while holding; averageVelocity becomes the
    /// release velocity in LetGo.
    /// </summary>
    Vector3 lastPos;
    Vector3 currentVelocity;
    Vector3 averageVelocity;
    public GameObject visualModel;
    /// <summary>
    /// Selects the player-only behaviour (wobbly joints, front-grip aiming, throw timing). When
    /// false, Awake sets owner and fixes GripStrength at 1, and kinematic grabs become possible.
    /// </summary>
    public bool isPlayer = false;
    public ConfigurableJoint GrabJoint
    {
        get
        {
            return joint;
        }
    }
	
    public Grabbable GrabbedObject
    {
        get
        {
            return _grabbedObject;
        }

        protected set
        {
            _grabbedObject = value;
        }
    }

    public Enemy owner { get; private set; }

    /// <summary>
    /// FixedUpdate reads this for wobbly player grabs and clamps it to 0.5..1, so a value of 0.2
    /// acts as 0.5.
    /// </summary>
    public float GripStrength
    {
        get;set;
    }

    private void LateUpdate()
    {
    }
	
    protected virtual void FixedUpdate()
    {
        if (GrabbedObject == null)
        {
            return;
        }

        // Velocity is only tracked while something is held; GrabObject resets lastPos so the
        // first sample after a grab does not spike.
        Vector3 deltaPos = (transform.position - lastPos);
        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so this turns the
        // movement in one physics step into units per second.
        currentVelocity = deltaPos / Time.deltaTime;
        lastPos = transform.position;
        // Moving average that keeps 60% of the old value and adds 40% of the new sample: a steady
        // 5 from rest gives 2, then 3.2, then 3.92.
        averageVelocity = averageVelocity * 0.6f + currentVelocity * 0.4f;

        if (ownerFist == null) {
            return;
        }
        // Rumble starts above 10 units/s at 0.005 per unit over that speed, capped at 0.3; a speed
        // of 30 gives 0.1, and 70 or more gives 0.3.
        if (currentVelocity.magnitude > 10f) {
            float velMag = (currentVelocity.magnitude - 10f);
            ownerFist.VibrateControllerContinuous(Mathf.Clamp(velMag * 0.005f,0f,0.3f));
        }


        // Reapplied on every step so GripStrength changes act while the object is held; a grip at
        // or below 0.5 halves the default springs stored by SetupJointGrabWobbly, and a grip of 1
        // restores them.
        if (GrabbedObject.grabWobbly && isPlayer)
        {
            JointDrive overallSlerpDrive = joint.slerpDrive;

            overallSlerpDrive.positionSpring = Mathf.Clamp(GripStrength,0.5f,1f) * defaultSlerpSpring;
            joint.slerpDrive = overallSlerpDrive;

            JointDrive drive = joint.xDrive;

            drive.positionSpring = defaultPosSpring * Mathf.Clamp(GripStrength, 0.5f, 1f); ;
            // One JointDrive struct is copied into all three linear drives, so they stay
            // identical.
            joint.xDrive = joint.yDrive = joint.zDrive = drive;
            if (ownerFist.left == false) {
                print(GripStrength);
            }
        }

        if (GrabbedObject != null && joint != null && GrabbedObject.isFrontHandGrip && isPlayer)
        {
            TwoHandedWeaponFrontGrip frontGrip = GrabbedObject.GetComponent<TwoHandedWeaponFrontGrip>();
            Transform weaponTransform = GrabbedObject.GetComponent<TwoHandedWeaponFrontGrip>().weaponJoint.connectedBody.transform;

            // A frame pointing along the weapon, with its up turned as close as it can get to the
            // hand's forward; it also sets the joint axes below.
            Quaternion targetRotation = Quaternion.LookRotation(weaponTransform.forward, this.transform.forward);
            Debug.DrawRay(this.transform.position, this.transform.forward * 3f);

            Matrix4x4 m = new Matrix4x4();
            
            m.SetTRS(this.transform.position, Quaternion.LookRotation(targetRotation * -Vector3.right, targetRotation * Vector3.up), Vector3.one);

            // The rotation that takes the weapon's right vector, seen in the local space of m,
            // onto up, followed by the grip's pitch offset around X.
            Quaternion rot = Quaternion.FromToRotation(m.inverse.MultiplyVector(weaponTransform.right), Vector3.up) * Quaternion.Euler(frontGrip.headAlignRotationOffset, 0, 0);

            Quaternion rot2 = Quaternion.FromToRotation(m.inverse.MultiplyVector(weaponTransform.right), Vector3.up) * Quaternion.Euler(frontGrip.headAlignRotationOffset + 180, 0, 0);
            // The two candidates differ by a half turn about X, and the one nearer identity is
            // kept; for example, a 170° candidate against a 10° one keeps the 10° rotation.
            if (Quaternion.Angle(rot, Quaternion.identity) > Quaternion.Angle(rot2, Quaternion.identity))
            {
                rot = rot2;
            }
            joint.targetRotation = rot;
            // Joint axes are given in this hand's local space, hence InverseTransformDirection;
            // they are refreshed every step because both the weapon and the hand keep moving.
            joint.axis = transform.InverseTransformDirection(targetRotation * Vector3.forward);
            joint.secondaryAxis = transform.InverseTransformDirection(targetRotation * Vector3.up); 
        }
    }

    public void HitSomething(Vector3 relativeVel,GameObject hitObj) {
        if (ownerFist != null) {
            // Pulse strength comes from this hand's latest velocity sample, at 0.05 per unit
            // capped at 0.8; 10 units/s gives 0.5 for 0.3 s.
            ownerFist.VibrateControllerPulse(Mathf.Clamp(currentVelocity.magnitude * 0.05f,0f,0.8f),0.3f);
        }
    }

    /// <summary>
    /// Both kinds of hand search up the parent chain for a Fist. Only non-player hands get an Enemy
    /// owner, which IgnoreArmorCollisions and the Giant back-hand rule depend on.
    /// </summary>
    private void Awake()
    {
        ownerFist = GetComponentInParent<Fist>();
		if (isPlayer == false) {
            owner = GetComponentInParent<Enemy>();
            GripStrength = 1f;
		}

    }

    /// <summary>
    /// Grabbing the object already held returns early. An object that another hand holds is taken
    /// only if it has a WeaponHandle; in every other held case nothing happens.
    /// </summary>
    public void GrabObject(Grabbable obj)
    {
        if(obj.isCurrentlyGrabbale == false)
        {
            Debug.LogError("Tried to grab non-grabbable object" + obj);
        }

        if (GrabbedObject == obj)
        {
            return; 
        }
        lastPos = transform.position;

        // Weapon handles can be taken even while another hand holds them, so a weapon can change
        // hands.
        if (obj.grabbedBy == null || obj.GetComponent<WeaponHandle>() != null) {

            // Kinematic path: the object is parented and snapped to the hand's origin with
            // anchorPoint's local rotation, and no joint is made. The method returns before the
            // collider, armour and grip steps further down.
            if (obj.kinematicGrab && !isPlayer)
            {
                obj.grabbedBy = this;
                _grabbedObject = obj;
                GrabbedObject.Grabbed(this);
                obj.transform.parent = this.transform;
                if (anchorPoint != null) {
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localRotation = anchorPoint.localRotation;
                }else {
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localRotation = Quaternion.identity;
                }

                GrabbedObject.grabRigidbody.isKinematic = true;
                if (visualModel != null) {
                    if (GrabbedObject.hideHandModelOnGrab) {
                        visualModel.SetActive(false);
                    }else {
                        visualModel.SetActive(true);
                    }
                }
                return;
            }
            // A handle held by another hand is let go by that hand first, so this one builds its
            // own joint.
            if (obj.grabbedBy != null)
            {
                obj.grabbedBy.LetGo();
            }
            // A joint is built only when no hand still holds the object after the LetGo above.
            if (obj.IsGrabbed == false)
            {

                if (joint == null)
                {
                    CreateJoint(obj);
                }
                else {
                    Debug.Log("joint was not null?");
                }

                // An auto-configured connected anchor is the default; each orientation option
                // below turns it off and supplies connectedAnchor itself.
                joint.autoConfigureConnectedAnchor = true;

                // The object is rotated before it is connected, so the joint's rest pose keeps
                // that orientation. A player's left hand uses the left-hand orient transform when
                // one is set. Multiplying the anchor rotation by the inverse of the orient
                // transform's local rotation lines that transform up with the anchor.
                if (obj.setRotationOnGrab)
                {
                    joint.autoConfigureConnectedAnchor = false;
                    joint.connectedAnchor = Vector3.zero;
                    var tObj = obj.grabOrientTransform;
                    if (isPlayer && ownerFist.left && obj.grabOrientTransformLeftHand != null)
                    {
                        tObj = obj.grabOrientTransformLeftHand;
                    }
                    if (anchorPoint != null)
                    {
                        if (tObj != null)
                        {
                            obj.grabRigidbody.transform.rotation = anchorPoint.rotation * Quaternion.Inverse(tObj.localRotation);
                        }
                        else
                        {
                            obj.grabRigidbody.transform.rotation = anchorPoint.rotation;
                        }
                    }
                    else if (tObj != null)
                    {
                        Debug.Log("SET ROTATION !?");
                        obj.grabRigidbody.transform.rotation = this.transform.rotation * Quaternion.Inverse(tObj.localRotation);
                        joint.connectedAnchor = obj.grabOrientTransform.localPosition;

                    }
                    else
                    {
                        obj.grabRigidbody.transform.rotation = this.transform.rotation;
                    }
                }
                // connectedAnchor is expressed in the body's local space, so the orient
                // transform's localPosition matches it only when the orient transform is a direct
                // child. joint.anchor is zeroed here, then set to anchorPoint's local position
                // further down whenever anchorPoint exists.
                if (obj.setPositionOnGrab)
                {

                    joint.autoConfigureConnectedAnchor = false;
                    joint.anchor = joint.connectedAnchor = Vector3.zero;
                    if (obj.grabOrientTransform != null)
                    {
                        joint.connectedAnchor = obj.grabOrientTransform.localPosition;

                    }
                }
                else if (obj.grabOrientTransform != null)
                {
                    joint.autoConfigureConnectedAnchor = false;

                    joint.connectedAnchor = obj.grabOrientTransform.localPosition;

                }
                // Player hands get the spring-driven wobbly setup; all other hands lock every
                // axis.
                if (obj.grabWobbly && isPlayer)
                {
                    SetupJointGrabWobbly(obj);
                }
                else {
                    SetupJointGrabRigid();
                }
                // These overrides run after the setup, so they win over it. Free rotation zeroes
                // the slerp spring; free position zeroes the linear spring and damper, leaving the
                // object unheld on those axes.
                if (obj.doNotLockRotation) {
                    joint.angularZMotion = joint.angularYMotion = joint.angularXMotion = ConfigurableJointMotion.Free;
                    JointDrive slerpDrive = joint.slerpDrive;
                    slerpDrive.positionSpring = 0;
                    joint.slerpDrive = slerpDrive;
                }

                if (obj.doNotLockPosition) {
                    joint.zMotion = joint.yMotion = joint.xMotion  = ConfigurableJointMotion.Free;
                    JointDrive drive = joint.xDrive;
                    drive.positionDamper = 0;
                    drive.positionSpring = 0;
                    joint.xDrive = joint.yDrive = joint.zDrive = drive;
                }

                // The body is connected only after the axes and drives are set, and it is made
                // non-kinematic so the joint can move it.
                joint.connectedBody = obj.grabRigidbody;
                if (anchorPoint != null)
                {
                    joint.anchor = anchorPoint.localPosition;
                }
                if (obj.grabRigidbody.isKinematic)
                {
                    obj.grabRigidbody.isKinematic = false;
                }
                
            }
            _grabbedObject = obj;
            GrabbedObject.Grabbed(this);
            if (colliderToDisable != null)
            {
                colliderToDisable.enabled = false;
            }
            // Non-player hands stop collisions between every collider under the hand and every
            // collider under the object, plus the owner's armour colliders, so the held item does
            // not push against its holder.
            if (isPlayer == false) {
                IgnoreArmorCollisions(obj);
                foreach (var s in GetComponentsInChildren<Collider>()) {
                    foreach (var s2 in obj.GetComponentsInChildren<Collider>()) {
                        Physics.IgnoreCollision(s, s2);
                    }
                }
            }
            if (GetComponent<FisticuffFist>() != null)
            {
                GetComponent<FisticuffFist>().FinishAttack();
            }

            // Back-hand grips re-anchor at anchorPoint and at the orient transform (or the body's
            // origin) and align the joint axes with the body's forward and up. For Giant owners,
            // all angular motion is then locked, even if the object asked for free rotation.
            if (GrabbedObject.isBackHandGrip) {
                joint.autoConfigureConnectedAnchor = false;
                joint.anchor = Vector3.zero;
                if (anchorPoint != null)
                {
                    joint.anchor = anchorPoint.localPosition;
                }

                if (GrabbedObject.grabOrientTransform != null)
                {
                    joint.connectedAnchor = GrabbedObject.grabOrientTransform.localPosition;
                }
                else {
                    joint.connectedAnchor = Vector3.zero;
                }
                joint.axis = transform.InverseTransformDirection(joint.connectedBody.transform.forward);
                joint.secondaryAxis = transform.InverseTransformDirection(joint.connectedBody.transform.up);

                if (owner != null && owner.type == SpecialEnemyType.Giant) {
                    joint.angularYMotion = joint.angularXMotion = joint.angularZMotion = ConfigurableJointMotion.Locked;
                }

            } else if (GrabbedObject.isFrontHandGrip && isPlayer)
            {
    
                // A player's front grip gets a very stiff X angular drive, capped at 50000 force,
                // in XYAndZ mode; FixedUpdate then steers it through targetRotation on every step.
                JointDrive angularDrive = joint.angularXDrive;
                angularDrive.positionSpring = 5e+20f;
                angularDrive.positionDamper = 3e+19f;
                angularDrive.maximumForce = 50000f;
                joint.angularXDrive = angularDrive;
                joint.rotationDriveMode = RotationDriveMode.XYAndZ;
            }
                if (visualModel != null) {
                if (GrabbedObject.hideHandModelOnGrab) {
                    visualModel.SetActive(false);
                }else {
                    visualModel.SetActive(true);
                }
            }




        }
    }

    /// <summary>
    /// Needs owner to be set, which Awake does only for non-player hands; the cost is object
    /// colliders × armour pieces × their colliders.
    /// </summary>
    void IgnoreArmorCollisions(Grabbable obj) {
        foreach (var s in obj.GetComponentsInChildren<Collider>()) {
            foreach (var s2 in owner.GetComponentsInChildren<ArmorPiece>()) {
                foreach (var s3 in s2.colliders)
                {
                    Physics.IgnoreCollision(s, s3);
                }
            }
        }
    }

    /// <summary>
    /// Locks all six degrees of freedom. resetAxis reads connectedBody, so it must already be
    /// connected. With lockrotaion false, rotation is freed but pulled back by a slerp spring of
    /// 100000 with damper 20.
    /// </summary>
    public void SetupJointGrabRigid(bool resetAxis = false,bool lockrotaion = true)
    {
        joint.angularZMotion = joint.zMotion = joint.angularYMotion = joint.yMotion = joint.angularXMotion = joint.xMotion = ConfigurableJointMotion.Locked;


        if (resetAxis)
        {
            joint.axis = joint.connectedBody.transform.up;
            joint.secondaryAxis = joint.connectedBody.transform.right;
        }
        if (lockrotaion == false)
        {

            joint.angularZMotion = joint.angularYMotion = joint.angularXMotion = ConfigurableJointMotion.Free;
            JointDrive angularDrive = joint.slerpDrive;
            angularDrive.positionSpring = 100000;

            angularDrive.positionDamper = 20;
            joint.slerpDrive = angularDrive;
            joint.rotationDriveMode = RotationDriveMode.Slerp;
        }
    }

    /// <summary>
    /// Locks translation and frees rotation with a zero slerp spring, so the object swings with
    /// only damping of 20. The anchor is the hand's position in the body's local frame with x and y
    /// zeroed; for example, (0.1, 0.2, 0.5) becomes (0, 0, 0.5).
    /// </summary>
    public void SetupJointGrabBackHand(Rigidbody grabRigidbody)
    {
        joint.angularZMotion = joint.zMotion = joint.angularYMotion = joint.yMotion = joint.angularXMotion = joint.xMotion = ConfigurableJointMotion.Locked;
        joint.angularZMotion = joint.angularYMotion = joint.angularXMotion = ConfigurableJointMotion.Free;
        JointDrive angularDrive = joint.slerpDrive;
        angularDrive.positionSpring = 0;

        angularDrive.positionDamper = 20;
        joint.slerpDrive = angularDrive;
        joint.rotationDriveMode = RotationDriveMode.Slerp;
        joint.autoConfigureConnectedAnchor = false;
        Vector3 relativePos = grabRigidbody.transform.InverseTransformPoint(this.transform.position);
        relativePos.y = relativePos.x = 0;
        joint.anchor = relativePos;
        joint.connectedAnchor = Vector3.zero;
    }

    /// <summary>
    /// Baselines written by SetupJointGrabWobbly and scaled by GripStrength in FixedUpdate; they
    /// keep the values from the most recent wobbly setup.
    /// </summary>
    float defaultSlerpSpring;
    float defaultPosSpring;
    /// <summary>
    /// Frees every axis and holds the object through springs instead. The linear spring is 150000
    /// for limbs and 10000 otherwise; bonusDamping adds a damper of 1500; a force cap is applied
    /// only when wobblyMaxForce is positive.
    /// </summary>
    public void SetupJointGrabWobbly(Grabbable obj)
    {

        joint.angularZMotion = joint.zMotion = joint.angularYMotion = joint.yMotion = joint.angularXMotion = joint.xMotion = ConfigurableJointMotion.Free;
        JointDrive drive = joint.xDrive;

        if (obj.isLimb)
        {
            drive.positionSpring = 150000f;
        }
        else {
            drive.positionSpring = 10000f;
        }
        if (obj.bonusDamping) {
            drive.positionDamper = 1500f;
        }
        if (obj.wobblyMaxForce > 0) {
            drive.maximumForce = obj.wobblyMaxForce;
        }
        
        defaultPosSpring = drive.positionSpring;
        joint.xDrive = joint.yDrive = joint.zDrive = drive;
        joint.rotationDriveMode = RotationDriveMode.Slerp;
        JointDrive angularDrive = joint.slerpDrive;
        // Nested choice: player hands use 3000000 with bonusDamping or 10000000 without it, and
        // other hands use 100000.
        defaultSlerpSpring = angularDrive.positionSpring = isPlayer ? (obj.bonusDamping) ? 3000000 : 10000000 : 100000;

        angularDrive.positionDamper = 20;
        joint.slerpDrive = angularDrive;
    }

    /// <summary>
    /// Kinematic holds are unparented, made dynamic again and return early, leaving
    /// colliderToDisable untouched. Joint holds destroy the joint and pass on a release velocity.
    /// </summary>
    public void LetGo()
    {

        if (GrabbedObject != null)
        {
            if (visualModel != null) {
                visualModel.gameObject.SetActive(true);
            }
            if (GrabbedObject.kinematicGrab && !isPlayer) {
                GrabbedObject.transform.parent = null;
                GrabbedObject.grabbedBy = null;
                GrabbedObject.grabRigidbody.isKinematic = false;
                GrabbedObject.LetGo(this);

                _grabbedObject = null;
                return;
            }
            else {
                // Destroy only takes effect at the end of the frame, so joint is nulled here for a
                // grab in the same frame to create a new one.
                GameObject.Destroy(joint);
                joint = null;
                GrabbedObject.LetGo(this);

                if (GrabbedObject.GetComponent<Arrow>() == null)
                {
                    // Release velocity is the mean of the hand's smoothed velocity and the body's
                    // own; for example, 4 and 2 on one axis give 3. Arrows keep their own
                    // velocity.
                    GrabbedObject.grabRigidbody.velocity = (averageVelocity + GrabbedObject.grabRigidbody.velocity) * 0.5f;
                }
                if (isPlayer && GrabbedObject.GetComponent<WeaponHandle>() != null)
                {
                    GrabbedObject.GetComponent<WeaponHandle>().weaponBase.thrownTime = Time.time;
                }
            }
            // Cleared only after the velocity step, because that step reads GrabbedObject.
            GrabbedObject = null;

            if (colliderToDisable != null)
            {
                colliderToDisable.enabled = true;
            }


        }
    }

    private void CreateJoint(Grabbable obj)
    {
        // Added to this hand's GameObject with 10000 springs on all linear drives and slerp
        // rotation mode; GrabObject overrides much of this straight afterwards.
        joint = gameObject.AddComponent<ConfigurableJoint>();

        JointDrive drive = joint.xDrive;
        drive.positionSpring = 10000;

        joint.xDrive = joint.yDrive = joint.zDrive = drive;
        joint.rotationDriveMode = RotationDriveMode.Slerp;
        if (anchorPoint != null)
        {
            joint.anchor = anchorPoint.localPosition;
        }
        else {
            joint.anchor = Vector3.zero;
        }
    }

    private void CreateTwoHandedJoint(Grabbable obj) //currently not used
    {
        joint = obj.gameObject.AddComponent<ConfigurableJoint>();
        joint.connectedBody = GetComponent<Rigidbody>();
        JointDrive drive = joint.xDrive;
        joint.anchor = obj.transform.InverseTransformPoint(this.transform.position);
    
    
        if (anchorPoint != null)
        {
            joint.anchor = anchorPoint.localPosition;
        }
    }
}
