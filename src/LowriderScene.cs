/*
 * Sets up a scene: on start it seats the rider on the crab if both are assigned, then lights the
 * spotlights one after another in an endless coroutine. Each frame it reads keys to switch between
 * half-speed and normal time, load another scene, or toggle crab bouncing, and bobs the rapper
 * with a sine wave.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LowriderScene : MonoBehaviour
{
    public Enemy rider;
    public Crab crab;
    public Enemy rapper;

    public float rapBounceSpeed;
    public float rapBounceHeight;

    public Light[] spotlights;
    public float lightSpeed;

	// Use this for initialization
	void Start ()
    {
		if(crab != null && rider != null)
        {
            rider.MountCrab(crab, crab.seat);
        }

        StartCoroutine(RunLights());
	}

    IEnumerator RunLights()
    {
        while (true)
        {
            // Yielding once per pass keeps an empty spotlights array from looping forever within
            // one frame.
            yield return null;

            foreach (Light light in spotlights)
            {
                light.enabled = true;
                // WaitForSeconds uses scaled time, so the F1 half-speed mode also halves the light
                // cycle rate.
                yield return new WaitForSeconds(lightSpeed);
                light.enabled = false;
            }
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        if(Input.GetKeyDown(KeyCode.F1))
        {
            // Any timeScale other than exactly 1 is reset to 1.
            if(Time.timeScale == 1)
            {
                Time.timeScale = 0.5f;
            }
            else
            {
                Time.timeScale = 1;
            }
        }
        if(Input.GetKeyDown(KeyCode.F6))
        {
            SceneManager.LoadScene("TitleHack 1");
        }

        if(Input.GetKeyDown(KeyCode.Space))
        {
            crab.bouncing = !crab.bouncing;
        }

        // The height swings between 2 minus and 2 plus rapBounceHeight; with 0.5 it ranges from
        // 1.5 to 2.5.
        rapper.pelvis.GetComponent<CharacterMaintainHeight>().bonusHeight = 2f + Mathf.Sin(Time.time * rapBounceSpeed) * rapBounceHeight;

    }
}
