/// <summary>
/// An unlock of the old rank system; only the type of PlayerProgress's obsolete unlocks list.
/// </summary>
[System.Serializable]
public class PlayerUnlock {
}
