/*
 * Serializable data for a cutscene: ordered parts, each with text, a head action, an optional
 * audio clip name and a player action that moves it on.
 */
using UnityEngine;

[System.Serializable]
public class Cutscene
{
	public CutscenePart[] parts;
}

[System.Serializable]
public class CutscenePart
{
	[TextArea(3, 5)]
	public string startText;

	public CompletionCriteria criteria;
	public HeadAction headAction;

	public string audioClipName;

	public enum CompletionCriteria { LookAtSign, HoldTrigger, Salute, HoldWeapon, HitHead, CelebrateVictory, UseLocomotion}

	public enum HeadAction { Talk, Laugh}

}
