/*
 * Starts this object's Animator playing its Idle state at startup.
 */
using UnityEngine;

public class BaseHeroAnimation : MonoBehaviour
{
	Animator anim;

    void Start ()
    {
        anim = GetComponent<Animator>();
        anim.Play("Idle");
    }

    


    void Update ()
    {
	   
	}
}
