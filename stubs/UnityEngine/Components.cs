// Stand-in for the engine (UnityEngine): legacy animation, audio, GUI elements, renderers, cameras
// and the navigation agent, as the project's scripts use them. It draws nothing and plays no
// sound: states and sources only keep their time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    /// <summary>A clip: a name and a length that the host sets.</summary>
    public class AnimationClip : Object
    {
        public float length;
    }

    [Serializable]
    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float time;
        public float speed = 1;
        public int layer;
        public WrapMode wrapMode;
        public AnimationBlendMode blendMode;
        public bool enabled;

        public float length { get { return clip.length; } }
        /// <summary>Nothing is animated here, so the mask is not kept.</summary>
        public void AddMixingTransform(Transform mix) { }
    }

    public class Animation : Behaviour
    {
        public bool playAutomatically = true;
        public List<AnimationState> states = new List<AnimationState>();

        /// <summary>The state of that name, or null.</summary>
        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { name = newName, clip = clip });
        }

        /// <summary>The state plays; the others of its layer stop.</summary>
        public bool Play(string name)
        {
            AnimationState state = this[name];
            if (state == null) return false;
            foreach (AnimationState s in states)
                if (s != state && s.layer == state.layer) Stop(s);
            state.enabled = true;
            return true;
        }

        public void CrossFade(string name) { Play(name); }
        public void CrossFade(string name, float fadeLength) { Play(name); }

        public void Stop() { states.ForEach(Stop); }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null) Stop(s);
        }

        static void Stop(AnimationState s)
        {
            s.enabled = false;
            s.time = 0;
        }

        internal void Advance(float dt)
        {
            foreach (AnimationState s in states)
                if (s.enabled)
                {
                    s.time += dt * s.speed;
                    if ((s.wrapMode == WrapMode.Once || s.wrapMode == WrapMode.Default) && s.time >= s.length) Stop(s);
                }
        }
    }

    /// <summary>A sound: a name and a length that the host sets.</summary>
    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;
        public bool playOnAwake = true;
        public bool ignoreListenerVolume;
        public float time;
        [NonSerialized] bool playing;
        /// <summary>Host side: the clips played through PlayOneShot on this source.</summary>
        [NonSerialized] public List<AudioClip> oneShots = new List<AudioClip>();

        public bool isPlaying { get { return playing; } }

        public void Play()
        {
            playing = clip != null;
            time = 0;
        }

        public void Stop()
        {
            playing = false;
            time = 0;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { oneShots.Add(clip); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1); }

        /// <summary>A "One shot audio" object plays the clip there and goes when it ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }

        internal override void OnLive(bool live)
        {
            if (!live) Stop();
            else if (playOnAwake) Play();
        }

        internal void Advance(float dt)
        {
            if (!playing || clip == null) return;
            time += dt * pitch;
            if (time < clip.length) return;
            if (loop) time = clip.length > 0 ? time % clip.length : 0;
            else Stop();
        }
    }

    public class GUIElement : Behaviour { }

    public class GUIText : GUIElement
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class GUITexture : GUIElement
    {
        public Texture texture;
        public Rect pixelInset;
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    /// <summary>A blank texture of a size.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Material : Object { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class Camera : Behaviour { }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }

    /// <summary>Plans a straight path from the agent's position to its destination.</summary>
    public class NavMeshAgent : Behaviour
    {
        public bool updatePosition = true;
        public bool updateRotation = true;
        [NonSerialized] public NavMeshPath path = new NavMeshPath();
        /// <summary>The agent's simulated position; this one simulates no movement, so it only keeps what is set.</summary>
        [NonSerialized] public Vector3 nextPosition;

        public Vector3 destination
        {
            get { return path.corners.Length == 0 ? transform.position : path.corners[path.corners.Length - 1]; }
            set { path = new NavMeshPath { corners = new[] { transform.position, value } }; }
        }

        public Vector3 steeringTarget { get { return destination; } }
    }
}
