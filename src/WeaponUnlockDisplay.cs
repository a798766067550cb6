/*
 * Holds a text and an icon reference for an unlock display. It has no behavior.
 */
using LansaTor;
using UnityEngine;
using UnityEngine.UI;

public class WeaponUnlockDisplay : MonoBehaviour {
    public Text text;
    public Image icon;

    void Start() {

    }

    void Update() {

    }
}
