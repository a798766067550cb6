/*
 * Swaps this renderer's shared material for pinataMaterial at start when pinata mode is on.
 */
using UnityEngine;

public class PinataMaterialSwitcher : MonoBehaviour
{
		public Material pinataMaterial;

		private void Start()
		{
				if (Options.Instance.pinataMode)
				{
						GetComponent<Renderer>().sharedMaterial = pinataMaterial;
				}
		}
}
