/*
 * Plays a Spine greeting animation once, then keeps the character cycling through randomly chosen
 * idle animations. ShowWowAnimation inserts a random reaction on the same track.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class Skeleton : MonoBehaviour
{
    [Header("Animations")]
    [SerializeField] private SkeletonAnimation skeletonAnimation;
    [SerializeField] private AnimationReferenceAsset[] skeletonAnimationIdle;
    [SerializeField] private AnimationReferenceAsset[] skeletonAnimationWow;

    private void Awake()
    {
        skeletonAnimation.AnimationState.SetAnimation(0, "privitanie_v_obchode", false).Complete += OnSpineAnimationComplete;

    }

    public void ShowWowAnimation()
    {
        skeletonAnimation.AnimationState.SetAnimation(0, skeletonAnimationWow[Random.Range(0, skeletonAnimationWow.Length)], false).Complete += OnSpineAnimationComplete;
    }

    public void OnSpineAnimationComplete(TrackEntry trackEntry)
    {
        trackEntry = skeletonAnimation.AnimationState.SetAnimation(0, skeletonAnimationIdle[Random.Range(0, skeletonAnimationIdle.Length)], false);
        // Each new idle entry subscribes this handler again, so the chain of idles goes on after
        // every completion.
        trackEntry.Complete += OnSpineAnimationComplete;
    }
}
