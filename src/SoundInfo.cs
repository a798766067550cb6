using UnityEngine;

/// <summary>
/// One named sound of a bank; a play picks one of its clips at random.
/// </summary>
[System.Serializable]
public class SoundInfo {
	public string name;
	public AudioClip[] clips;
}
