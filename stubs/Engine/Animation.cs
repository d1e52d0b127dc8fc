// Stand-in for the engine's animation: Animator and Animation remember what was asked; nothing moves and every state reads as finished.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public bool legacy { get; set; }
        internal float length { get; private set; }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (curve != null && curve.keys.Length > 0) length = Math.Max(length, curve.keys[curve.keys.Length - 1].time);
        }
    }

    public sealed class AnimationState
    {
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get; internal set; }
    }

    public sealed class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name] { get { states.TryGetValue(name, out var s); return s; } }
        public void AddClip(AnimationClip clip, string newName) { states[newName] = new AnimationState { length = clip != null ? clip.length : 0f }; }
        /// <summary>
        /// This only reports whether a clip was added under that name. Unity's Animation.Play also
        /// starts playback, but here no state's time ever advances.
        /// </summary>
        public bool Play(string animation) { return states.ContainsKey(animation); }
        public void CrossFade(string animation, float fadeLength) { }
    }

    public struct AnimatorStateInfo
    {
        /// <summary>
        /// This is always 0 here, while Unity reports the length of the current state.
        /// </summary>
        public float length { get { return 0f; } }
    }

    public sealed class Animator : Behaviour
    {
        public void Play(string stateName) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { }
        public void SetBool(string name, bool value) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
    }

    public abstract class StateMachineBehaviour : Object { }
}
