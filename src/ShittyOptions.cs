/*
 * Holds a serializable set of gameplay modifiers, plus named presets of them. The toggles are
 * plain booleans. Each float setting defaults to 0.5 and is turned into a multiplier by its Mult
 * property, which passes it to Extensions.TwoSidedLerp with a low value, 1 and a high value, for
 * example 0.1, 1 and 3 for player size. The bounds differ per setting, so changing one range means
 * editing only that property's numbers.
 */
using System;
using UnityEngine;


/// <summary>
/// A named preset of ShittyOptions.
/// </summary>
[Serializable]
public class ShittyOptionPreset
{
	public string name;
	public ShittyOptions preset;
}

[Serializable]
public class ShittyOptions
{
	public bool upsideDown;
	public bool badger;
	public bool spookyMode;
	public bool invulnerablePlayer;
	public bool invulnerableEnemies;
	public bool sortofFlightMode;
	public bool royalRumble;
	public bool enemyWeapons = true;

	public Arena arena;
	public ChampionFrequency championFrequency;

	public float playerSize = 0.5f;
	public float blood = 0.5f;
	public float gravity = 0.5f;
	public float headSize = 0.5f;
	public float knockBack = 0.5f;
	public float gameSpeed = 0.5f;
	public float enemySpeed = 0.5f;
	public float damageScale = 0.5f;
	public float enemyArmor = 0.5f;
	public float enemyAggression = 0.5f;

	/// <summary>
	/// Every Mult property passes 1 as its middle argument, and only the outer bounds vary.
	/// </summary>
	public float PlayerSizeMult {
		get {
			return Extensions.TwoSidedLerp (0.1f, 1, 3f, playerSize);
		}
	}

	public float BloodMult {
		get {
			return Extensions.TwoSidedLerp (0f, 1, 3, blood);
		}
	}

	public float GravityMult {
		get {
			return Extensions.TwoSidedLerp (0.05f, 1, 3f, gravity);
		}
	}

	public float HeadSizeMult {
		get {
			return Extensions.TwoSidedLerp (0.01f, 1, 4, headSize);
		}
	}

	public float KnockbackMult {
		get {
			return Extensions.TwoSidedLerp (0f, 1, 10f, knockBack);
		}
	}

	public float GameSpeedMult {
		get {
			return Extensions.TwoSidedLerp (0.1f, 1, 2.5f, gameSpeed);
		}
	}

	public float EnemySpeedMult {
		get {
			return Extensions.TwoSidedLerp (0.1f, 1, 3, enemySpeed);
		}
	}

	public float DamageScaleMult {
		get {
			return Extensions.TwoSidedLerp (0, 1, 5, damageScale);
		}
	}

	public float EnemyArmorMult {
		get {
			return Extensions.TwoSidedLerp (0, 1, 2, enemyArmor);
		}
	}

	public float EnemyAggressionMult {
		get {
			return Extensions.TwoSidedLerp (0.25f, 1, 4, enemyAggression);
		}
	}
}
