/*
 * Plays an enemy's voice lines and moves its jaw to match. Speak picks a random clip for a named
 * sound and sets a facial expression for the clip's length plus one second. Update measures the
 * loudness of the playing audio and opens the jaw in proportion. When silent, it returns the jaw
 * to rest and plays any queued special response the enemy can say. VomitBlood takes over the jaw
 * through a coroutine and pauses lip-sync until it ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Voice : MonoBehaviour {

    GvrAudioSource audio;
    public LansaTor.SoundHolder soundHolder;

    public Transform jawTransform;
    public float jawMoveScale;
    Quaternion jawDefaultRotation;

    public bool testSpeak;

    public bool testVomit;

    public Transform bloodVomitTransform;
    bool vomitingBlood;
    Enemy guy;

    /// <summary>
    /// Size of the audio window read each frame for loudness.
    /// </summary>
    float[] samples = new float[250];
    float audioPitch = 1;
    public float AudioPitch {
        get { return audioPitch; }
        // The pitch is stored even before the audio source exists, so Start can apply it.
        set {
            audioPitch = value;
            if (audio != null)
                audio.pitch = value;
        }
    }

    string specialResponseQueued;
    Head.Expression specialResponseExpression;
    /// <summary>
    /// Names already played as special responses, used to block repeats.
    /// </summary>
    List<string> specialResponsesUsed = new List<string>();

    void Awake()
    {
        audio = GetComponent<GvrAudioSource>();
        guy = GetComponentInParent<Enemy>();
    }
	// Use this for initialization
	void Start ()
    {
        // A pitch of 0 is treated as unset and replaced with 1.
        if (audioPitch == 0)
            audioPitch = 1;

        audio.pitch = audioPitch;
        jawDefaultRotation = jawTransform.localRotation;
    }
	

	void Update ()
    {
		// Inspector flags that trigger a test line or a vomit once, then clear themselves.
		if(testSpeak)
        {
            testSpeak = false;
            Speak("Effort");
        }
        if(testVomit)
        {
            testVomit = false;
            VomitBlood(true);
        }
        

        // The jaw is left to the vomit coroutine while it runs.
        if (vomitingBlood)
            return;

        if (audio.isPlaying)
        {
            audio.clip.GetData(samples, audio.timeSamples);
            float accum = 0;
            for(int i = 0; i < samples.Length; i++)
            {
                accum += samples[i] * samples[i];
            }
            float rms = Mathf.Sqrt(accum / samples.Length);
            // Loudness in decibels relative to an RMS of 0.1. Silence gives log of 0, which is
            // clamped to -160.
            float db = 20 * Mathf.Log10(rms / 0.1f);
            if (db < -160)
                db = -160;
            // -30 dB maps to 0 and +20 dB to 1, then the value is squared. Example: RMS 0.1 (0 dB)
            // gives 0.6 and an opening of 0.36; RMS 0.01 (-20 dB) gives 0.2 and 0.04.
            float before = Mathf.Clamp01((db + 30) / 50);

            float amt = before * before;


            Vector3 jawRot = jawDefaultRotation.eulerAngles;
            jawRot.x += amt * jawMoveScale;

            // A lerp factor of deltaTime*50 moves most of the way to the target each frame (about
            // 0.83 at 60 fps), which smooths jitter in the reading.
            jawTransform.localRotation = Quaternion.Lerp(jawTransform.localRotation, Quaternion.Euler(jawRot), Time.deltaTime * 50);
        }
        else
        {
            if(!GetComponent<Head>().owner.dead &&  GetComponent<Head>().jawActive)
            {
                jawTransform.localRotation = Quaternion.Lerp(jawTransform.localRotation, jawDefaultRotation, Time.deltaTime * 50);
            }

            // A queued response waits until nothing is playing and the enemy is not stunned, dazed
            // or dead.
            if(!string.IsNullOrEmpty(specialResponseQueued) && !guy.IsStunned && !guy.IsDazed && !guy.dead)
            {
                Speak(specialResponseQueued, true, specialResponseExpression);

                if(!this.specialResponsesUsed.Contains(specialResponseQueued))
                    this.specialResponsesUsed.Add(specialResponseQueued);

                specialResponseQueued = null;
            }
        }    
    }

    public void VomitBlood(bool burst)
    {
        vomitingBlood = true;
        StartCoroutine(VomitBloodCoroutine(burst));
    }


    private IEnumerator VomitBloodCoroutine(bool burst = true)
    {
        Vector3 rot = jawTransform.localRotation.eulerAngles;
        // The jaw opens a little more each frame until it is at least three quarters of
        // jawMoveScale past its rest angle.
        while (rot.x - jawDefaultRotation.eulerAngles.x < jawMoveScale * 0.75f)
        {
            rot.x = Mathf.Lerp(rot.x, jawDefaultRotation.eulerAngles.x + jawMoveScale, Time.deltaTime * 15);
            rot.x += Time.deltaTime * jawMoveScale;

            if (GetComponent<Head>().jawActive)
                jawTransform.localRotation = Quaternion.Euler(rot);

            yield return null;
        }

        if (burst)
        {
            BloodController.SpawnBlood(bloodVomitTransform.position, bloodVomitTransform.forward, 20, 0.2f, 20, 0.5f, GetComponent<Rigidbody>().velocity);
        }
        else
        {
            // The non-burst option sprays about ten smaller bursts, 0.1 seconds apart, over
            // roughly one second.
            float bloodVomitTime = 1f;
            while (bloodVomitTime > 0)
            {
                bloodVomitTime -= 0.1f;
                BloodController.SpawnBlood(bloodVomitTransform.position, bloodVomitTransform.forward, 20, 0.2f, 5, 0.5f, GetComponent<Rigidbody>().velocity);
                yield return new WaitForSeconds(0.1f);
            }
        }

        vomitingBlood = false;
    }

    public void Speak(string sound, bool interrupt = true, Head.Expression expression = Head.Expression.Neutral)
    {
        // While a clip plays the call does nothing, whatever the interrupt argument is.
        if (audio.isPlaying)
            return;

        audio.Stop();
        SoundInfo info = LansaTor.SoundController.GetSoundInfo(soundHolder, sound);
        if(info != null)
        {
            audio.clip = info.clips[UnityEngine.Random.Range(0, info.clips.Length)];
            // The expression lasts one second longer than the clip.
            GetComponent<Head>().SetExpression(expression, audio.clip.length + 1.0f);
            audio.Play();
        }
        else
        {
            Debug.LogError("Could not find gladiator voice clip " + sound);
        }
    }
    

    public void QueueSpecialResponse(string sound, Head.Expression expression = Head.Expression.Neutral, bool allowRepeat = false)
    {
        // There is only one queue slot, and new requests are ignored while it is filled. A used
        // name is refused unless allowRepeat is set.
        if(string.IsNullOrEmpty(specialResponseQueued))
        {
            if(!specialResponsesUsed.Contains(sound) || allowRepeat)
            {
                specialResponseQueued = sound;
                specialResponseExpression = expression;
            }
            else
            {
                Debug.Log("Special response already used - " + sound);
            }
            
        }
    }

    public bool IsSpeaking()
    {
        return audio.isPlaying;
    }
}
