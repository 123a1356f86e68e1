// Stand-in for the Spine runtime (Spine, Spine.Unity): no skeleton is drawn; an animation plays for one second
// of game time, then its track entry's Complete event fires (again each second while it loops).
using System;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        public Animation(string name) => Name = name;

        public string Name { get; }
    }

    public class TrackEntry
    {
        internal float time;

        public TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            Loop = loop;
        }

        public Animation Animation { get; }

        public bool Loop { get; }

        public event AnimationState.TrackEntryDelegate Complete;

        internal void OnComplete() => Complete?.Invoke(this);
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        private TrackEntry current;

        public TrackEntry Current => current;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) => SetAnimation(trackIndex, new Animation(animationName), loop);

        /// <summary>
        /// trackIndex is ignored: only one current entry is kept, so setting any track replaces it,
        /// unlike Spine, which keeps an entry per track.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop) => current = new TrackEntry(animation, loop);

        internal void Update(float deltaTime)
        {
            TrackEntry entry = current;
            if (entry == null || entry.time < 0)
            {
                return;
            }
            entry.time += deltaTime;
            if (entry.time >= 1f)
            {
                entry.time = entry.Loop ? entry.time - 1f : -1f;
                entry.OnComplete();
            }
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour, IFrameDriven
    {
        [NonSerialized] private AnimationState state = new AnimationState();

        public AnimationState AnimationState => state;

        void IFrameDriven.Advance(float deltaTime) => state.Update(deltaTime);
    }

    public class AnimationReferenceAsset : ScriptableObject
    {
        /// <summary>
        /// Each conversion makes a new Animation named after the asset, whereas Spine returns the
        /// animation that the asset loaded.
        /// </summary>
        public static implicit operator Animation(AnimationReferenceAsset asset) => new Animation(asset.name);
    }
}
