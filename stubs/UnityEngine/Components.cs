// Stand-in for Unity's built-in components and assets: AudioSource, Animator, CanvasGroup, Canvas,
// SpriteRenderer, SpriteMask, Collider2D, BoxCollider2D, Sprite, AudioClip, TextAsset and Material.
// Nothing is drawn or heard: each keeps the state that the scripts set and read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }
    }

    public class Material : Object
    {
        [NonSerialized] private readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            ints = new Dictionary<string, int>(source.ints);
        }

        public void SetInt(string property, int value) => ints[property] = value;

        public int GetInt(string property) => ints.TryGetValue(property, out int v) ? v : 0;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        [NonSerialized] public bool isPlaying;
        /// <summary>Every clip played, in order (no sound device here).</summary>
        [NonSerialized] public readonly List<AudioClip> Played = new List<AudioClip>();

        public void Play()
        {
            isPlaying = true;
            Played.Add(clip);
        }

        public void Stop() => isPlaying = false;

        public void Pause() => isPlaying = false;

        public void PlayOneShot(AudioClip clip, float volumeScale) => Played.Add(clip);
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public class Animator : Behaviour, IFrameDriven
    {
        [NonSerialized] private float stateTime;
        [NonSerialized] private readonly Dictionary<string, int> integers = new Dictionary<string, int>();

        /// <summary>The state that Play last started.</summary>
        [NonSerialized] public string State = "";

        public void Play(string stateName)
        {
            State = stateName;
            stateTime = 0;
        }

        /// <summary>
        /// The value is only stored and nothing reads it, so no transition follows, unlike Unity's
        /// state machine.
        /// </summary>
        public void SetInteger(string name, int value) => integers[name] = value;

        /// <summary>
        /// normalizedTime here is the number of seconds since Play, not a fraction of the clip's
        /// length as in Unity, and layerIndex is ignored.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { normalizedTime = stateTime };

        void IFrameDriven.Advance(float deltaTime) => stateTime += deltaTime;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class SpriteMask : Behaviour { }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }
}
