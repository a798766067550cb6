/*
 * Damage has an empty body, so calling it does nothing.
 */
using UnityEngine;

public class Damageable : MonoBehaviour
{
	public void Damage(Vector3 force, Vector3 pos, GameObject sender)
	{
	}
}
