// Stand-in for the ModThatIsNotMod item loader: the members that src/ calls, plus the player's head and
// the stored field values that the host (the example) sets.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace ModThatIsNotMod
{
    public abstract class EmbeddedMod
    {
        public virtual void OnAssemblyLoaded() { }
        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }
    }

    public static class Audio
    {
        public static AudioMixerGroup sfxMixer = new AudioMixerGroup { name = "SFX" };
    }

    public static class Player
    {
        public static GameObject head;
        public static GameObject GetPlayerHead() => head;
    }
}

namespace ModThatIsNotMod.MonoBehaviours
{
    public static class CustomMonoBehaviourHandler
    {
        /// <summary>Field values by name that an item's prefab stores for a GameObject.</summary>
        public static readonly Dictionary<GameObject, Dictionary<string, object>> storedValues = new Dictionary<GameObject, Dictionary<string, object>>();

        public static void SetFieldValues(MonoBehaviour behaviour)
        {
            if (storedValues.TryGetValue(behaviour.gameObject, out var values))
                foreach (var value in values)
                    behaviour.GetType().GetField(value.Key).SetValue(behaviour, value.Value);
        }
    }
}
