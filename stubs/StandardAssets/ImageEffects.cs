// Stand-in for Unity's Standard Assets image effects: components with their settings; no post-processing happens.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
	public class PostEffectsBase : MonoBehaviour {
		public virtual bool CheckResources() {
			return true;
		}
	}

	public class Grayscale : PostEffectsBase { }
}
