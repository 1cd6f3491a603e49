// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio, UnityEngine.Video) and its frame loop:
// the members that src/ calls, as plain objects. No renderer, no decoder, no physics engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Audio;
using UnityEngine.Video;

namespace UnityEngine
{
    public enum HideFlags { DontUnloadUnusedAsset = 32 }
    public enum TextureFormat { RGB24 = 3 }
    public enum ForceMode { Force = 0 }

    public class Object
    {
        public virtual string name { get; set; }
        public HideFlags hideFlags;
        public T Cast<T>() where T : Object => (T)this;
        internal virtual void Remove() { }

        /// <summary>At the end of the frame that is t scaled seconds on.</summary>
        public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add(Tuple.Create(obj, Time.time + t));

        /// <summary>
        /// The copy gets shallow member-wise clones of the original's own components but none of
        /// its children, and no Awake runs; Unity's Instantiate clones the whole hierarchy and runs
        /// Awake on active copies.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = (original as GameObject).Copy();
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy as T;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public bool active = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.scene.Add(this);
        }

        public void SetActive(bool value) => active = value;

        /// <summary>Builds the component (through its IntPtr constructor where it has one), calls its
        /// Awake now and its Start before the next frame.</summary>
        public T AddComponent<T>() where T : Component
        {
            // Awake runs and Start is queued even on an inactive object; Unity waits until the
            // object is active before calling them.
            var pointer = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
            var component = (T)(pointer != null ? pointer.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance(typeof(T)));
            component.gameObject = this;
            components.Add(component);
            component.Call("Awake");
            Engine.starts.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!active && !includeInactive)
                return new T[0];
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        internal GameObject Copy()
        {
            var copy = new GameObject(name) { layer = layer, active = active };
            copy.transform.localScale = transform.localScale;
            foreach (var component in components.Where(c => !(c is Transform)))
            {
                var clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy;
        }

        internal override void Remove()
        {
            Engine.scene.Remove(this);
            foreach (var child in transform.children.ToArray())
                child.gameObject.Remove();
            transform.parent = null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        internal Component Clone() => (Component)MemberwiseClone();
        internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
        internal override void Remove() => gameObject.components.Remove(this);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) { }
    }

    /// <summary>World position and rotation of its own: a parent does not carry its children.</summary>
    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform root => parent == null ? this : parent.root;
        /// <summary>
        /// Only a direct child with exactly this name matches; Unity's Transform.Find also takes a
        /// slash-separated path into deeper children.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    /// <summary>Holds Euler angles in degrees, 0 to 360, as eulerAngles reads them back.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(Wrap(x), Wrap(y), Wrap(z)) };
        private static float Wrap(float angle) => (angle % 360 + 360) % 360;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) { lock (random) return random.Next(min, max); }
        /// <summary>
        /// Whole-degree Euler angles, each drawn separately from 0 to 359, not Unity's uniformly
        /// spread rotation.
        /// </summary>
        public static Quaternion rotation => Quaternion.Euler(Range(0, 360), Range(0, 360), Range(0, 360));
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
    }

    public static class Time
    {
        public static float timeScale = 1, deltaTime, time;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime
    {
        public float waitTime;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public class WaitForEndOfFrame { }

    public class Texture : Object
    {
        internal Bitmap bitmap;
        public int width => bitmap.Width;
        public int height => bitmap.Height;
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { bitmap = new Bitmap(width, height); }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { bitmap = new Bitmap(width, height); }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            using (var g = Graphics.FromImage(bitmap))
                g.DrawImage(RenderTexture.active.bitmap, new RectangleF(destX, destY, source.width, source.height), new RectangleF(source.x, source.y, source.width, source.height), GraphicsUnit.Pixel);
        }

        public byte[] EncodeToPNG()
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public bool LoadImage(byte[] data)
        {
            // Bytes that do not decode throw from Image.FromStream here, where Unity's LoadImage
            // returns false; otherwise this always returns true.
            using (var stream = new MemoryStream(data))
            using (var image = Image.FromStream(stream))
                bitmap = new Bitmap(image);
            return true;
        }
    }

    public class Material : Object { public Texture mainTexture; }
    public class MeshRenderer : Component { public Material material = new Material(); }

    /// <summary>Render paints a plain view into targetTexture: sky over ground, so a photo shows which way was up.</summary>
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public float aspect = 1;

        public void Render()
        {
            var view = targetTexture.bitmap;
            using (var g = Graphics.FromImage(view))
            {
                g.Clear(Color.SkyBlue);
                g.FillRectangle(Brushes.SaddleBrown, 0, view.Height / 2, view.Width, view.Height - view.Height / 2);
            }
        }
    }

    public class AudioClip : Object { public float length; }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1, volume = 1, spatialBlend;
        public AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, whatever the clip's length; Unity's source stops by
        /// itself at the end of a non-looping clip.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Light : Behaviour { public float range, intensity; }

    /// <summary>Plays from its object's activation for a 5 s duration of scaled time.</summary>
    public class ParticleSystem : Component
    {
        internal float age;
        public bool isPlaying => gameObject.active && age < 5;
        public bool isPaused => false;
    }

    public class Collider : Component
    {
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public Vector3 velocity;

        /// <summary>A push away from the centre, falling linearly to 0 at the radius, divided by mass.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            var away = transform.position - explosionPosition;
            var distance = away.magnitude;
            // upwardsModifier and mode are ignored and the push lands straight on velocity; Unity
            // lowers the centre by upwardsModifier and applies ForceMode.Force over the physics
            // step.
            if (distance > 0 && distance <= explosionRadius)
                velocity = velocity + away * (explosionForce * (1 - distance / explosionRadius) / mass / distance);
        }
    }

    public static class Physics
    {
        /// <summary>
        /// An object counts when its own position is within the radius and its own active flag is
        /// set, whatever its parents, collider size or layer; Unity tests collider volumes and
        /// skips objects inactive in the hierarchy.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Engine.scene.Where(o => o.active && Vector3.Distance(o.transform.position, position) <= radius).SelectMany(o => o.components.OfType<Collider>()).ToArray();
    }

    /// <summary>Takes any bytes: the bundle is a blank placeholder. A .prefab path gives an inactive
    /// object with a Light and a ParticleSystem, a .wav path a silent clip.</summary>
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromMemory(byte[] binary) => new AssetBundle();

        public Object LoadAsset(string name)
        {
            var file = Path.GetFileNameWithoutExtension(name);
            if (name.EndsWith(".wav"))
                return new AudioClip { name = file };
            var prefab = new GameObject(file) { active = false };
            prefab.AddComponent<Light>();
            prefab.AddComponent<ParticleSystem>();
            return prefab;
        }
    }

    /// <summary>The scene and the frame loop, driven by the host (the example and the tests).</summary>
    public static class Engine
    {
        public static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Component> starts = new List<Component>();
        internal static readonly List<Tuple<Object, float>> destroys = new List<Tuple<Object, float>>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double Now => clock.Elapsed.TotalSeconds;

        private class Routine
        {
            public IEnumerator body;
            public object wait;
            public double due;
        }

        /// <summary>Loading a scene clears the scene and the coroutines.</summary>
        public static void LoadScene()
        {
            scene.Clear();
            starts.Clear();
            destroys.Clear();
            routines.Clear();
        }

        /// <summary>Runs the first step now, the rest by what it yields.</summary>
        public static object StartCoroutine(IEnumerator body)
        {
            var routine = new Routine { body = body };
            routines.Add(routine);
            Step(routine);
            return routine;
        }

        public static void StopCoroutine(object routine) => routines.Remove(routine as Routine);

        private static void Step(Routine routine)
        {
            if (!routine.body.MoveNext())
            {
                routines.Remove(routine);
                return;
            }
            routine.wait = routine.body.Current;
            if (routine.wait is WaitForSeconds scaled)
                routine.due = Time.time + scaled.seconds;
            if (routine.wait is WaitForSecondsRealtime real)
                routine.due = Now + real.waitTime;
        }

        private static bool Due(Routine routine) =>
            routine.wait is WaitForSeconds ? Time.time >= routine.due
            : routine.wait is WaitForSecondsRealtime ? Now >= routine.due
            : !(routine.wait is WaitForEndOfFrame);

        /// <summary>Runs frames for the given real seconds at about 60 a second.</summary>
        public static void RunFrames(float seconds)
        {
            var last = Now;
            var end = last + seconds;
            while (Now < end)
            {
                Thread.Sleep(16);
                Time.deltaTime = (float)(Now - last);
                last = Now;
                Time.time += Time.deltaTime * Time.timeScale;

                foreach (var component in starts.ToArray())
                {
                    starts.Remove(component);
                    component.Call("Start");
                }
                foreach (var obj in scene.ToArray())
                {
                    foreach (var video in obj.components.OfType<VideoPlayer>().ToArray())
                        video.Advance();
                    foreach (var particle in obj.components.OfType<ParticleSystem>())
                        if (obj.active)
                            particle.age += Time.deltaTime * Time.timeScale;
                }
                foreach (var routine in routines.ToArray())
                    if (routines.Contains(routine) && Due(routine))
                        Step(routine);
                foreach (var routine in routines.ToArray())
                    if (routines.Contains(routine) && routine.wait is WaitForEndOfFrame)
                        Step(routine);
                foreach (var destroy in destroys.ToArray())
                    if (Time.time >= destroy.Item2)
                    {
                        destroys.Remove(destroy);
                        destroy.Item1.Remove();
                    }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.Video
{
    /// <summary>Decodes nothing: Play makes the url's clip prepared and playing, 120 frames long; each
    /// frame advances one; at the last it stops and raises loopPointReached.</summary>
    public class VideoPlayer : Behaviour
    {
        public string url;
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public ulong frameCount { get; private set; }
        public long frame { get; private set; }
        public event Action<VideoPlayer> loopPointReached;

        public void Play()
        {
            isPrepared = isPlaying = true;
            frameCount = 120;
            frame = 0;
        }

        public void Stop()
        {
            isPlaying = false;
            frame = 0;
        }

        internal void Advance()
        {
            if (isPlaying && ++frame >= (long)frameCount)
            {
                isPlaying = false;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
