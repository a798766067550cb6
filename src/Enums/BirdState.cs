/// <summary>
/// Four states numbered 0 to 3; an unset field reads Resting.
/// </summary>
public enum BirdState {
	Resting, Flocking, ReturningToPosition, Feasting
}
