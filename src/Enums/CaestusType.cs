/// <summary>
/// Eight values, 0 to 7, with None at 0 as default.
/// </summary>
public enum CaestusType {
	None, Punch, Wolverine, Grapple, Mobility, ThrowingKnife, Crossbow, CrabClaw
}
