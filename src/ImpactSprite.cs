/*
 * Keeps an impact sprite facing the main camera and shrinks it linearly from full scale to zero
 * over life seconds, then destroys it.
 */
using UnityEngine;

public class ImpactSprite : MonoBehaviour
{
		public float life = 0.3f;

		private float scale;

		private float startLife;

		private void Awake()
		{
				startLife = life;
		}

		private void Update()
		{
				base.transform.LookAt(MainCamera.Instance.transform);
				float t = life / startLife;
				life -= Time.deltaTime;
				base.transform.localScale = Vector3.one * t;
				if (life < 0f)
				{
						Object.Destroy(base.gameObject);
				}
		}
}
