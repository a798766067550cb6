/*
 * Holds a poster's attach points, text fields and level setup, and tracks the stickers currently
 * attached to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Poster : MonoBehaviour {

    /// <summary>
    /// Count of stickers currently attached through Attach and Detach.
    /// </summary>
    public int StickerCount {
        get {
            return attachedStickers.Count;
        }
    }

    public bool isScratchPadPoster;

    // Scratch pad SPECIFIC
    public Transform[] gladiatorStickerSpawnPoints;
    /// <summary>
    /// Attach appends and Detach removes the first match, so a sticker attached twice is counted
    /// twice.
    /// </summary>
    public List<Sticker> attachedStickers;

    public Transform[] weaponAttachPoints;

    // Challenge specific
    public Transform challengeAttachPoint;

    public TextMesh mainText;
    public TextMesh bonusEnemyText;
    public TextMesh goldEntryText;

    public LevelSetupInfo levelSetupInfo;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    void ButtonWasPressed() {
    }

    public void Attach(Sticker sticker) {
        attachedStickers.Add(sticker);
    }

    public void Detach(Sticker sticker) {
        attachedStickers.Remove(sticker);
    }
}
