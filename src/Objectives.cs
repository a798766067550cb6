/*
 * Tracks progress on one objective described by a serializable ObjectiveInfo. StyleAction and
 * Combo objectives count matching reports in progressI. Survive compares the time since Initialize
 * with amount, read as seconds. ToString shows nothing until Initialize runs. Update must be
 * called each frame so a Combo streak resets when it times out.
 */
using UnityEngine;

[System.Serializable]
public class ObjectiveInfo
{
	public enum Type
	{
		StyleAction,
		Survive,
		Combo,
	}

	public Type type;
	public StyleAction styleAction;

	public int amount;

	public float timeOut;

	public override string ToString ()
	{
		return type.ToString ();
	}

	public static string GetPromotionalBlurb (Type type)
	{
		// Every type falls to the default placeholder text.
		switch (type) {
		default:
			return "need promotional blurb for " + type.ToString ();
		}
	}

}

public class Objective
{
	public ObjectiveInfo info { get; private set; }

	public int progressI;

	public float startTime;

	bool initialized;

	public Objective (ObjectiveInfo info)
	{
		this.info = info;
	}

	public virtual bool IsComplete {
		get {
			// Survive stays incomplete until Initialize sets startTime. Every other type, Combo
			// included, completes once progressI reaches amount.
			switch (info.type) {
			case ObjectiveInfo.Type.Survive:
				if (startTime == 0) {
					return false;
				}
				return Time.time - startTime >= info.amount;
			default:
				return progressI >= info.amount;
			}
		}
	}

	public override string ToString ()
	{
		string s = string.Empty;
		if (initialized) {
			if (IsComplete) {
				// Any completed objective shows this same text.
				s += "Defeat all enemies";
			} else {
				switch (info.type) {
				case ObjectiveInfo.Type.StyleAction:
					s += info.styleAction.ToString () + " " + progressI + "/" + info.amount; 
					break;
				case ObjectiveInfo.Type.Survive:
					s += "Survive: " + ((float)info.amount - (Time.time - startTime)).ToString ("0");
					break;
				case ObjectiveInfo.Type.Combo:
					s += "Combo: (" + info.styleAction.ToString () + ") \n " + progressI + "/" + info.amount + "\n" + ComboTimeLeft.ToString ("0");
					break;
				default:
					s += info.type.ToString () + " " + progressI + "/" + info.amount; 
					break;
				}
			}
		}
		return s;
	}

	public void Update ()
	{
		if (info.type == ObjectiveInfo.Type.Combo && !IsComplete) {
			// Each matching Combo action moves startTime forward. With timeOut 3, a gap of more
			// than 3 s between matches resets progressI to 0.
			if (Time.time - startTime > info.timeOut) {
				progressI = 0;
			}
		}
	}

	public float ComboTimeLeft {
		get {
			return Mathf.Clamp ((info.timeOut - (Time.time - startTime)), 0, info.timeOut);
		}
	}

	public void Initialize ()
	{
		initialized = true;
		startTime = Time.time;
	}

	public void RegisterStyleAction (StyleAction act)
	{
		if (IsComplete) {
			return;
		}
		
		if (info.type == ObjectiveInfo.Type.StyleAction) {
			if (act == info.styleAction) {
				progressI++;

			}
		} else if (info.type == ObjectiveInfo.Type.Combo) {
			if (act == info.styleAction) {
				startTime = Time.time;
				progressI++;
			}
		}
		Debug.Log ("Checking objectives " + ToString ());
	}
}
