/// <summary>
/// Four modes numbered 0 to 3; an unset field reads Gorn.
/// </summary>
public enum MovementMode {
	Gorn, GornTouchpadPress, InferiorTouchpad, InferiorTouchpadControllerOriented
}
