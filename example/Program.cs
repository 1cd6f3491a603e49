// The start: does the host's part (the mod loader and the game) for the phone mod, and no more.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MelonLoader;
using ModThatIsNotMod;
using ModThatIsNotMod.MonoBehaviours;
using PhoneStuff;
using StressLevelZero.AI;
using StressLevelZero.Combat;
using StressLevelZero.Interaction;
using StressLevelZero.Props;
using UnityEngine;
using UnityEngine.Video;
using Phone = PhoneStuff.PhoneStuff;

namespace PhoneHost
{
    /// <summary>
    /// Everything here is static, and bodies outlives each call, so Spawn clears and refills it and
    /// Status reads it after each action.
    /// </summary>
    public static class Program
    {
        /// <summary>The bodies placed near the phone for the explosion.</summary>
        public static readonly List<GameObject> bodies = new List<GameObject>();

        /// <summary>
        /// The mod is loaded, then the scene, then the phone is spawned; Scene empties the engine's
        /// object list first, so anything spawned before it would be lost, and the arguments then
        /// act on the one phone from left to right.
        /// </summary>
        public static void Main(string[] args)
        {
            Console.WriteLine(ModInfo());
            var mod = Load();
            Scene(mod);
            var phone = Spawn();
            foreach (var arg in args)
                Do(phone, arg);
        }

        /// <summary>Name, version and author, read from the MelonInfo attribute as the loader reads them.</summary>
        public static string ModInfo()
        {
            var info = typeof(EmbeddedStuff).Assembly.GetCustomAttribute<MelonInfoAttribute>();
            return $"{info.Name} {info.Version} by {info.Author}";
        }

        public static EmbeddedStuff Load()
        {
            var mod = new EmbeddedStuff();
            mod.OnAssemblyLoaded();
            return mod;
        }

        public static void Scene(EmbeddedStuff mod)
        {
            // The mod's scene hook runs after the engine has dropped its objects, pending starts,
            // destroys and coroutines, for build index 0 named Sandbox.
            Engine.LoadScene();
            mod.OnSceneWasInitialized(0, "Sandbox");
        }

        /// <summary>The phone as its prefab lays it out, the player's head and the bodies around it;
        /// then one frame, so that Start has run.</summary>
        public static Phone Spawn()
        {
            var root = new GameObject("Phone");
            root.transform.position = new Vector3(0, 1, 0);
            // The grip starts held, so Status reports "held" until something calls ForceDetach on
            // it.
            root.AddComponent<Grip>().held = true;
            Part("Shuffle(Audio)", root).AddComponent<AudioSource>();
            var video = Part("Shuffle(Video)", root);
            video.AddComponent<VideoPlayer>();
            video.AddComponent<AudioSource>();
            Part("Camera Back", root).AddComponent<Camera>();
            // Only the back camera starts active; camera=front swaps the two.
            Part("Camera Front", root, false).AddComponent<Camera>();
            Part("Gallery Screen", root).AddComponent<MeshRenderer>();
            Part("SamsungNote7", root);
            foreach (var name in new[] { "iPhone13Pro", "Collider", "BoxGrip (1)", "on" })
                Part(name, root, false);
            // Stored before the component is added, because AddComponent calls Awake at once;
            // SetFieldValues would set the phone's defaultDelay field to 3 by reflection.
            CustomMonoBehaviourHandler.storedValues[root] = new Dictionary<string, object> { { "defaultDelay", 3 } };
            var phone = root.AddComponent<Phone>();

            // The head sits 0.6 m above and 1 m behind the phone at (0, 1, 0).
            Player.head = Part("Head", null);
            Player.head.transform.position = new Vector3(0, 1.6f, -1);

            bodies.Clear();
            // The crab has no Rigidbody of its own; its Head body is parented to it, so Status
            // finds the crab's brain and damage receiver by walking up from that body.
            var crab = Part("Crab", null);
            crab.AddComponent<AIBrain>();
            crab.AddComponent<VisualDamageReceiver>();
            // Distances from the phone: Head 1, Layer 13 body 1.5, NPC 2, Prop 2.5, Destructable
            // 3, Out of reach 10; the NPC is on layer 12, the layer 13 body on 13, the rest on 0.
            Body("Head", new Vector3(1, 1, 0), 0).transform.parent = crab.transform;
            Body("NPC", new Vector3(-2, 1, 0), 12).AddComponent<AIBrain>();
            Body("Prop", new Vector3(0, 1, 2.5f), 0).AddComponent<Prop_DamageReceiver>();
            Body("Destructable", new Vector3(0, 1, -3), 0).AddComponent<ObjectDestructable>();
            Body("Layer 13 body", new Vector3(0, 2.5f, 0), 13).AddComponent<Prop_DamageReceiver>();
            Body("Out of reach", new Vector3(10, 1, 0), 0).AddComponent<Prop_DamageReceiver>();

            // About three 16 ms frames, enough for the first one to run the queued Start calls.
            Engine.RunFrames(0.05f);
            return phone;
        }

        private static GameObject Part(string name, GameObject parent, bool active = true)
        {
            var part = new GameObject(name) { active = active };
            if (parent != null)
            {
                part.transform.parent = parent.transform;
                part.transform.position = parent.transform.position;
            }
            return part;
        }

        private static GameObject Body(string name, Vector3 position, int layer)
        {
            var body = new GameObject(name) { layer = layer };
            body.transform.position = position;
            // Every body weighs 10, which divides any explosion push it gets.
            body.AddComponent<Rigidbody>().mass = 10;
            body.AddComponent<Collider>();
            bodies.Add(body);
            return body;
        }

        /// <summary>One argument: a PhoneStuff method name is a button press followed by 2 s of frames;
        /// wait=S, tilt=DEG, camera=front|back; anything else is reported and skipped.</summary>
        public static void Do(Phone phone, string arg)
        {
            // Everything after the first '=', or the whole argument when there is none, since
            // IndexOf then gives -1 and the substring starts at 0.
            var value = arg.Substring(arg.IndexOf('=') + 1);
            // Only a public, parameterless instance method declared on PhoneStuff itself counts as
            // a button; inherited methods and ones taking parameters give null.
            var button = typeof(Phone).GetMethod(arg, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (button != null)
            {
                button.Invoke(phone, null);
                // Two real seconds of frames let the coroutines, videos and timed destroys the
                // press started move on before the status is printed.
                Engine.RunFrames(2);
            }
            else if (arg.StartsWith("wait="))
                Engine.RunFrames(float.Parse(value, CultureInfo.InvariantCulture));
            else if (arg.StartsWith("tilt="))
            {
                // Sets the pitch only, replacing any earlier tilt: tilt=-30 is kept as 330
                // degrees. No frames run and nothing is printed.
                phone.transform.rotation = Quaternion.Euler(float.Parse(value, CultureInfo.InvariantCulture), 0, 0);
                return;
            }
            else if (arg == "camera=front" || arg == "camera=back")
            {
                phone.transform.Find("Camera Back").gameObject.SetActive(value == "back");
                phone.transform.Find("Camera Front").gameObject.SetActive(value == "front");
                return;
            }
            else
            {
                // Camera values other than front and back end up here too.
                Console.WriteLine($"unknown: {arg}");
                return;
            }
            // Reached only after a button press or a wait.
            Console.WriteLine(Status(phone));
        }

        public static string Status(Phone phone)
        {
            // Entries of imgs are file paths, since Size opens them; the first is shown as the
            // newest, or nothing when the list is empty.
            var newest = phone.imgs.FirstOrDefault();
            var screen = phone.transform.Find("Gallery Screen").GetComponent<MeshRenderer>().material.mainTexture;
            var music = phone.transform.Find("Shuffle(Audio)").GetComponent<AudioSource>();
            var video = phone.transform.Find("Shuffle(Video)").GetComponent<VideoPlayer>();
            // Which model shows is read from whether SamsungNote7 is active.
            var model = phone.transform.Find("SamsungNote7").gameObject.active ? "SamsungNote7" : "iPhone13Pro";
            var lines = new List<string>
            {
                $"photos: {phone.imgs.Count}" + (newest == null ? "" : $", newest {newest} {Size(newest)}"),
                $"gallery: {phone.currentImage}" + (screen == null ? "" : $", screen {screen.width}x{screen.height}"),
                "music: " + (music.isPlaying ? $"{music.clip.name} ({music.clip.length:F2} s)" : "none"),
                "video: " + (video.isPlaying ? video.url : "none"),
                $"phone: at {phone.transform.position}, {model}, " + (phone.GetComponent<Grip>().held ? "held" : "not held"),
            };
            foreach (var body in bodies)
            {
                var rigidbody = body.GetComponent<Rigidbody>();
                // Both lookups start at the rigidbody's object and climb through its parents, so a
                // body with neither shows only its speed.
                var brain = rigidbody.GetComponentInParent<AIBrain>();
                var taken = rigidbody.GetComponentInParent<AttackReceiver>();
                lines.Add($"  {body.name}: " + (brain == null ? "" : $"health {brain.health:F2}, muscle hits {brain.behaviour.muscleHits.Count}, ")
                    + (taken == null ? "" : $"damage taken {taken.damageTaken:F2}, ") + $"speed {rigidbody.velocity.magnitude:F2}");
            }
            return string.Join(Environment.NewLine, lines);
        }

        public static string Size(string file)
        {
            // The image is disposed once its size is read; a missing or unreadable file throws.
            using (var image = System.Drawing.Image.FromFile(file))
                return $"{image.Width}x{image.Height}";
        }
    }
}
