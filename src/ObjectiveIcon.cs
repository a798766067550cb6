using UnityEngine;

/// <summary>
/// The sprite an objective display shows for an objective of that style action.
/// </summary>
[System.Serializable]
public class ObjectiveIcon {
	public StyleAction styleAction;
	public Sprite image;
}
