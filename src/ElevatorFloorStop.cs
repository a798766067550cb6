using UnityEngine;

/// <summary>
/// A floor the elevator can stop at; stop marks the height it stops at.
/// </summary>
[System.Serializable]
public class ElevatorFloorStop {
	public Transform stop;
}
