/*
 * Animates a pair of door leaves for an arena entrance, either swinging them about their local y
 * axis or sliding them along local x, always in opposite directions. Update opens them while
 * shouldBeOpen or dudeIsStuckInside holds. Otherwise it closes them and sets isReadyToSpawn once a
 * leaf is back within 1 degree or 1 unit of its closed pose. Every 2–4 s it looks for a living
 * Enemy near spawnPoint and holds the doors open while one is there.
 */
using UnityEngine;

public class TwoSidedArenaDoor : ArenaDoor
{
    public Transform leftDoor;
    public Transform rightDoor;
    public bool swing;

    /// <summary>
    /// Closed poses captured in Start; the opening offsets are applied relative to them.
    /// </summary>
    private float defaultXPosLeft;
    private float defaultXPosRight;
    private float defaultYRotLeft;
    private float defaultYRotRight;

    protected override void Start()
    {
        defaultXPosLeft = leftDoor.localPosition.x;
        defaultXPosRight = rightDoor.localPosition.x;

        defaultYRotLeft = leftDoor.localRotation.eulerAngles.y;
        defaultYRotRight = rightDoor.localRotation.eulerAngles.y;
    }

    protected override void Update()
    {
        if (shouldBeOpen || dudeIsStuckInside)
        {
            if (swing)
            {
                Quaternion rotTarget = leftDoor.localRotation;
                // The left leaf turns by minus lowerDistance and the right by plus, so they open
                // in opposite directions; at 25 degrees per second, a 90 degree opening takes 3.6
                // s. Euler with zero x and z also drives any x or z tilt to zero.
                Quaternion desiredRot = Quaternion.Euler(0.0f, defaultYRotLeft - lowerDistance, 0.0f);
                rotTarget = Quaternion.RotateTowards(rotTarget, desiredRot, 25.0f * Time.deltaTime);
                leftDoor.localRotation = rotTarget;
            }
            else
            {
                Vector3 posTarget = leftDoor.localPosition;
                
                Vector3 desiredPos = posTarget;
                // Sliding changes only local x: the left leaf moves by plus lowerDistance and the
                // right by minus, at 25 units per second.
                desiredPos.x = defaultXPosLeft + lowerDistance;

                posTarget = Vector3.MoveTowards(posTarget, desiredPos, 25.0f * Time.deltaTime);
                leftDoor.localPosition = posTarget;
            }

            if (swing)
            {
                Quaternion rotTarget = rightDoor.localRotation;
                Quaternion desiredRot = Quaternion.Euler(0.0f, defaultYRotRight + lowerDistance, 0.0f);
                rotTarget = Quaternion.RotateTowards(rotTarget, desiredRot, 25.0f * Time.deltaTime);
                rightDoor.localRotation = rotTarget;
            }
            else
            {
                Vector3 posTarget = rightDoor.localPosition;
                
                Vector3 desiredPos = posTarget;
                desiredPos.x = defaultXPosRight - lowerDistance;

                posTarget = Vector3.MoveTowards(posTarget, desiredPos, 25.0f * Time.deltaTime);
                rightDoor.localPosition = posTarget;
            }
            
            // The sound plays only on the first open frame after the doors became ready, and only
            // while shouldBeOpen is set; opening purely for a stuck enemy is silent.
            if (isReadyToSpawn && shouldBeOpen)
            {
                LansaTor.SoundController.PlaySoundEffect("ArenaDoorOpen", 0.75f, transform.position);
            }
            // Cleared on every open frame, so the doors must close again before isReadyToSpawn can
            // return.
            isReadyToSpawn = false;
        }
        else
        {
            if (swing)
            {
                Quaternion rotTarget = leftDoor.localRotation;
                Quaternion desiredRot = Quaternion.Euler(0.0f, defaultYRotLeft, 0.0f);
                rotTarget = Quaternion.RotateTowards(rotTarget, desiredRot, 25.0f * Time.deltaTime);
                leftDoor.localRotation = rotTarget;

                // In swing mode, either leaf within 1 degree of closed makes the door ready.
                if (Quaternion.Angle(leftDoor.localRotation, desiredRot) < 1.0f)
                {
                    isReadyToSpawn = true;
                }
            }
            else
            {
                Vector3 posTarget = leftDoor.localPosition;
                
                Vector3 desiredPos = posTarget;
                desiredPos.x = defaultXPosLeft;

                posTarget = Vector3.MoveTowards(posTarget, desiredPos, 25.0f * Time.deltaTime);
                leftDoor.localPosition = posTarget;

                // In slide mode, a left leaf within 1 unit of its closed x makes the door ready.
                if (Vector3.Distance(posTarget, desiredPos) < 1.0f)
                {
                    isReadyToSpawn = true;
                }
            }

            if (swing)
            {
                Quaternion rotTarget = rightDoor.localRotation;
                Quaternion desiredRot = Quaternion.Euler(0.0f, defaultYRotRight, 0.0f);
                rotTarget = Quaternion.RotateTowards(rotTarget, desiredRot, 25.0f * Time.deltaTime);
                rightDoor.localRotation = rotTarget;

                if (Quaternion.Angle(rightDoor.localRotation, desiredRot) < 1.0f)
                {
                    isReadyToSpawn = true;
                }
            }
            else
            {
                Vector3 posTarget = rightDoor.localPosition;
                
                Vector3 desiredPos = posTarget;
                desiredPos.x = defaultXPosRight;

                posTarget = Vector3.MoveTowards(posTarget, desiredPos, 25.0f * Time.deltaTime);
                rightDoor.localPosition = posTarget;

                if (Vector3.Distance(posTarget, desiredPos) < 1.0f && isReadyToSpawn)
                {
                    isReadyToSpawn = true;
                }
            }
        }

        // The stuck check runs whether the doors are open or closed.
        stuckDudeCheckDelay -= Time.deltaTime;
        if (stuckDudeCheckDelay < 0)
        {
            stuckDudeCheckDelay = Random.Range(2f, 4f);
            dudeIsStuckInside = false;
            // Sphere of radius 18 centred 10 units above the spawn point; any collider of a living
            // Enemy keeps the doors open until a later check finds none.
            Collider[] cols = Physics.OverlapSphere(spawnPoint.position + Vector3.up * 10, 18.0f);
            foreach (Collider col in cols)
            {
                Enemy e = col.GetComponentInParent<Enemy>();
                if (e != null && !e.dead)
                {
                    dudeIsStuckInside = true;
                    break;
                }
            }
        }
    }
}
