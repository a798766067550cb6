/*
 * Serializable spring, damper and maximum force settings for a joint drive.
 */
using UnityEngine;

[System.Serializable]
public class JointDriveInfo
{
    public float spring;
    public float damper;
    public float maxForce;
}
