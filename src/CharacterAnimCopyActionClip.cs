/*
 * Runs an animation-copied attack in two phases. StartClip puts both arms and the spine in
 * AnimFollow with Backswing tension, poses the animation at 0 and begins the pull-back; once
 * progress passes pullBackTime the fist starts attacking, progress restarts at 0 and the spine
 * tenses. FinishClip returns the three chains to IKFollow with Idle tension and ends the fist
 * attack.
 */
using UnityEngine;

public class CharacterAnimCopyActionClip : CharacterActionClip
{
    public string animationName;
    public float pullBackTime;
    public FisticuffFist fist;
    private bool inPullBack;

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (inPullBack)
        {
            print(guy.rightArmMuscle.GetRotationDifferenceBetweenTargetAndActual());
            // The base step runs first and finishes the clip at progress 1, so pullBackTime must
            // stay below 1 for the attack phase to begin.
            if (progress > pullBackTime)
            {
                inPullBack = false;
                fist.IsAttacking = true;
                progress = 0;
                guy.spineMuscle.SetMuscleTension(IKMuscleChain.Tension.Tense);
            }
        }
        else
        {
            // Samples the animation 0.1 past progress, clamped; progress 0.95 plays at 1.
            guy.animationRigController.Play(animationName, Mathf.Clamp01(progress + 0.1f));
        }
    }

    public override void StartClip()
    {
        base.StartClip();
        fist.CommenceAttack();
        guy.rightArmMuscle.SetState(IKMuscleChain.State.AnimFollow);
        guy.rightArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Backswing);

        guy.leftArmMuscle.SetState(IKMuscleChain.State.AnimFollow);
        guy.leftArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Backswing);

        guy.spineMuscle.SetState(IKMuscleChain.State.AnimFollow);
        guy.spineMuscle.SetMuscleTension(IKMuscleChain.Tension.Backswing);


        guy.animationRigController.Play(animationName, 0);
        inPullBack = true;
    }

    public override void FinishClip()
    {
        base.FinishClip();

        guy.rightArmMuscle.SetState(IKMuscleChain.State.IKFollow);
        guy.rightArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Idle);

        guy.leftArmMuscle.SetState(IKMuscleChain.State.IKFollow);
        guy.leftArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Idle);

        guy.spineMuscle.SetState(IKMuscleChain.State.IKFollow);
        guy.spineMuscle.SetMuscleTension(IKMuscleChain.Tension.Idle);

        fist.FinishAttack();
    }
}
