// Stand-in for Unity's animation types (Animator, RuntimeAnimatorController,
// AnimatorOverrideController, AnimationClip, AnimationEvent). A controller maps triggers to clips;
// a trigger takes the Animator into its state on the next Update, which plays the clip (through any
// overrides), moves it on and sends the clip's events to the components on its GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public float time;
        public string functionName = "";
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public AnimationEvent[] events { get; set; } = Array.Empty<AnimationEvent>();
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>Trigger name to the name of the clip its state plays.</summary>
        public readonly Dictionary<string, string> m_triggers = new(StringComparer.Ordinal);
        public List<AnimationClip> m_clips = new();

        public virtual AnimationClip[] animationClips => m_clips.ToArray();
        internal virtual AnimationClip Resolve(AnimationClip clip) => clip;
        internal virtual RuntimeAnimatorController Base => this;
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private RuntimeAnimatorController m_controller;
        private readonly Dictionary<AnimationClip, AnimationClip> m_overrides = new();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_controller;
            set { m_controller = value; m_overrides.Clear(); }
        }

        internal override RuntimeAnimatorController Base => m_controller?.Base;
        private IEnumerable<AnimationClip> OriginalClips => m_controller?.Base.m_clips ?? Enumerable.Empty<AnimationClip>();

        public override AnimationClip[] animationClips => OriginalClips.Select(Resolve).ToArray();

        internal override AnimationClip Resolve(AnimationClip clip)
        {
            AnimationClip inner = m_controller != null ? m_controller.Resolve(clip) : clip;
            return m_overrides.TryGetValue(clip, out AnimationClip o) && o != null ? o : inner;
        }

        public AnimationClip this[AnimationClip original]
        {
            get => m_overrides.TryGetValue(original, out AnimationClip o) ? o : null;
            set => m_overrides[original] = value;
        }

        public AnimationClip this[string name]
        {
            get => OriginalClips.Where(c => c.name == name).Select(c => this[c]).FirstOrDefault();
            set { foreach (AnimationClip c in OriginalClips.Where(c => c.name == name).ToList()) m_overrides[c] = value; }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            overrides.AddRange(OriginalClips.Select(c => new KeyValuePair<AnimationClip, AnimationClip>(c, this[c])));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var pair in overrides) if (pair.Key != null) m_overrides[pair.Key] = pair.Value;
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
    }

    /// <summary>
    /// Unlike Unity, this Animator reports one layer whenever a controller is set, whatever the
    /// controller holds. When its clip passes its length, nothing is playing at all, so clip info
    /// comes back empty and state info is default. A Unity state stays current after its clip ends.
    /// </summary>
    public class Animator : Behaviour
    {
        private AnimationClip m_playing;
        private float m_time;
        private string m_trigger;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public int layerCount => runtimeAnimatorController == null ? 0 : 1;
        public Quaternion bodyRotation { get; set; } = Quaternion.identity;

        /// <summary>Set now, taken on the next Update.</summary>
        public void SetTrigger(string name) => m_trigger = name;

        /// <summary>The trigger's state starts its clip, through the overrides that apply then.</summary>
        private void TakeTrigger(string name)
        {
            RuntimeAnimatorController controller = runtimeAnimatorController;
            if (controller?.Base == null || !controller.Base.m_triggers.TryGetValue(name, out string clipName)) return;
            AnimationClip original = controller.Base.m_clips.FirstOrDefault(c => c.name == clipName);
            if (original == null) return;
            m_playing = original;
            m_time = 0f;
        }

        public AnimationClip CurrentClip => m_playing == null ? null : runtimeAnimatorController?.Resolve(m_playing) ?? m_playing;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = CurrentClip;
            return clip == null || layerIndex != 0 ? Array.Empty<AnimatorClipInfo>() : new[] { new AnimatorClipInfo { clip = clip, weight = 1f } };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimationClip clip = CurrentClip;
            if (clip == null || layerIndex != 0) return default;
            return new AnimatorStateInfo { normalizedTime = clip.length > 0 ? m_time / clip.length : 1f, length = clip.length };
        }

        /// <summary>Takes a set trigger, moves the clip on by dt times the speed and sends the events passed on the way; at its end the clip stops.</summary>
        public void Update(float deltaTime)
        {
            if (m_trigger != null) TakeTrigger(m_trigger);
            m_trigger = null;
            AnimationClip clip = CurrentClip;
            if (clip == null) return;
            float from = m_time;
            m_time += deltaTime * speed;
            foreach (AnimationEvent evt in clip.events.Where(e => e.time >= from && e.time < m_time).ToList()) SendEvent(evt);
            if (m_time >= clip.length) m_playing = null;
        }

        private void SendEvent(AnimationEvent evt)
        {
            foreach (Component c in gameObject.GetComponents<MonoBehaviour>())
            {
                // Only parameterless methods on MonoBehaviours are called here, and an event with
                // no receiver is silently skipped. Unity also calls a receiver that takes the
                // event's parameter.
                MethodInfo m = c.GetType().GetMethod(evt.functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                m?.Invoke(c, null);
            }
        }
    }
}
