/*
 * Spawns the crowd heads once, then runs their laughing, cheering, booing, mumbling and item
 * throwing at the player. Start fills a list of heads at random seats and stores a single static
 * instance. Every static method reads that instance, so none of them has effect before Start has
 * run. A mood value, changed only through AdjustMood, moves the crowd between Neutral, Angry and
 * Excited; an Angry crowd keeps throwing rocks until it calms down. Update drives debug triggers,
 * idle chatter, punishment while the player zaps the emperor, and a one-off insult after a long
 * silence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LansaTor;
using UnityEngine.UI;

public class CrowdController : MonoBehaviour
{

	public enum MoodState { Angry,Neutral,Excited}

	public PrefabHolder prefabHolder;

	public MoodState moodState=MoodState.Neutral;

	/// <summary>
	/// Mood runs from 0 to 100 and starts at 15, between the angry threshold of 10 and the excited
	/// threshold of 19, so a new crowd is Neutral.
	/// </summary>
	private float moodValue = 15f;
	private float angryValue = 10f;
	float exciteValue{ get { return 19f; } }

	[Range(0,1f)]
	public float laughProb;

	public bool testLaugh;
	public bool testCheer;

	public float talkTimer = 0;
	public float talkTimerMin;
	public float talkTimerMax;

	public bool testGiveWeapon;
	public WeaponType testGiveWeaponType;
	float timeSinceLastLaugh;

	List<NaziTalkingHead> heads;

	/// <summary>
	/// Set at the end of Start; the static API works only on this one controller.
	/// </summary>
	static CrowdController instance;
	bool haveInsulted = false;
	float aggro = 0;

	/// <summary>
	/// Kept so a new anger or coin routine can stop the previous one before it starts.
	/// </summary>
	System.Collections.IEnumerator angerRoutine;
	System.Collections.IEnumerator coinRoutine;
	public bool testCoinShower;
	float zapDelay = 1f;
	void Start ()
	{
		heads = new List<NaziTalkingHead>();
		haveInsulted = true;

		foreach (var seat in GetComponentsInChildren<CrowdPersonSeat>())
		{
			// The spawn chance is rolled once for each seat. The default is random; outside
			// random/test play it grows with rank, for example rank 3 gives 0.4 + 3 × 0.075 =
			// 0.625.
			float chance = UnityEngine.Random.Range(0.4f, 1f);
			if (!GameController.IsRandomOrTest)
			{
				chance = 0.4f + (MetagameController.PlayerProgress.RankInt * 0.075f);
			}
			// This check comes last, so demo builds always use the round-based chance, for example
			// round 2 gives 0.35.
			if (MetagameController.IsDemo)
			{
				chance = 0.25f + (GameController.roundNumber * 0.05f);
			}
			if (UnityEngine.Random.value < chance)
			{
				var head = Instantiate(prefabHolder.crowdPerson, seat.transform.position, seat.transform.rotation);
				heads.Add(head);
				head.transform.parent = this.transform;
			}
		}

		// The instance is assigned only after all heads are spawned.
		instance = this;
	}

	#region Behavior
	public void LaughLight()
	{
		Laugh(0.2f);
	}
	public void Laugh()
	{
		Laugh(UnityEngine.Random.Range(0.2f, 0.8f));
	}
	public static void LaughDelayed ( float delay)
	{	
		instance.Invoke("Laugh", delay); 
	}

	public static float ExciteValue
	{
		get
		{
			if (instance != null)
			{
				return instance.exciteValue;
			}
			else
			{
				Debug.LogError("CrowdController instance was null");
				return 0f;
			}
		}
	}

	/// <summary>
	/// Each head rolls independently, so the probability sets the share of heads that laugh.
	/// Clearing haveInsulted and the silence timer re-arms the insult in Update.
	/// </summary>
	public static void Laugh(float probability)
	{
		if (instance != null)
		{
			instance.haveInsulted = false;
			foreach (var head in instance.heads)
			{
				if (UnityEngine.Random.value < probability)
				{
					head.Laugh(true);
				}
			}
			instance.timeSinceLastLaugh = 0;
		}
	}
	/// <summary>
	/// Each chosen head starts after its own random 0–2.5 s delay, so the crowd does not react in
	/// unison.
	/// </summary>
	public static void Cheer(float probability)
	{
		if (instance != null)
		{
			foreach (var head in instance.heads)
			{
				if (UnityEngine.Random.value < probability)
				{
					head.Invoke("Cheer", UnityEngine.Random.Range(0f, 2.5f));
				}
			}
		}
	}
	public static void Boo(float probability)
	{
		if (instance != null)
		{
			foreach (var head in instance.heads)
			{
				if (UnityEngine.Random.value < probability)
				{
					head.Invoke("Boo", UnityEngine.Random.Range(0f, 2.5f));
				}
			}
		}
	}


	/// <summary>
	/// Returns null before Start. At least one head must exist, because the index comes from an
	/// empty range otherwise.
	/// </summary>
	public static Transform GetRandomCrowdTransform()
	{
		if (instance == null)
		{
			return null;
		}
		return instance.heads[UnityEngine.Random.Range(0, instance.heads.Count)].transform;
	}

	#endregion

	void Update ()
	{
		if (testLaugh)
		{
			testLaugh = false;
			Laugh(laughProb);
		}
		if (testCheer)
		{
			testCheer = false;
			Cheer(laughProb);
		}
		if(testCoinShower)
		{
			testCoinShower = false;
			StartCoroutine(GivePlayerCoinShower());
		}

		// The next chatter gap adds up to 1 s on top of the range, growing 0.1 s for each second
		// since the last laugh; 5 s of silence adds 0.5 s.
		talkTimer -= Time.deltaTime;
		if (talkTimer < 0 && heads.Count > 0)
		{
			var head = heads[UnityEngine.Random.Range(0, heads.Count)];
			head.Mumble(heads[UnityEngine.Random.Range(0, heads.Count)].transform);
			talkTimer = UnityEngine.Random.Range(talkTimerMin, talkTimerMax+Mathf.Clamp(timeSinceLastLaugh*0.1f,0,1));
		}

		if (testGiveWeapon)
		{
			testGiveWeapon = false;
			GivePlayerWeapon(testGiveWeaponType);
		}

		// While the player keeps zapping, a rock follows every 0.5–2.5 s; the first one comes
		// after the leftover delay, which starts at 1 s.
		if(GameController.Player!=null && GameController.Player.IsZappingEmperor())
		{
			zapDelay -= Time.deltaTime;
			if(zapDelay < 0)
			{
				PunishPlayer();
				zapDelay = UnityEngine.Random.Range(0.5f, 2.5f);
			}
		}

		timeSinceLastLaugh += Time.deltaTime;
		// This fires once after 12.5 s without a laugh. It fires again only after Laugh or
		// ResetLaughAndInsult clears haveInsulted; since Start sets it true, nothing fires until
		// then.
		if(!haveInsulted && timeSinceLastLaugh>12.5f)
		{
			haveInsulted = true;
			//chance of laughter
			if(GroupAIController.SomeoneSay("Insult", Head.Expression.Smile))
			{
				// An 85% chance of a light laugh 1.2 s later, which itself re-arms the insult
				// through Laugh.
				if (UnityEngine.Random.value < 0.85f)
				{
					Invoke("LaughLight", 1.2f);
				}
			}
		}

		//debug
		if(Application.isEditor && Input.GetKeyDown(KeyCode.F5))
		{
			timeSinceLastLaugh = 0;
			Debug.Log("Showering");
			SetupCoinShower();
		}
	}

	public static void ResetLaughAndInsult()
	{
		instance.haveInsulted = false;
		instance.timeSinceLastLaugh = 0;
	}

	public static MoodState GetCurrentMood()
	{
		return instance.moodState;
	}
	/// <summary>
	/// When no level setup exists, mood is left unchanged. Each call makes at most one state
	/// change, and Angry and Excited reach each other only through Neutral.
	/// </summary>
	public static void AdjustMood(float change)
	{
		if(GameController.currentLevelSetup==null)
		{
			//tutorial/training levels no crowd anger
			return;
		}
		instance.moodValue += change;
		instance.moodValue = Mathf.Clamp(instance.moodValue, 0, 100);

		// Leaving a state needs a 5-point margin. Angry starts below 10 and returns to Neutral at
		// 15 or more; Excited starts at 19 and returns to Neutral below 14.
		float switchStateDeadZone = 5f;

		// Starting a new anger routine first stops the old one, so rocks never come from two loops
		// at once.
		if (instance.moodValue < instance.angryValue && instance.moodState == MoodState.Neutral)
		{
			instance.moodState = MoodState.Angry;
			//make an anger coroutine
			if (instance.angerRoutine!=null)
			{
				instance.StopCoroutine(instance.angerRoutine);
			}

			instance.angerRoutine = ResolveAnger(switchStateDeadZone);
			instance.StartCoroutine(instance.angerRoutine);
		}
		else if(instance.moodValue>=instance.exciteValue && instance.moodState== CrowdController.MoodState.Neutral)
		{
			instance.moodState = MoodState.Excited;
			GameController.NotifyStyleAction(StyleAction.CrowdPleaser, Vector3.zero);
		}
		//jump back up///jump back down
		else if (instance.moodValue >=instance.angryValue + switchStateDeadZone && instance.moodState==MoodState.Angry)
		{
			instance.moodState = MoodState.Neutral;
		}
		else if (instance.moodValue < instance.exciteValue- switchStateDeadZone && instance.moodState == CrowdController.MoodState.Excited)
		{
			instance.moodState = MoodState.Neutral;
		}
	}

	/// <summary>
	/// Throws one rock right away, then another every waitTimer seconds (5 from AdjustMood), for as
	/// long as the mood stays Angry.
	/// </summary>
	static System.Collections.IEnumerator ResolveAnger(float waitTimer)
	{
		while (instance.moodState == MoodState.Angry)
		{
			PunishPlayer();
			yield return new WaitForSeconds(waitTimer);
		}
		instance.angerRoutine = null;
	}

	public static void PunishPlayer()
	{
		GivePlayerWeapon(WeaponType.SpikedRock, true);
	}
	/// <summary>
	/// Stops any running shower first, so only one tracked shower is active.
	/// </summary>
	public static void SetupCoinShower()
	{
		if (instance.coinRoutine != null)
		{
			instance.StopCoroutine(instance.coinRoutine);
		}
		instance.coinRoutine = GivePlayerCoinShower();
		instance.StartCoroutine(instance.coinRoutine);
	}
	/// <summary>
	/// The limit is taken again on each pass and is at least 50 coins, 0.1 s apart, so a shower
	/// lasts 5 s or more.
	/// </summary>
	private static System.Collections.IEnumerator GivePlayerCoinShower()
	{
		for(int i = 0; i < Mathf.Max(instance.heads.Count, GameController.StyleActionCount, 50); i++)
		{
			GivePlayerACoin();
			yield return new WaitForSeconds(0.1f);
		}
		instance.coinRoutine = null;
	}

	internal static void GivePlayerACoin()
	{
		var head = instance.heads[UnityEngine.Random.Range(0, instance.heads.Count)];
		head.ThrowCoinAt(GameController.PlayerHead);
	}

	internal static void GivePlayerAnArrow()
	{
		var head = instance.heads[UnityEngine.Random.Range(0, instance.heads.Count)];
		for (int j = 0; head.isThrowing && j < 100; j++)
		{
			head = instance.heads[UnityEngine.Random.Range(0, instance.heads.Count)];
		}
		head.ThrowArrowAt(GameController.PlayerHead);
	}
	/// <summary>
	/// Tries up to 100 more random heads to find one that is not throwing; if all are busy, the
	/// last pick throws anyway. The heads list must not be empty.
	/// </summary>
	internal static void GivePlayerWeapon(WeaponType type, bool boo = false)
	{
		var head = instance.heads[UnityEngine.Random.Range(0, instance.heads.Count)];
		for (int j = 0; head.isThrowing && j < 100; j++)
		{
			head = instance.heads[UnityEngine.Random.Range(0, instance.heads.Count)];
		}

		head.ThrowWeaponAt(GameController.PlayerHead, type,boo);
	}


	internal static void GivePlayerAKnife()
	{
		var head = instance.heads[UnityEngine.Random.Range(0, instance.heads.Count)];
		for (int j = 0; head.isThrowing && j < 100; j++)
		{
			head = instance.heads[UnityEngine.Random.Range(0, instance.heads.Count)];
		}
		head.ThrowKnifeAt(GameController.PlayerHead);
	}
}
