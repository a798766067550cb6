// Stand-in for the Standard Assets' older CameraMotionBlur, which the game names without a namespace: settings only, no blur.
public class CameraMotionBlur : UnityStandardAssets.ImageEffects.PostEffectsBase {
	public float maxVelocity = 8f;
	public float velocityScale = 0.375f;
}
