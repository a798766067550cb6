/*
 * Cycles an Image through a list of sprites. frameRate is used as the number of seconds each
 * sprite stays shown, so 0.1 gives ten frames per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleUIAnimation : MonoBehaviour {
    public Image image;
    public Sprite[] frames;
    public float frameRate;

    float counter;
    int frame;


    void Update() {
        counter += Time.deltaTime;
        // Subtracting the interval instead of resetting the counter keeps the leftover time. At
        // most one frame advances per Update. frames must be non-empty for the modulo.
        if (counter > frameRate) {
            counter -= frameRate;
            frame = (frame + 1) % frames.Length;
            image.sprite = frames[frame];
        }
    }
}
