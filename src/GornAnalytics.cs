using UnityEngine;
using System.Collections.Generic;
using System.Linq;

#if UNITY_ANALYTICS && !UNITY_WEBGL
using UnityEngine.Analytics;
#endif

using System;
using System.Xml.Serialization;

public static class GornAnalytics  {
	public static void TrialPlayed(string trialLevel, bool wasVictorious, float duration) {
#if UNITY_ANALYTICS  && !UNITY_WEBGL
		string trialData = "TrialPlayed";
		Dictionary<string, object> postData = new Dictionary<string, object>();

		postData.Add("TrialName", trialLevel);
		postData.Add("Result", wasVictorious ? "Won" : "Lost");
		postData.Add("Duration", duration);
		Analytics.CustomEvent(trialData, postData);
#endif
	}

	public static void RoundStarted(PlayerProgress progress, LevelSetupInfo lsi, bool simulation = false) {
	}

	public static void RoundFinished (Result result) {
	}

	public static string CountStyleActions (Result res) {
		string aggregateString = string.Empty;

		Array enumValues = Enum.GetValues (typeof(StyleAction));
		foreach (StyleAction action in enumValues) {
			int count = res.styleActions.Count (a => a == action);
			if (count > 0) {
				aggregateString += action.ToString () + "=" + count + ",";
			}
		}
		return aggregateString;
	}

	public static string CountInventory (PlayerProgress prog) {
		string aggregateString = string.Empty;

		Array enumValues = Enum.GetValues (typeof(PlayerInventoryItem));
		foreach (PlayerInventoryItem playerItem in enumValues) {
			string seg = playerItem.ToString () + "=";
			int count = prog.inventory.Count (a => a == playerItem);
			if (count > 0) {
				aggregateString += seg + count.ToString () + ",";
			}
		}
		return aggregateString;
	}
}
