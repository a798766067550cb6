/*
 * Plays cutscenes part by part: types each part's text letter by letter, animates and voices the
 * emperor head, and advances when the player meets the part's criterion. Static Start methods pick
 * a cutscene through the directory and begin part 0. Update drives typing and criterion checks,
 * and rolls the scroll up or down once isFinished is set. Awake must run before any static call,
 * because they all go through the stored instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class TutorialController : MonoBehaviour
{
	//settings
	public NaziTalkingHead naziHead;
	public CutsceneDirectory cutsceneDirectory;

	public Text text;

	//internal
	Cutscene currentCutscene;
	CutscenePart currentPart;
	int partIndex = 0;

	static TutorialController instance;
	public static bool isFinished;

	public Canvas canvas;
	public SkinnedMeshRenderer emperorScroll;

	/// <summary>
	/// The number of letters shown so far; the rest stay in the text but are fully transparent.
	/// </summary>
	int letterProgress;
	float progressDelay;
	/// <summary>
	/// Counts down over all checks and is not reset by StartPart, so it delays only the first
	/// second of checking.
	/// </summary>
	float criteriaPassDelay = 1f;

	float letterProgressDelay;

	public bool debugPassCriteria;

	/// <summary>
	/// One flag for each completion criterion, indexed by enum value.
	/// </summary>
	public static bool[] haveCompletedTutorial = new bool[System.Enum.GetValues(typeof(CutscenePart.CompletionCriteria)).Length];

	float currentClipProgressDelay;

	public bool debugSkipTutorial = false;
	//static functions
	public static void StartVictoryCutscene(string trialName)
	{
		// The chosen cutscene must have at least one part. The victory voice starts after 2.5 s,
		// the intro after 1.5 s.
		instance.currentCutscene = instance.cutsceneDirectory.GetVictoryCutscene(trialName);
		instance.partIndex = 0;
		instance.StartPart(instance.currentCutscene.parts[0], 2.5f);
		isFinished = false;
	}
	public static void StartIntroCutscene(string trialName)
	{
		instance.currentCutscene = instance.cutsceneDirectory.GetIntroCutscene(trialName);
		instance.partIndex = 0;
		instance.StartPart(instance.currentCutscene.parts[0], 1.5f);
		isFinished = false;
	}
	public static void StartVictoryCutscene()
	{
		instance.currentCutscene = instance.cutsceneDirectory.GetDefaultVictoryCutscene();
		instance.partIndex = 0;
		instance.StartPart(instance.currentCutscene.parts[0], 2.5f);
		isFinished = false;
	}

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// After the last part, it sets isFinished, clears the text and idles the head.
	/// </summary>
	void AdvanceCutscenePart()
	{
		partIndex++;

		if (partIndex >= currentCutscene.parts.Length)
		{
			isFinished = true;
			text.text = string.Empty;
			naziHead.Idle();
		}
		else
		{
			StartPart(currentCutscene.parts[partIndex]);
		}
	}

	void Update()
	{
		if (!isFinished)
		{
			//roll up emperor scroll
			float blendAmt = emperorScroll.GetBlendShapeWeight(0);
			// The scroll blend moves 500 units per second, so a full 0–100 change takes 0.2 s.
			if (blendAmt > 0)
			{
				blendAmt = Mathf.MoveTowards(blendAmt, 0f, Time.deltaTime * 500);
				emperorScroll.SetBlendShapeWeight(0, blendAmt);
			}

			// A part can advance only when all its text is shown and the voice has stopped. It
			// then waits progressDelay (1 s) and needs the criterion to pass.
			if (letterProgress >= currentPart.startText.Length && !naziHead.IsAudioPlaying)
			{
				if (!naziHead.IsAudioPlaying)
				{
					naziHead.Idle();
				}
				progressDelay -= Time.deltaTime;

				if (progressDelay <= 0 && CheckCriteria(currentPart.criteria))
				{
					AdvanceCutscenePart();
				}
			}
			else if (letterProgress < currentPart.startText.Length)
			{
				if (currentPart.headAction == CutscenePart.HeadAction.Laugh)
				{
					naziHead.Laugh();
				}
				else if (currentPart.headAction == CutscenePart.HeadAction.Talk)
				{
					naziHead.AnimateTalk();
				}
				else
				{
					naziHead.Idle();
				}
				// Shows one more letter each time the delay runs out, then reloads the delay from
				// the part's rate.
				letterProgressDelay -= Time.deltaTime;

				if(letterProgressDelay<=0)
				{
					letterProgress++;
					letterProgressDelay = currentClipProgressDelay;
					SetText();
				}
			}
		}
		else
		{
			naziHead.Idle();

			// When finished in campaign play the scroll closes; in endless, party or trial modes
			// it stays open.
			if(!GameController.IsEndlessMode && !GameController.IsPartyMode && !GameController.IsTrialMode)
			{
				float blendAmt = emperorScroll.GetBlendShapeWeight(0);

				if (blendAmt < 100)
				{
					blendAmt = Mathf.MoveTowards(blendAmt, 100, Time.deltaTime*500);
					emperorScroll.SetBlendShapeWeight(0,blendAmt);
				}
			}
			// show the tutorial in other modes
			else
			{
				float blendAmt = emperorScroll.GetBlendShapeWeight(0);

				if (blendAmt > 0)
				{
					blendAmt = Mathf.MoveTowards(blendAmt, 0, Time.deltaTime*500);
					emperorScroll.SetBlendShapeWeight(0,blendAmt);
				}
			}


		}
	}
	void StartPart(CutscenePart part, float delay = 1f)
	{
		currentPart = part;
		progressDelay = 1f;
		letterProgress = 0;
		// Letters appear every 0.2 s unless a voice clip sets the rate.
		currentClipProgressDelay = letterProgressDelay = 0.2f;
		if (!string.IsNullOrEmpty(part.audioClipName))
		{
			AudioClip clip = LansaTor.SoundController.GetAudioClip(LansaTor.SoundController.EmperorSounds, part.audioClipName);

			naziHead.GetComponent<GvrAudioSource>().clip = clip;

			naziHead.GetComponent<GvrAudioSource>().PlayDelayed(delay);
			naziHead.AnimateTalk();
			if (clip != null && clip.length > 0)
			{
				float letters = part.startText.Length+1;
				// The rate spreads the clip over the letters plus one, within 0.01–0.1 s. A 3 s
				// clip over 59 letters gives 3 / 60 = 0.05 s. The first letter still waits 0.2 s.
				currentClipProgressDelay = Mathf.Clamp(clip.length / letters, 0.01f,0.1f);
				Debug.Log("Clip length: " + clip.length+" letters "+letters+ " prog delay "+ letterProgressDelay);
			}
		}
		else
		{
			// Without audio, talking lasts 0.1 s for each letter.
			naziHead.talkTime = part.startText.Length * 0.1f;
			naziHead.AnimateTalk();
		}

		// A salute part makes all enemies salute as soon as it starts.
		if(currentPart.criteria == CutscenePart.CompletionCriteria.Salute)
		{
			GameController.MakeAllEnemiesSalute();
		}
		SetText();
	}

	void SetText()
	{
		StringBuilder sb = new StringBuilder();
		if (currentPart.startText.Length > 0)
		{
			sb.Append(currentPart.startText.Substring(0, letterProgress));
			// The hidden remainder keeps the full text in place, so visible lines don't reflow as
			// letters appear.
			sb.Append("<color=#00000000>");
			sb.Append(currentPart.startText.Substring(letterProgress, currentPart.startText.Length - letterProgress));
			sb.Append("</color>");
		}
		text.text = sb.ToString();
	}
	/// <summary>
	/// In the editor, debugPassCriteria passes every criterion.
	/// </summary>
	bool CheckCriteria(CutscenePart.CompletionCriteria criteria)
	{
		if (debugPassCriteria && Application.isEditor)
		{
			return true;
		}
		Transform playerHead = GameController.PlayerHead;

		criteriaPassDelay -= Time.deltaTime;
		RaycastHit hitInfo;
		// Every criterion except CelebrateVictory also needs the player's gaze ray to hit
		// something on the LookTrigger layer; 1 << index turns the layer index into a mask.
		if (criteriaPassDelay < 0 && Physics.Raycast(playerHead.transform.position, playerHead.transform.forward, out hitInfo, 100000f, 1 << LayerMask.NameToLayer("LookTrigger")))
		{
			if (criteria == CutscenePart.CompletionCriteria.LookAtSign)
			{
				return true;
			}
			if (criteria == CutscenePart.CompletionCriteria.HoldTrigger)
			{
				if (GameController.Player.handLeft.fist.state == Fist.State.Punching || GameController.Player.handRight.fist.state == Fist.State.Punching)
				{
					return true;
				}
			}
			else if (criteria == CutscenePart.CompletionCriteria.Salute)
			{
				// Salute passes when either hand is above the head.
				if (GameController.Player.handLeft.transform.position.y > GameController.Player.head.transform.position.y ||
					GameController.Player.handRight.transform.position.y > GameController.Player.head.transform.position.y)
				{
					return true;
				}
			}
			else if (criteria == CutscenePart.CompletionCriteria.HoldWeapon)
			{
				if (GameController.Player.handLeft.fist.grabHand.GrabbedObject != null || GameController.Player.handRight.fist.grabHand.GrabbedObject != null)
				{
					return true;
				}
			}
			else if (criteria == CutscenePart.CompletionCriteria.HitHead && naziHead.wasHit)
			{
				return true;
			}
		}
		// This is checked without the gaze test, and needs both hands above the head.
		if(criteria == CutscenePart.CompletionCriteria.CelebrateVictory)
		{
			if (GameController.Player.handLeft.transform.position.y > GameController.Player.head.transform.position.y)
			{
				if (GameController.Player.handRight.transform.position.y > GameController.Player.head.transform.position.y)
				{
					return true;
				}
			}
		}
		return false;
	}


}
