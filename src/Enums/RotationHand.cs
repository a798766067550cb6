/// <summary>
/// Five values, 0 to 4; None, at 0, is the default.
/// </summary>
public enum RotationHand {
	None, LeftHand, RightHand, LeftHandSmooth, RightHandSmooth
}
