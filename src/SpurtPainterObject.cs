using UnityEngine;

public class SpurtPainterObject : MonoBehaviour
{
		private float _ticker;

		public Transform PaintChild;

		private float BlobSize = 1.5f;

		private float SquirtDuration = 2f;

		private float SquirtAngleJitter = 30f;

		private float squirtDistance = 20f;

		private float squirtFreq = 0.05f;

		private float squirtDelayLeft;

		private Vector3 lastPos;

		private void Start()
		{
				_ticker = SquirtDuration;
		}

		private void Update()
		{
				_ticker -= Time.deltaTime;
				if (_ticker < 0f || Time.deltaTime == 0f)
				{
						return;
				}
				squirtDelayLeft -= Time.unscaledDeltaTime;
				// Velocity uses scaled delta time while the squirt timer uses unscaled time, so
				// squirts keep their rate in slow motion; while time stands still nothing squirts.
				// On the first frame lastPos is zero, and the forward direction stands in for
				// velocity.
				Vector3 velocity = (base.transform.position - lastPos) / Time.deltaTime;
				if (lastPos == Vector3.zero)
				{
						velocity = base.transform.forward;
				}
				lastPos = base.transform.position;
				if (squirtDelayLeft < 0f)
				{
						squirtDelayLeft = squirtFreq;
						PaintChild.localRotation = Quaternion.Euler(Random.Range(0f - SquirtAngleJitter, SquirtAngleJitter), Random.Range(0f - SquirtAngleJitter, SquirtAngleJitter), 0f);
						Debug.DrawRay(PaintChild.position, PaintChild.forward * squirtDistance);
						RaycastHit hitInfo;
						if (Physics.Raycast(PaintChild.position, PaintChild.forward, out hitInfo, squirtDistance, BloodController.BloodLayer))
						{
								BloodSprayableSurface surface = hitInfo.collider.GetComponent<BloodSprayableSurface>();
								if (surface != null)
								{
										// Blob scale averages closeness to the surface and the
										// remaining squirt time. A hit at 10 of 20 units with 1 of
										// 2 s left gives (0.5 + 0.5) × 0.5 = 0.5.
										float blobScale = (1f - hitInfo.distance / squirtDistance + _ticker / SquirtDuration) * 0.5f;
										surface.MakeBlob(hitInfo, BlobSize * blobScale, velocity);
								}
						}
				}
		}
}
