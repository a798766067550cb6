/*
 * Game settings as a lazily created singleton, loaded through FileIO on first access. If loading
 * throws, the error is logged and swallowed, and a default instance is used in its place. Fields
 * marked XmlIgnore are left out of XML serialization, so they keep their defaults after a load.
 * Every instance returned is made to have at least three player presets. ShittyOptions are copied
 * field by field, so adding a field to that type also means adding it to CopyShittyOptions.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class Options
{
    public bool pinataMode;
    /// <summary>
    /// The constructor sets this back to false, so a newly constructed Options has strict chaperone
    /// off despite this initializer.
    /// </summary>
    public bool strictChaperone = true;
    public bool armorShatters = true;
    public bool persistentBlood = true;
    public bool slowmoOnKill = true;
    public bool bloodGushes = true;
    public bool blur = true;

    private static Options options = null;

    public bool comfortVignette;
    public bool easyMode;
    public GameDifficulty difficulty;
    public MovementMode movementMode;
    public RotationHand rotationHand;
    public bool hideStylePopups;
    public bool autoEnableThirdPersonCamera;
    public ShittyOptions shittyOptions;

    [XmlIgnore]
    public bool painIRLMode;
    [XmlIgnore]
    public bool playerIsInvulnerable;
    [XmlIgnore]
    public float directorCamFollowSpeed;
    [XmlIgnore]
    public float directorCamRotateSpeed;
    [XmlIgnore]
    public float directorCamFollowDistance;
    [XmlIgnore]
    public float directorCamFOV;
    [XmlIgnore]
    public bool directorCamFreeMode;
    [XmlIgnore]
    public float directorSlowmo;
    [XmlIgnore]
    public bool directorNoDamageDelay;
    [XmlIgnore]
    public bool instantlyLowerGate;
    [XmlIgnore]
    public bool directorDontFinishRound;

    public List<ShittyOptions> playerPresets = new List<ShittyOptions>();

    Options()
    {
        // Field initializers run before the constructor body, so these assignments override the
        // true set on strictChaperone.
        pinataMode = strictChaperone = painIRLMode = false;
        shittyOptions = new ShittyOptions();
        playerPresets = new List<ShittyOptions>();
    }

    /// <summary>
    /// Recreates the options if they are null, which covers loaded data without them.
    /// </summary>
    public ShittyOptions ShittyOptions
    {
        get
        {
            if (shittyOptions == null)
            {
                shittyOptions = new ShittyOptions();
            }
            return shittyOptions;
        }
    }

    public void ResetShittyOptions()
    {
        shittyOptions = new ShittyOptions();
    }

    /// <summary>
    /// Fills exactly three empty preset slots.
    /// </summary>
    private void ResetPlayerPresets()
    {

        playerPresets = new List<ShittyOptions>();
        for (int i = 0; i < 3; i++)
        {
            playerPresets.Add(new ShittyOptions());
        }
        UnityEngine.Debug.Log("Reset player presets, count = " + playerPresets.Count);
    }

    public static Options Instance
    {
        
        get
        {
            if (options == null)
            {
                try
                {
                    options = FileIO.LoadOptions();
                }
                catch(System.Exception e)
                {
                    UnityEngine.Debug.LogError("options loading failed! " + e.Message);
                }
                

                if (options == null)
                {
                    options = new Options();
                }

                // Applied to loaded data too, so an empty preset list from a file is replaced with
                // three defaults.
                if (options.playerPresets == null || options.playerPresets.Count == 0)
                {
                    options.ResetPlayerPresets();
                }
            }

            return options;
        }
    }

    /// <summary>
    /// The copy shares no object with the source. Fields not listed here keep their defaults, and a
    /// null argument throws.
    /// </summary>
    public ShittyOptions CopyShittyOptions(ShittyOptions otherShittyOptions)
    {
        return new ShittyOptions()
        {
            upsideDown = otherShittyOptions.upsideDown,
            badger = otherShittyOptions.badger,
            spookyMode = otherShittyOptions.spookyMode,
            invulnerablePlayer = otherShittyOptions.invulnerablePlayer,
            invulnerableEnemies = otherShittyOptions.invulnerableEnemies,
            sortofFlightMode = otherShittyOptions.sortofFlightMode,
            royalRumble = otherShittyOptions.royalRumble,
            enemyWeapons = otherShittyOptions.enemyWeapons,
            playerSize = otherShittyOptions.playerSize,
            blood = otherShittyOptions.blood,
            gravity = otherShittyOptions.gravity,
            headSize = otherShittyOptions.headSize,
            knockBack = otherShittyOptions.knockBack,
            gameSpeed = otherShittyOptions.gameSpeed,
            enemySpeed = otherShittyOptions.enemySpeed,
            damageScale = otherShittyOptions.damageScale,
            enemyArmor = otherShittyOptions.enemyArmor,
            enemyAggression = otherShittyOptions.enemyAggression,
            arena = otherShittyOptions.arena,
            championFrequency = otherShittyOptions.championFrequency
        };
    }
}
