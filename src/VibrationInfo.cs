/// <summary>
/// Mutable rumble pulse: a strength and the seconds left, which Fist counts down.
/// </summary>
public class VibrationInfo
{
    public float timeLeft;
    public float strength;
}
