/// <summary>
/// Four values, 0 to 3; an unset field holds Steel, 0.
/// </summary>
public enum ArmorType {
	Steel, Leather, Wood, Heavy
}
