/*
 * Looks up a trial's intro or victory cutscene by asset name and falls back to a random generic
 * cutscene with an error log.
 */
using UnityEngine;
using System.Collections.Generic;

public class CutsceneDirectory : MonoBehaviour 
{
	public List<CutsceneScriptable> genericCutscenes;
	public List<CutsceneScriptable> campaignCutscenes;

	public Cutscene GetVictoryCutscene(string trialName)
	{
		if (string.IsNullOrEmpty(trialName))
		{
			return GetDefaultVictoryCutscene();
		}

		// The match ignores case: trial "Arena" matches an asset named "CUTSCENE_ARENA". A
		// matching asset whose cutscene has no parts is skipped.
		string fullCutsceneName = "Cutscene_" + trialName;

		foreach(var campaignCutscene in campaignCutscenes)
		{
			if(campaignCutscene.name.ToUpper().Equals(fullCutsceneName.ToUpper()) && campaignCutscene.victoryCutscene.parts.Length>0)
			{
				return campaignCutscene.victoryCutscene;
			}
		}

		Debug.LogError("Could not find victory cutscene for " + trialName);

		return GetDefaultVictoryCutscene();
	}
	public Cutscene GetIntroCutscene(string trialName)
	{
		if (string.IsNullOrEmpty(trialName))
		{
			return GetDefaultIntroCutscene();
		}

		string fullCutsceneName = "Cutscene_" + trialName;

		foreach (var campaignCutscene in campaignCutscenes)
		{
			if (campaignCutscene.name.ToUpper().Equals(fullCutsceneName.ToUpper()) && campaignCutscene.startCutscene.parts.Length > 0)
			{
				return campaignCutscene.startCutscene;
			}
		}

		Debug.LogError("Could not find intro cutscene for " + trialName);

		return GetDefaultIntroCutscene();
	}

	/// <summary>
	/// genericCutscenes must not be empty, because both fallbacks index it at random.
	/// </summary>
	public Cutscene GetDefaultVictoryCutscene()
	{
		return genericCutscenes[Random.Range(0, genericCutscenes.Count)].victoryCutscene;
	}

	public Cutscene GetDefaultIntroCutscene()
	{
		return genericCutscenes[Random.Range(0, genericCutscenes.Count)].startCutscene;
	}
}
