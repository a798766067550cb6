/*
 * Keeps this object turned toward lookAtTransform when one is set; pressing L toggles the turning
 * on and off.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
		private bool looking = true;

		public Transform lookAtTransform;

		private void Start()
		{
		}

		private void Update()
		{
				if (lookAtTransform != null && looking)
				{
						base.transform.LookAt(lookAtTransform);
				}
				if (Input.GetKeyDown(KeyCode.L))
				{
						looking = !looking;
				}
		}
}
