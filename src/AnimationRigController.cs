using UnityEngine;

public class AnimationRigController : MonoBehaviour {
	
	Animator animator;
	public string testAnimName;
	public bool playTestAnim;
	public float testSpeed;
	public float playBackTime;
	
	// Use this for initialization
	void Start () {
		animator = GetComponent<Animator>();
		// Speed 0 freezes playback, so the pose comes only from the normalizedTime given to Play
		// on layer 0.
		animator.speed = 0;
	}
	
	public void Play(string animName, float normalizedTime) {
		animator.Play(animName, 0, normalizedTime);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
