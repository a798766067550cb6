/*
 * Tests the metagame rules by calling the live MetagameController directly. They cover the
 * player's round loadout, budget-driven endless enemies and waves, champion gear, and the
 * recording of unlocks, trials and round results. The static helpers rebuild the generator's sums
 * from the config: Pieces maps each armour slot to its flag on an enemy, Cost prices what an enemy
 * carries, and CheapestMissingPart finds the cheapest thing it could still have bought. Most tests
 * first load the title so PlayerProgress and Config exist. They then change progress or custom
 * rules in place and call the generator, so each assertion sees those changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MetagameTests
{
	/// <summary>
	/// One entry per armour slot, reading the matching bool on an EnemySetupInfo. Worn, AllBut,
	/// Cost and CheapestMissingPart all index it, so a config armour type without an entry here
	/// makes Pieces[a.type] throw KeyNotFoundException.
	/// </summary>
	static readonly Dictionary<EnemyArmorPieceType, System.Func<EnemySetupInfo, bool>> Pieces = new Dictionary<EnemyArmorPieceType, System.Func<EnemySetupInfo, bool>> {
		{ EnemyArmorPieceType.helmet, e => e.helmet }, { EnemyArmorPieceType.breastPlate, e => e.breastPlate },
		{ EnemyArmorPieceType.belt, e => e.belt },
		{ EnemyArmorPieceType.leftPauldron, e => e.leftPauldron }, { EnemyArmorPieceType.rightPauldron, e => e.rightPauldron },
		{ EnemyArmorPieceType.leftUpperBracer, e => e.leftUpperBracer }, { EnemyArmorPieceType.rightUpperBracer, e => e.rightUpperBracer },
		{ EnemyArmorPieceType.leftLowerBracer, e => e.leftLowerBracer }, { EnemyArmorPieceType.rightLowerBracer, e => e.rightLowerBracer },
		{ EnemyArmorPieceType.leftHandArmor, e => e.leftHandArmor }, { EnemyArmorPieceType.rightHandArmor, e => e.rightHandArmor },
		{ EnemyArmorPieceType.leftThighArmor, e => e.leftThighArmor }, { EnemyArmorPieceType.rightThighArmor, e => e.rightThighArmor },
		{ EnemyArmorPieceType.leftKneePad, e => e.leftKneepad }, { EnemyArmorPieceType.rightKneePad, e => e.rightKneepad },
		{ EnemyArmorPieceType.leftShinArmor, e => e.leftShinArmor }, { EnemyArmorPieceType.rightShinArmor, e => e.rightShinArmor },
		{ EnemyArmorPieceType.leftFootArmor, e => e.leftFootArmor }, { EnemyArmorPieceType.rightFootArmor, e => e.rightFootArmor }
	};

	/// <summary>
	/// The set of slots whose flag is true, so tests compare armour as unordered sets.
	/// </summary>
	static HashSet<EnemyArmorPieceType> Worn(EnemySetupInfo e)
	{
		return new HashSet<EnemyArmorPieceType>(Pieces.Where(p => p.Value(e)).Select(p => p.Key));
	}

	/// <summary>
	/// Every slot in Pieces except the given ones; with no arguments it returns the full set.
	/// </summary>
	static HashSet<EnemyArmorPieceType> AllBut(params EnemyArmorPieceType[] missing)
	{
		return new HashSet<EnemyArmorPieceType>(Pieces.Keys.Except(missing));
	}

	/// <summary>
	/// Read fresh on each access, so it reflects whatever progress the loaded scene holds or a test
	/// has changed.
	/// </summary>
	static PlayerProgress Progress
	{
		get { return MetagameController.PlayerProgress; }
	}

	static int RankInt
	{
		get { return Progress.RankInt; }
	}

	/// <summary>
	/// Config entries whose rankRequired is at or below the current progress rank; an entry needing
	/// rank 3 counts once RankInt reaches 3.
	/// </summary>
	static EnemyWeaponMetaInfo[] UnlockedWeapons
	{
		get { return MetagameController.Config.enemyWeaponUnlocks.Where(w => w.rankRequired <= RankInt).ToArray(); }
	}

	static EnemyArmorMetaInfo[] UnlockedArmour
	{
		get { return MetagameController.Config.enemyArmorUnlocks.Where(a => a.rankRequired <= RankInt).ToArray(); }
	}

	/// <summary>
	/// Difficulty of the first config entry for this weapon type, or 0 when the config lists none.
	/// </summary>
	static int WeaponPoints(EnemyWeaponType weapon)
	{
		EnemyWeaponMetaInfo info = MetagameController.Config.enemyWeaponUnlocks.FirstOrDefault(w => w.type == weapon);
		return info == null ? 0 : info.difficulty;
	}

	/// <summary>
	/// The per-point armour price the tests expect for each armour type; any type other than Steel
	/// and Heavy, Leather included, costs 0.65.
	/// </summary>
	static float ArmourPointCost(ArmorType type)
	{
		switch (type)
		{
		case ArmorType.Steel:
			return 1.5f;
		case ArmorType.Heavy:
			return 1.75f;
		}
		return 0.65f;
	}

	/// <summary>
	/// Total spend on an enemy: both hands' weapon points, plus the summed difficulty of every
	/// config armour piece it wears times the per-point price. For example, weapons worth 2 and 1
	/// and worn pieces summing to 4 give 2 + 1 + 4 × 0.65 = 5.6 at the leather price.
	/// </summary>
	static float Cost(EnemySetupInfo e, float perArmourPoint)
	{
		// Summed over the whole unlock list, not only what the rank has unlocked, and scaled once
		// as a float, so no rounding happens here.
		int armourPoints = MetagameController.Config.enemyArmorUnlocks.Where(a => Pieces[a.type](e)).Sum(a => a.difficulty);
		return WeaponPoints(e.rightHandWeapon) + WeaponPoints(e.leftHandWeapon) + armourPoints * perArmourPoint;
	}

	/// <summary>
	/// The cheapest part the enemy could still have bought (a weapon for a free hand, an armour piece it lacks).
	/// </summary>
	static float CheapestMissingPart(EnemySetupInfo e, float perArmourPoint)
	{
		// Each unlocked piece the enemy lacks is priced at the same per-point rate Cost uses.
		List<float> costs = UnlockedArmour.Where(a => !Pieces[a.type](e)).Select(a => a.difficulty * perArmourPoint).ToList();
		// A free hand makes the cheapest unlocked weapon a candidate; UnlockedWeapons must then be
		// non-empty, since Min on an empty sequence throws.
		if (e.rightHandWeapon == EnemyWeaponType.None || e.leftHandWeapon == EnemyWeaponType.None)
			costs.Add(UnlockedWeapons.Min(w => w.difficulty));
		// With nothing left to buy this returns float.MaxValue, so the could-not-afford-more
		// checks always pass for a fully equipped enemy.
		return costs.Count == 0 ? float.MaxValue : costs.Min();
	}

	static List<EnemySetupInfo> EndlessEnemies(int count, float budget, int rank)
	{
		List<EnemySetupInfo> enemies = new List<EnemySetupInfo>();
		for (int i = 0; i < count; i++)
		{
			// Each enemy gets its own copy of the budget, so the enemies are independent samples
			// and the leftover written back through ref is discarded.
			float left = budget;
			enemies.Add(MetagameController.GetSingleEnemySetupForEndless(ref left, rank));
		}
		return enemies;
	}

	static List<EnemySetupInfo> Champions(ChampionType champion, int count)
	{
		List<EnemySetupInfo> champions = new List<EnemySetupInfo>();
		// Passes true on every call; the tests named for endless champions use this helper, while
		// the fixed-gear champion test calls GetChampionESI with one argument.
		for (int i = 0; i < count; i++)
			champions.Add(MetagameController.GetChampionESI(champion, true));
		return champions;
	}

	static void StartTitle(Play play)
	{
		play.Load("Title");
	}

	/// <summary>
	/// An arena with the custom rules on for the round, so the rules reach the endless generator.
	/// </summary>
	static ShittyOptions StartWithCustomRules(Play play)
	{
		// The setup is assigned after the load, and the tests then call the generator directly
		// with these custom rules on.
		play.Load(MetagameController.STANDARD_ARENA);
		GameController.currentLevelSetup = new LevelSetupInfo { gameMode = GameMode.Endless, shittyOptionsEnabled = true };
		// Returns the live options object, so field changes made by the caller apply to every
		// later generator call in the test.
		return Options.Instance.ShittyOptions;
	}

	// Job 12: the random round's loadout

	[Fact]
	public void ARandomRoundShowsUnseenWeaponsFirstOnceThenOneFromEachPoolUpToFive()
	{
		using (Play play = new Play())
		{
			// The primary pool; the other owned weapons are Bow, Shield and Gladius, and two of
			// those start unseen.
			PlayerInventoryItem[] primary = { PlayerInventoryItem.Sword, PlayerInventoryItem.Axe, PlayerInventoryItem.Mace };
			PlayerProgress saved = new PlayerProgress();
			saved.inventory.AddRange(primary);
			saved.inventory.AddRange(new[] { PlayerInventoryItem.Bow, PlayerInventoryItem.Shield, PlayerInventoryItem.Gladius });
			saved.unlockedButUnseenWeapons.AddRange(new[] { PlayerInventoryItem.Gladius, PlayerInventoryItem.Bow });
			// Saved before the arena loads, so the round starts from this progress.
			FileIO.SaveProgress(saved);
			GameController.roundNumber = 2;

			play.Load(MetagameController.STANDARD_ARENA);
			play.Run(0.2f);
			List<PlayerInventoryItem> loadout = GameController.currentLevelSetup.playerWeapons;
			// The two unseen weapons lead the loadout, Bow before Gladius. After them comes a
			// primary weapon, then Shield, which is the only non-primary weapon not yet used, then
			// another primary weapon: five distinct in all.
			Assert.Equal(new[] { PlayerInventoryItem.Bow, PlayerInventoryItem.Gladius }, loadout.Take(2));
			Assert.Contains(loadout[2], primary);
			Assert.Equal(PlayerInventoryItem.Shield, loadout[3]);
			Assert.Contains(loadout[4], primary);
			Assert.Equal(5, loadout.Distinct().Count());
			// Showing the unseen weapons empties the list in live progress, so the second round
			// treats Bow and Gladius as ordinary owned weapons.
			Assert.Empty(Progress.unlockedButUnseenWeapons);

			// Cleared so that the loadout read next can only come from the second load.
			GameController.currentLevelSetup = null;
			play.Load(MetagameController.STANDARD_ARENA);
			play.Run(0.2f);
			loadout = GameController.currentLevelSetup.playerWeapons;
			// With nothing unseen, slot 0 is a primary weapon, slot 1 is always Bow and slot 2 is
			// Shield or Gladius.
			Assert.Contains(loadout[0], primary);
			Assert.Equal(PlayerInventoryItem.Bow, loadout[1]);
			Assert.Contains(loadout[2], new[] { PlayerInventoryItem.Shield, PlayerInventoryItem.Gladius });
			Assert.Equal(5, loadout.Distinct().Count());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TheLoadoutKeepsEveryUnseenWeaponAndHoldsNoMoreThanIsOwned()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			PlayerInventoryItem[] six = { PlayerInventoryItem.Sword, PlayerInventoryItem.Axe, PlayerInventoryItem.Spear,
				PlayerInventoryItem.Bow, PlayerInventoryItem.Shield, PlayerInventoryItem.ThrowingKnife };
			// Six unseen weapons and nothing owned: all six go into the loadout in descending enum
			// order, one more than the five of a normal round.
			Progress.unlockedButUnseenWeapons.AddRange(six);
			LevelSetupInfo lsi = new LevelSetupInfo();
			MetagameController.SetupPlayerWeapons(lsi);
			Assert.Equal(six.OrderByDescending(w => w), lsi.playerWeapons);

			// The second setup holds only these three newly owned weapons, in the order they were
			// added, and none of the six from before.
			Progress.inventory.AddRange(new[] { PlayerInventoryItem.Mace, PlayerInventoryItem.Warhammer, PlayerInventoryItem.ArmorBreaker });
			lsi = new LevelSetupInfo();
			MetagameController.SetupPlayerWeapons(lsi);
			Assert.Equal(new[] { PlayerInventoryItem.Mace, PlayerInventoryItem.Warhammer, PlayerInventoryItem.ArmorBreaker }, lsi.playerWeapons);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Job 14: endless enemies

	[Fact]
	public void EndlessEnemiesGetOnlyWeaponsAndArmourThePlayersRankHasUnlocked()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			// The rank argument is 3, but no champions are beaten yet. At budget 100 every enemy
			// can afford all it is allowed, so each wears exactly helmet and breastplate and holds
			// only sword, axe or shield.
			List<EnemySetupInfo> rankOne = EndlessEnemies(30, 100f, 3);
			Assert.All(rankOne, e => Assert.Equal(new HashSet<EnemyArmorPieceType> { EnemyArmorPieceType.helmet, EnemyArmorPieceType.breastPlate }, Worn(e)));
			EnemyWeaponType[] rankOneWeapons = { EnemyWeaponType.Sword, EnemyWeaponType.Axe, EnemyWeaponType.Shield };
			Assert.All(rankOne, e => { Assert.Contains(e.rightHandWeapon, rankOneWeapons); Assert.Contains(e.leftHandWeapon, rankOneWeapons); });
			// Over 30 enemies, shields should appear more often in the left hand and swords more
			// often in the right.
			Assert.True(rankOne.Count(e => e.leftHandWeapon == EnemyWeaponType.Shield) > rankOne.Count(e => e.rightHandWeapon == EnemyWeaponType.Shield));
			Assert.True(rankOne.Count(e => e.rightHandWeapon == EnemyWeaponType.Sword) > rankOne.Count(e => e.leftHandWeapon == EnemyWeaponType.Sword));

			// Adding beaten champions is the only change before the second batch, and it alone
			// unlocks the left pauldron, spear and mace.
			Progress.defeatedChampions.AddRange(new[] { ChampionType.Berserker, ChampionType.Achilles });
			List<EnemySetupInfo> rankThree = EndlessEnemies(30, 100f, 3);
			Assert.All(rankThree, e => Assert.Contains(EnemyArmorPieceType.leftPauldron, Worn(e)));
			Assert.Contains(rankThree, e => e.rightHandWeapon == EnemyWeaponType.Spear || e.leftHandWeapon == EnemyWeaponType.Spear);
			Assert.Contains(rankThree, e => e.rightHandWeapon == EnemyWeaponType.Mace || e.leftHandWeapon == EnemyWeaponType.Mace);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AnEndlessEnemySpendsNoMoreThanItsBudgetAndHandsBackTheRest()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			// Every pairing of these four ranks and five budgets is checked.
			foreach (int rank in new[] { 1, 3, 6, 10 })
			{
				foreach (float budget in new[] { 0.5f, 2f, 5f, 12f, 100f })
				{
					float left = budget;
					EnemySetupInfo e = MetagameController.GetSingleEnemySetupForEndless(ref left, rank);
					// The effective per-point armour price is the base price plus twice the speed
					// bonus; Steel with speedBonus 0.02 gives 1.5 + 0.04 = 1.54.
					float perPoint = ArmourPointCost(e.armorType) + e.speedBonus * 2;
					// The leftover written back must equal the budget minus what the enemy
					// carries, within three decimals, and must not go below zero.
					Assert.Equal(budget - Cost(e, perPoint), left, 3);
					Assert.True(left > -0.001f);
					// Nothing still missing may fit in the leftover, which shows the enemy spent
					// as far as its budget allowed.
					Assert.True(CheapestMissingPart(e, perPoint) > left - 0.001f);
					// The difficulty tally truncates each armour piece's scaled cost separately: a
					// piece of difficulty 3 at 0.65 adds (int)1.95 = 1.
					int tally = WeaponPoints(e.rightHandWeapon) + WeaponPoints(e.leftHandWeapon) +
						UnlockedArmour.Where(a => Pieces[a.type](e)).Sum(a => (int)(a.difficulty * perPoint));
					Assert.Equal(tally, e.difficulty);
					// A speed bonus only appears above rank 4 with more than 10 to spend, and it
					// is at most 0.035 per rank, for example 0.35 at rank 10.
					if (rank <= 4 || budget <= 10f)
						Assert.Equal(0f, e.speedBonus);
					else
						Assert.InRange(e.speedBonus, 0f, 0.035f * rank);
				}
			}
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EndlessArmourTurnsSteelAboveRankFiveAndHeavyAboveRankEight()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			// Forty enemies per rank at budget 5; the set of armour types seen for each rank is
			// compared.
			System.Func<int, HashSet<ArmorType>> types = rank => new HashSet<ArmorType>(EndlessEnemies(40, 5f, rank).Select(e => e.armorType));
			Assert.Equal(new HashSet<ArmorType> { ArmorType.Leather }, types(5));
			// Steel joins from rank 6 and Heavy from rank 9, while Leather stays possible at every
			// rank.
			Assert.Equal(new HashSet<ArmorType> { ArmorType.Leather, ArmorType.Steel }, types(6));
			Assert.Equal(new HashSet<ArmorType> { ArmorType.Leather, ArmorType.Steel }, types(8));
			Assert.Equal(new HashSet<ArmorType> { ArmorType.Leather, ArmorType.Steel, ArmorType.Heavy }, types(9));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void CustomRulesPriceOrTakeAwayEnemyArmourAndTakeAwayTheirWeapons()
	{
		using (Play play = new Play())
		{
			ShittyOptions rules = StartWithCustomRules(play);
			// Full custom armour at rank 3 with budget 3 yields Heavy armour priced at 0.5 per
			// point rather than 1.75, and the enemy still spends as far as it can.
			rules.enemyArmor = 1f;
			float budget = 3f;
			EnemySetupInfo heavy = MetagameController.GetSingleEnemySetupForEndless(ref budget, 3);
			Assert.Equal(ArmorType.Heavy, heavy.armorType);
			Assert.Equal(3f - Cost(heavy, 0.5f), budget, 3);
			Assert.True(CheapestMissingPart(heavy, 0.5f) > budget - 0.001f);

			// With no armour, every enemy still carries a right-hand weapon.
			rules.enemyArmor = 0f;
			Assert.All(EndlessEnemies(10, 100f, 3), e => { Assert.Empty(Worn(e)); Assert.NotEqual(EnemyWeaponType.None, e.rightHandWeapon); });

			rules.enemyArmor = 0.5f;
			// With weapons off, both hands are empty while the half armour setting still puts
			// armour on.
			rules.enemyWeapons = false;
			Assert.All(EndlessEnemies(10, 100f, 3), e => {
				Assert.Equal(EnemyWeaponType.None, e.rightHandWeapon);
				Assert.Equal(EnemyWeaponType.None, e.leftHandWeapon);
				Assert.NotEmpty(Worn(e));
			});
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EndlessWavesGrowWithTheWaveNumber()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			// Forty waves per wave number, compared as a set of sizes, so every listed size must
			// appear at least once.
			System.Func<int, HashSet<int>> sizes = rank => new HashSet<int>(Enumerable.Range(0, 40).Select(i => MetagameController.GenerateEndlessWave(rank).enemies.Count));
			// Wave numbers of 1 or below give a single enemy. The range widens to 1 to 4 by wave 4
			// and is 2 to 5 from wave 5, still the same at wave 12.
			Assert.Equal(new HashSet<int> { 1 }, sizes(-2));
			Assert.Equal(new HashSet<int> { 1 }, sizes(0));
			Assert.Equal(new HashSet<int> { 1 }, sizes(1));
			Assert.Equal(new HashSet<int> { 1, 2 }, sizes(2));
			Assert.Equal(new HashSet<int> { 1, 2, 3, 4 }, sizes(4));
			Assert.Equal(new HashSet<int> { 2, 3, 4, 5 }, sizes(5));
			Assert.Equal(new HashSet<int> { 2, 3, 4, 5 }, sizes(12));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void CustomAggressionMultipliesTheWaveButLeavesAtLeastOneEnemy()
	{
		using (Play play = new Play())
		{
			ShittyOptions rules = StartWithCustomRules(play);
			rules.enemyAggression = 1f;
			// Aggression 1 turns wave 1's single enemy into four, and wave 2's one or two enemies
			// into four or eight.
			Assert.All(Enumerable.Range(0, 10), i => Assert.Equal(4, MetagameController.GenerateEndlessWave(1).enemies.Count));
			Assert.Equal(new HashSet<int> { 4, 8 }, new HashSet<int>(Enumerable.Range(0, 30).Select(i => MetagameController.GenerateEndlessWave(2).enemies.Count)));

			rules.enemyAggression = 0f;
			// Aggression 0 cuts wave 4 down to exactly one enemy, never none.
			Assert.All(Enumerable.Range(0, 20), i => Assert.Single(MetagameController.GenerateEndlessWave(4).enemies));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void WaveOneGetsTwoPointsWhileOtherWavesGetTheRankFormula()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			for (int i = 0; i < 20; i++)
			{
				EnemySetupInfo waveOne = MetagameController.GenerateEndlessWave(1).enemies.Single();
				// Wave 1's lone enemy costs at most 2 at the leather price.
				Assert.True(Cost(waveOne, 0.65f) <= 2.001f);
				EnemySetupInfo waveZero = MetagameController.GenerateEndlessWave(0).enemies.Single();
				// Wave 0's lone enemy lacks nothing unlocked, so its budget covered a full kit.
				Assert.Equal(float.MaxValue, CheapestMissingPart(waveZero, 0.65f));
			}
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void AWaveSharesItsBudgetEvenlyAndPassesWhatAnEnemyCouldNotSpendToTheNext()
	{
		using (Play play = new Play())
		{
			ShittyOptions rules = StartWithCustomRules(play);
			rules.enemyAggression = 1f;
			const int wave = 2;
			for (int seed = 1; seed <= 20; seed++)
			{
				// Seeding, drawing the roll and seeding again hands the test the generator's own
				// roll, provided the generator's first draw is Random.Range(3f, 10f).
				Random.InitState(seed);
				float roll = Random.Range(3f, 10f);
				Random.InitState(seed);
				List<EnemySetupInfo> enemies = MetagameController.GenerateEndlessWave(wave).enemies;
				int count = enemies.Count;
				// The wave budget is wave × roll + 15, less 4 for each enemy after the first; roll
				// 5 with four enemies gives 2 × 5 + 15 − 12 = 13.
				float remaining = wave * roll + 15 - (count - 1) * 4;
				for (int i = 0; i < count; i++)
				{
					// Each enemy but the last is offered an even share of what remains, and the
					// last is offered all of it. Of 13 the first is offered 3.25; if it spends 3,
					// the next is offered 10 / 3 ≈ 3.33.
					float offered = i == count - 1 ? remaining : remaining / (count - i);
					float cost = Cost(enemies[i], 1f);
					// The starting budget can be negative, for example roll 3 with eight enemies
					// gives 6 + 15 − 28 = −7, so the offer is clamped at 0.
					Assert.True(cost <= Mathf.Max(offered, 0f) + 0.001f);
					// Whatever the enemy left unspent, which passes on to the next enemy, must be
					// smaller than anything it still lacks.
					Assert.True(CheapestMissingPart(enemies[i], 1f) > offered - cost - 0.001f);
					remaining -= cost;
				}
			}
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void WithChampionsAlwaysOnEveryEndlessWaveBringsABeatenChampionAndTheCrabAsTheBerserker()
	{
		using (Play play = new Play())
		{
			PlayerProgress saved = new PlayerProgress();
			saved.defeatedChampions.Add(ChampionType.Crab);
			FileIO.SaveProgress(saved);
			// Progress, options and setup are all set before the death pit loads, so its endless
			// waves run with champions always on.
			Options.Instance.ShittyOptions.championFrequency = ChampionFrequency.Always;
			GameController.currentLevelSetup = new LevelSetupInfo { gameMode = GameMode.Endless, shittyOptionsEnabled = true };
			play.Load(MetagameController.DEATH_PIT);
			Assert.True(play.RunUntil(() => GameController.GateIsDown, 20f));
			Assert.True(play.RunUntil(() => GameController.GetEnemies().Count == 2, 5f));
			// Once the gate is down, the wave holds a standard enemy and the beaten Crab, which
			// endless brings as a Berserker, with nothing left queued.
			Assert.Equal(new[] { SpecialEnemyType.Standard, SpecialEnemyType.Berserker }, GameController.GetEnemies().Select(e => e.type));
			Assert.Empty(GameController.instance.queuedEnemies);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Champions

	[Fact]
	public void ChampionsOutsideEndlessComeInTheirOwnGear()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			// Every armour slot the config can unlock; Mountain and Defender wear all of them.
			HashSet<EnemyArmorPieceType> unlockList = new HashSet<EnemyArmorPieceType>(MetagameController.Config.enemyArmorUnlocks.Select(a => a.type));

			EnemySetupInfo achilles = MetagameController.GetChampionESI(ChampionType.Achilles);
			Assert.Equal(AllBut(EnemyArmorPieceType.leftKneePad, EnemyArmorPieceType.leftShinArmor, EnemyArmorPieceType.leftFootArmor), Worn(achilles));
			Assert.Equal(EnemyWeaponType.Shield, achilles.leftHandWeapon);

			EnemySetupInfo mountain = MetagameController.GetChampionESI(ChampionType.Mountain);
			Assert.Equal(SpecialEnemyType.Mountain, mountain.type);
			Assert.Equal(0.4f, mountain.speedBonus);
			Assert.Equal(0f, mountain.combatDelay);
			Assert.Equal(unlockList, Worn(mountain));
			Assert.Equal(EnemyWeaponType.GiantFlail, mountain.rightHandWeapon);

			EnemySetupInfo defender = MetagameController.GetChampionESI(ChampionType.Defender);
			Assert.Equal(ArmorType.Steel, defender.armorType);
			Assert.Equal(unlockList, Worn(defender));
			Assert.Equal(EnemyWeaponType.ArmorBreaker, defender.rightHandWeapon);

			EnemySetupInfo fencer = MetagameController.GetChampionESI(ChampionType.Fencer);
			Assert.Equal(ArmorType.Steel, fencer.armorType);
			// Removed only after the Defender check, because Fencer wears the same full set minus
			// the breastplate.
			unlockList.Remove(EnemyArmorPieceType.breastPlate);
			Assert.Equal(unlockList, Worn(fencer));

			Assert.Equal(EnemyWeaponType.Badger, MetagameController.GetChampionESI(ChampionType.BadgerMancer).leftHandWeapon);
			Assert.Equal(EnemyWeaponType.TowerShield, MetagameController.GetChampionESI(ChampionType.Giant).leftHandWeapon);
			Assert.Equal(SpecialEnemyType.Crab, MetagameController.GetChampionESI(ChampionType.Crab).type);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EndlessAchillesLosesOneOfFourArmourSetsAndSometimesHisShield()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			HashSet<EnemyArmorPieceType>[] sets = {
				AllBut(EnemyArmorPieceType.leftKneePad, EnemyArmorPieceType.leftShinArmor, EnemyArmorPieceType.leftFootArmor),
				AllBut(EnemyArmorPieceType.rightKneePad, EnemyArmorPieceType.rightShinArmor, EnemyArmorPieceType.rightFootArmor),
				AllBut(EnemyArmorPieceType.rightHandArmor, EnemyArmorPieceType.rightLowerBracer, EnemyArmorPieceType.rightUpperBracer),
				AllBut(EnemyArmorPieceType.leftHandArmor, EnemyArmorPieceType.leftLowerBracer, EnemyArmorPieceType.leftUpperBracer)
			};
			List<EnemySetupInfo> all = Champions(ChampionType.Achilles, 60);
			// The index of the one armour set each Achilles matches, or -1 from FindIndex when
			// none does.
			List<int> lost = all.Select(e => System.Array.FindIndex(sets, s => s.SetEquals(Worn(e)))).ToList();
			Assert.DoesNotContain(-1, lost);
			Assert.Equal(new[] { 0, 1, 2, 3 }, lost.Distinct().OrderBy(i => i));
			// Over 60 draws, losing the left leg set should come up more often than losing the
			// right leg set.
			Assert.True(lost.Count(i => i == 0) > lost.Count(i => i == 1));
			// The shield is present in some draws and absent in others, while the right hand
			// always holds a sword.
			Assert.Contains(all, e => e.leftHandWeapon == EnemyWeaponType.Shield);
			Assert.Contains(all, e => e.leftHandWeapon == EnemyWeaponType.None);
			Assert.All(all, e => Assert.Equal(EnemyWeaponType.Sword, e.rightHandWeapon));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EndlessChampionsVaryTheirWeapons()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			// Each call builds 80 fresh champions, so each set holds every weapon seen in that
			// hand.
			System.Func<ChampionType, HashSet<EnemyWeaponType>> right = c => new HashSet<EnemyWeaponType>(Champions(c, 80).Select(e => e.rightHandWeapon));
			System.Func<ChampionType, HashSet<EnemyWeaponType>> left = c => new HashSet<EnemyWeaponType>(Champions(c, 80).Select(e => e.leftHandWeapon));
			Assert.Equal(new HashSet<EnemyWeaponType> { EnemyWeaponType.Sword, EnemyWeaponType.Mace, EnemyWeaponType.Axe, EnemyWeaponType.ArmorBreaker }, right(ChampionType.Defender));
			Assert.Equal(new HashSet<EnemyWeaponType> { EnemyWeaponType.TowerShield }, left(ChampionType.Defender));
			Assert.Equal(new HashSet<EnemyWeaponType> { EnemyWeaponType.GreatAxe, EnemyWeaponType.Warhammer, EnemyWeaponType.Halberd, EnemyWeaponType.GiantFlail }, right(ChampionType.Giant));
			Assert.Equal(new HashSet<EnemyWeaponType> { EnemyWeaponType.TowerShield, EnemyWeaponType.None }, left(ChampionType.Giant));
			Assert.Equal(new HashSet<EnemyWeaponType> { EnemyWeaponType.Warhammer, EnemyWeaponType.GreatSword, EnemyWeaponType.GiantFlail }, right(ChampionType.Mountain));
			Assert.Equal(new HashSet<EnemyWeaponType> { EnemyWeaponType.None }, left(ChampionType.Mountain));
			Assert.Equal(new HashSet<EnemyWeaponType> { EnemyWeaponType.None }, left(ChampionType.BadgerMancer));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EndlessGetsNoChampionBeforeOneIsBeatenAndTheCrabComesAsTheBerserker()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			// With no champion beaten, endless offers no champion at all.
			Assert.Null(MetagameController.GetChampionEnemyForEndless());

			Progress.defeatedChampions.Add(ChampionType.Crab);
			// Beating the Crab always yields a Berserker; once the Giant is also beaten, both
			// types appear over 20 draws.
			Assert.All(Enumerable.Range(0, 10), i => Assert.Equal(SpecialEnemyType.Berserker, MetagameController.GetChampionEnemyForEndless().type));

			Progress.defeatedChampions.Add(ChampionType.Giant);
			HashSet<SpecialEnemyType> types = new HashSet<SpecialEnemyType>(Enumerable.Range(0, 20).Select(i => MetagameController.GetChampionEnemyForEndless().type));
			Assert.Equal(new HashSet<SpecialEnemyType> { SpecialEnemyType.Berserker, SpecialEnemyType.Giant }, types);
			Assert.Empty(Engine.Exceptions);
		}
	}

	// Jobs 3, 5, 6, 15: unlocks, trials and the round's result

	[Fact]
	public void UnlocksAndCompletedTrialsAreRecordedOnce()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			MetagameController.AddItemUnlock(PlayerInventoryItem.Spear);
			// A repeat unlock is logged as an error and not added a second time.
			MetagameController.AddItemUnlock(PlayerInventoryItem.Spear);
			Assert.Equal(new[] { PlayerInventoryItem.Spear }, Progress.inventory);
			Assert.Contains("Error: Tried to unlock Spear twice!", Engine.LogLines);

			MetagameController.AddCompletedTrial("Trial3");
			MetagameController.AddCompletedTrial("Trial3");
			Assert.Contains("Error: Tried to complete trial Trial3 twice!", Engine.LogLines);

			// The log length is taken here so the next calls can be shown to log nothing.
			int lines = Engine.LogLines.Count;
			MetagameController.RegisterTrialCompleted("Trial1");
			MetagameController.RegisterTrialCompleted("Trial2");
			// RegisterTrialCompleted matches names case-insensitively and silently skips those
			// already recorded, here TRIAL1 and Trial3.
			MetagameController.RegisterTrialCompleted("TRIAL1");
			MetagameController.RegisterTrialCompleted("Trial3");
			Assert.Equal(new[] { "Trial3", "Trial1", "Trial2" }, Progress.completedTrials);
			// Only a newly recorded trial becomes the last completed one, so it stays Trial2.
			Assert.Equal("Trial2", MetagameController.LastCompletedTrial);
			Assert.Equal(lines, Engine.LogLines.Count);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void EachGloveIsUnlockedByItsOwnItem()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			Dictionary<CaestusType, PlayerInventoryItem> items = new Dictionary<CaestusType, PlayerInventoryItem> {
				{ CaestusType.Punch, PlayerInventoryItem.PunchCaestus }, { CaestusType.Wolverine, PlayerInventoryItem.ClawCaestus },
				{ CaestusType.Grapple, PlayerInventoryItem.GrappleCaestus }, { CaestusType.Mobility, PlayerInventoryItem.MobilityCaestus },
				{ CaestusType.ThrowingKnife, PlayerInventoryItem.ThrowingKnifeCaestus }, { CaestusType.Crossbow, PlayerInventoryItem.CrossbowCaestus },
				{ CaestusType.CrabClaw, PlayerInventoryItem.CrabCaestus }
			};
			CaestusType[] gloves = (CaestusType[])System.Enum.GetValues(typeof(CaestusType));
			foreach (KeyValuePair<CaestusType, PlayerInventoryItem> owned in items)
			{
				Progress.inventory.Clear();
				Progress.inventory.Add(owned.Value);
				// Owning one item unlocks exactly its own glove and no other.
				Assert.Equal(new[] { owned.Key }, gloves.Where(MetagameController.HasUnlockedCaestus));
			}
			Progress.inventory.Clear();
			// An empty inventory unlocks no glove.
			Assert.Empty(gloves.Where(MetagameController.HasUnlockedCaestus));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TrialsAreFreshCopiesFoundInAnyCaseAndUnknownNamesGiveNothing()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			LevelSetupInfo trial = MetagameController.GetTrial("trial2");
			// The copy carries the name as it was requested, not the config's spelling.
			Assert.Equal("trial2", trial.trialName);
			trial.enemies[0].rightHandWeapon = EnemyWeaponType.Spear;
			trial.playerWeapons.Add(PlayerInventoryItem.Bow);

			// Edits to the first copy do not reach the second, and the config entry's own
			// trialName stays unset.
			LevelSetupInfo again = MetagameController.GetTrial("Trial2");
			Assert.Equal("Trial2", again.trialName);
			Assert.Equal(EnemyWeaponType.Axe, again.enemies[0].rightHandWeapon);
			Assert.Equal(new[] { PlayerInventoryItem.Sword }, again.playerWeapons);
			Assert.True(string.IsNullOrEmpty(MetagameController.Config.GetTrialLevelByTrialName("Trial2").levelSetupInfo.trialName));

			// The next-trial lookup ignores case; the last trial and an unknown name give null, as
			// GetTrial does for an unknown or null name.
			Assert.Equal("Trial3", MetagameController.GetNextTrial("TRIAL2").trialName);
			Assert.Null(MetagameController.GetNextTrial("Trial3"));
			Assert.Null(MetagameController.GetNextTrial("Trial9"));
			Assert.Null(MetagameController.GetTrial("Trial9"));
			Assert.Null(MetagameController.GetTrial(null));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ARoundResultCountsOnlyAWinButIsSavedEitherWay()
	{
		using (Play play = new Play())
		{
			StartTitle(play);
			Progress.completedTrials.Add("Trial1");
			// A loss is saved too, keeping the completed trial, but it does not raise
			// levelsBeaten.
			EndOfRoundFanfareDisplayInfo lost = MetagameController.ProcessLevelResult(new Result { victory = false });
			Assert.False(lost.playerVictory);
			PlayerProgress saved = FileIO.LoadProgress();
			Assert.Equal(0, saved.levelsBeaten);
			Assert.Equal(new[] { "Trial1" }, saved.completedTrials);

			// A win raises levelsBeaten to 1 in the saved progress.
			EndOfRoundFanfareDisplayInfo won = MetagameController.ProcessLevelResult(new Result { victory = true });
			Assert.True(won.playerVictory);
			Assert.Equal(1, FileIO.LoadProgress().levelsBeaten);
			Assert.Empty(Engine.Exceptions);
		}
	}
}
