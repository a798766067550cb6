/*
 * Builds the metagame controller and level data in code. Small helpers (Blank, Weapon, Armor,
 * Enemy, Trial) create the individual records, which the public methods put together. All of them
 * rely on LevelSetupInfo creating its enemy, weapon and objective lists, since they call Add on
 * them directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameHost {
	/// <summary>
	/// The designers' data: the MetagameController and its configuration (unlock tables, trial levels, icons).
	/// </summary>
	public static class GameData {
		public static MetagameController CreateMetagameController() {
			MetagameController metagame = new GameObject("MetagameController").AddComponent<MetagameController>();
			MetagameConfiguration config = new MetagameConfiguration();
			// Each icon is a Sprite holding only a name.
			config.icons = new[] { new ItemIcon { item = PlayerInventoryItem.None, image = Blank("MissingIcon") } };
			config.objectiveIcons = new List<ObjectiveIcon> { new ObjectiveIcon { styleAction = StyleAction.KillEnemy, image = Blank("KillIcon") } };
			// Each entry is type, rank required, difficulty, and whether it biases to the left
			// arm. Only the shield biases left.
			config.enemyWeaponUnlocks = new[] {
				Weapon(EnemyWeaponType.Sword, 1, 1, false), Weapon(EnemyWeaponType.Axe, 1, 2, false),
				Weapon(EnemyWeaponType.Mace, 2, 2, false), Weapon(EnemyWeaponType.Shield, 1, 1, true),
				Weapon(EnemyWeaponType.Spear, 3, 3, false)
			};
			config.enemyArmorUnlocks = new[] {
				Armor(EnemyArmorPieceType.helmet, 1, 1), Armor(EnemyArmorPieceType.breastPlate, 1, 2),
				Armor(EnemyArmorPieceType.leftPauldron, 2, 1), Armor(EnemyArmorPieceType.rightPauldron, 2, 1)
			};
			// Trials link by nextTrialName: Trial1 leads to Trial2, and Trial2 to Trial3. An empty
			// name ends the chain. Every trial gets a Sword and a kill objective.
			config.trialLevels = new[] {
				Trial("Trial1", "Defeat two swordsmen.", "Trial2", GameMode.Trial, ChampionType.Nothing, Enemy(EnemyWeaponType.Sword), Enemy(EnemyWeaponType.Sword)),
				Trial("Trial2", "Defeat an axeman and a maceman.", "Trial3", GameMode.Trial, ChampionType.Nothing, Enemy(EnemyWeaponType.Axe), Enemy(EnemyWeaponType.Mace)),
				Trial("Trial3", "Defeat three armoured swordsmen.", "", GameMode.Trial, ChampionType.Nothing, Enemy(EnemyWeaponType.Sword), Enemy(EnemyWeaponType.Sword), Enemy(EnemyWeaponType.Sword)),
				Trial("Champion1", "Defeat the Berserker.", "", GameMode.Champion, ChampionType.Berserker, Enemy(EnemyWeaponType.Axe)),
				Trial("Champion2", "Defeat Achilles.", "", GameMode.Champion, ChampionType.Achilles, Enemy(EnemyWeaponType.Spear))
			};
			// These edits pick trials by array index, so reordering the array above changes which
			// trial each one hits. Trial1 adds a Bow alongside its Sword.
			config.trialLevels[0].levelSetupInfo.playerWeapons.Add(PlayerInventoryItem.Bow);
			// Trial3's three swordsmen get a helmet and a breast plate.
			config.trialLevels[2].levelSetupInfo.enemies.ForEach(e => e.helmet = e.breastPlate = true);
			config.trialLevels[3].levelSetupInfo.enemies[0].type = SpecialEnemyType.Berserker;
			config.trialLevels[4].levelSetupInfo.enemies[0].type = SpecialEnemyType.Achilles;
			metagame.configuration = config;
			return metagame;
		}

		/// <summary>
		/// The arenas' authored rounds, played in order before random ones (the Arcade button's first rounds). The first
		/// round's maceman comes from a shared enemy setup holder.
		/// </summary>
		public static LevelSetupInfo[] ArcadeLevels() {
			LevelSetupInfo first = new LevelSetupInfo();
			first.enemies.Add(Enemy(EnemyWeaponType.Sword));
			EnemySetupInfoHolder macemen = ScriptableObject.CreateInstance<EnemySetupInfoHolder>();
			macemen.name = "ArcadeMacemen";
			macemen.esis = new List<EnemySetupInfo> { Enemy(EnemyWeaponType.Mace) };
			first.enemiesScriptables = new List<EnemySetupInfoHolder> { macemen };
			// enemies[0] is the swordsman added above, who gets a shield and a helmet. The maceman
			// is held only in the holder.
			first.enemies[0].leftHandWeapon = EnemyWeaponType.Shield;
			first.enemies[0].helmet = true;
			first.playerWeapons.Add(PlayerInventoryItem.Sword);
			LevelSetupInfo second = new LevelSetupInfo();
			second.enemies.Add(Enemy(EnemyWeaponType.Axe));
			second.enemies.Add(Enemy(EnemyWeaponType.Spear));
			second.enemies.Add(Enemy(EnemyWeaponType.Sword));
			second.enemies.ForEach(e => e.helmet = e.breastPlate = true);
			second.playerWeapons.Add(PlayerInventoryItem.Mace);
			// Returns the rounds in play order.
			return new[] { first, second };
		}

		/// <summary>
		/// The arenas' special levels, loaded by the number keys in an Arcade round: a champion battle and a larger armoured fight.
		/// </summary>
		public static LevelSetupInfo[] SpecialLevels() {
			LevelSetupInfo champion = new LevelSetupInfo();
			champion.gameMode = GameMode.Champion;
			champion.championType = ChampionType.Berserker;
			champion.enemies.Add(Enemy(EnemyWeaponType.Axe));
			champion.enemies[0].type = SpecialEnemyType.Berserker;
			champion.playerWeapons.Add(PlayerInventoryItem.Sword);
			LevelSetupInfo armoured = new LevelSetupInfo();
			armoured.enemies.AddRange(new[] { Enemy(EnemyWeaponType.Sword), Enemy(EnemyWeaponType.Axe), Enemy(EnemyWeaponType.Mace), Enemy(EnemyWeaponType.Spear) });
			// All four armoured enemies wear every armour piece.
			armoured.enemies.ForEach(e => e.helmet = e.breastPlate = e.leftPauldron = e.rightPauldron = true);
			armoured.playerWeapons.Add(PlayerInventoryItem.Sword);
			armoured.playerWeapons.Add(PlayerInventoryItem.Mace);
			return new[] { champion, armoured };
		}

		static Sprite Blank(string name) {
			Sprite sprite = new Sprite();
			sprite.name = name;
			return sprite;
		}

		static EnemyWeaponMetaInfo Weapon(EnemyWeaponType type, int rank, int difficulty, bool leftArm) {
			return new EnemyWeaponMetaInfo { type = type, rankRequired = rank, difficulty = difficulty, biasToLeftArm = leftArm, championToDefeat = ChampionType.Nothing };
		}

		static EnemyArmorMetaInfo Armor(EnemyArmorPieceType type, int rank, int difficulty) {
			return new EnemyArmorMetaInfo { type = type, rankRequired = rank, difficulty = difficulty };
		}

		/// <summary>
		/// Every enemy starts as leather-armoured at difficulty 1. Callers change fields afterwards
		/// where needed.
		/// </summary>
		static EnemySetupInfo Enemy(EnemyWeaponType weapon) {
			return new EnemySetupInfo { rightHandWeapon = weapon, armorType = ArmorType.Leather, difficulty = 1 };
		}

		static TrialLevelScriptable Trial(string name, string description, string next, GameMode mode, ChampionType champion, params EnemySetupInfo[] enemies) {
			TrialLevelScriptable trial = ScriptableObject.CreateInstance<TrialLevelScriptable>();
			trial.name = name;
			trial.trialDescription = description;
			trial.nextTrialName = next;
			LevelSetupInfo lsi = new LevelSetupInfo();
			lsi.gameMode = mode;
			lsi.championType = champion;
			lsi.arena = Arena.Standard;
			lsi.enemies.AddRange(enemies);
			lsi.playerWeapons.Add(PlayerInventoryItem.Sword);
			// The kill objective's amount equals the number of enemies passed in. For example,
			// Trial3 passes three swordsmen, so it needs 3 kills.
			lsi.objectives.Add(new ObjectiveInfo { type = ObjectiveInfo.Type.StyleAction, styleAction = StyleAction.KillEnemy, amount = enemies.Length });
			trial.levelSetupInfo = lsi;
			return trial;
		}
	}
}
