using UnityEngine;

/// <summary>
/// The mobility caestus model: its Animator loop runs at the given speed (0 stops it).
/// </summary>
public class MobilityCaestusAnim : MonoBehaviour
{
	Animator animator;

	public void SetSpeed(float speed)
	{
		// Looked up here: the model may still be switched off (its Awake not yet run) when a
		// speed is first set.
		if (animator == null)
			animator = GetComponent<Animator>();
		if (animator != null)
			animator.speed = Mathf.Max(0f, speed);
	}
}
