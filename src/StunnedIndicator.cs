/*
 * Animates a spinning stun marker whose stars wobble and leave trails. Show sets showing and
 * activates the object, after which Update eases trail times toward 0.15 s and scale toward one.
 * Hide clears showing, and Update then shrinks the object and deactivates it once it is small.
 */
using UnityEngine;

public class StunnedIndicator : MonoBehaviour
{
		public float rotSpeed;

		public float wobbleAmount;

		public float wobbleSpeed;

		public float starRotSpeed;

		private float wobbleCounter;

		public GameObject[] stars;

		public bool showing;

		private void Update()
		{
				base.transform.Rotate(new Vector3(0f, rotSpeed * Time.deltaTime, 0f), Space.World);
				wobbleCounter += Time.deltaTime * wobbleSpeed;
				// The two stars bob in opposite phase; Update reads stars[0] and stars[1], so the
				// array needs at least two entries.
				Vector3 localPosition = stars[0].transform.localPosition;
				localPosition.y = Mathf.Sin(wobbleCounter) * wobbleAmount;
				stars[0].transform.localPosition = localPosition;
				stars[0].transform.Rotate(new Vector3(0f, starRotSpeed * Time.deltaTime, 0f), Space.World);
				localPosition = stars[1].transform.localPosition;
				localPosition.y = (0f - Mathf.Sin(wobbleCounter)) * wobbleAmount;
				stars[1].transform.localPosition = localPosition;
				stars[1].transform.Rotate(new Vector3(0f, starRotSpeed * Time.deltaTime, 0f), Space.World);
				if (showing)
				{
						foreach (GameObject star in stars)
						{
								star.GetComponent<TrailRenderer>().time = Mathf.Lerp(star.GetComponent<TrailRenderer>().time, 0.15f, Time.deltaTime);
						}
						base.transform.localScale = Vector3.Lerp(base.transform.localScale, Vector3.one, Time.deltaTime * 3f);
				}
				else
				{
						foreach (GameObject star in stars)
						{
								star.GetComponent<TrailRenderer>().time = Mathf.Lerp(star.GetComponent<TrailRenderer>().time, 0f, Time.deltaTime * 5f);
						}
						base.transform.localScale = Vector3.Lerp(base.transform.localScale, Vector3.zero, Time.deltaTime * 5f);
						// Vector3.one has magnitude about 1.73, so the object deactivates once its
						// scale falls below about 12% of full.
						if (base.transform.localScale.magnitude < 0.2f)
						{
								base.gameObject.SetActive(false);
						}
				}
		}

		public void Show()
		{
				showing = true;
				base.gameObject.SetActive(true);
		}

		public void Hide()
		{
				showing = false;
				// Zeroing the trail times here removes the trails at once, before Update starts
				// the shrink.
				foreach (GameObject star in stars)
				{
						if (star)
						{
								star.GetComponent<TrailRenderer>().time = 0f;
						}
				}
		}
}
