// Stand-in for the mod loader (BepInEx), the mod API (R2API), the generated On.* hooks, the sound
// engine (AkSoundEngine) and RoR2BepInExPack's asset paths.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }
    public class BaseUnityPlugin : MonoBehaviour { }
    namespace Configuration { public class ConfigFile { } }
}

namespace R2API
{
    public static class PrefabAPI
    {
        public static GameObject InstantiateClone(GameObject g, string name, bool registerNetwork = true)
        {
            World.Log($"prefab {name} cloned from {g.name}{(registerNetwork ? " (network)" : "")}");
            // Only a logged, inactive copy is made here; with registerNetwork set, R2API also
            // registers the clone as a network prefab.
            return Copier.Copy(g, name, true);
        }
    }

    public static class LanguageAPI
    {
        public static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
        public static void Add(string token, string text) => Tokens[token] = text;
    }

    public static class SoundAPI
    {
        public static class SoundBanks
        {
            public static readonly List<byte[]> Banks = new List<byte[]>();
            /// <summary>
            /// The returned number is just the bank count here, not an id given by the sound
            /// engine, and no bank is loaded.
            /// </summary>
            public static uint Add(byte[] bank) { Banks.Add(bank); World.Log($"sound bank added ({bank.Length} bytes)"); return (uint)Banks.Count; }
        }
    }

    /// <summary>The content the plugin registered, as the game's catalogs would take it in.</summary>
    public static class ContentAddition
    {
        public static readonly List<GameObject> Bodies = new List<GameObject>(), Masters = new List<GameObject>(), Projectiles = new List<GameObject>();
        public static readonly List<SkillDef> SkillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> SkillFamilies = new List<SkillFamily>();
        public static readonly List<BuffDef> BuffDefs = new List<BuffDef>();
        public static readonly List<SurvivorDef> Survivors = new List<SurvivorDef>();
        public static readonly List<Type> EntityStates = new List<Type>();

        /// <summary>
        /// These always return true and list a duplicate twice, whereas R2API's versions validate
        /// the asset first and return false when they reject it.
        /// </summary>
        public static bool AddBody(GameObject g) { Bodies.Add(g); return true; }
        public static bool AddMaster(GameObject g) { Masters.Add(g); return true; }
        public static bool AddProjectile(GameObject g) { Projectiles.Add(g); return true; }
        public static bool AddSkillDef(SkillDef d) { SkillDefs.Add(d); return true; }
        public static bool AddSkillFamily(SkillFamily f) { SkillFamilies.Add(f); return true; }
        public static bool AddBuffDef(BuffDef b) { BuffDefs.Add(b); return true; }
        public static bool AddSurvivorDef(SurvivorDef s) { Survivors.Add(s); return true; }
        public static bool AddEntityState<T>(out bool wasAdded) { wasAdded = !EntityStates.Contains(typeof(T)); if (wasAdded) EntityStates.Add(typeof(T)); return wasAdded; }
    }

    namespace ContentManagement { internal class NamespaceMarker { } }
}

namespace On.RoR2
{
    /// <summary>The generated hook for RoR2.CharacterBody.RecalculateStats; the last subscriber runs outermost.</summary>
    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        private static readonly List<hook_RecalculateStats> hooks = new List<hook_RecalculateStats>();
        public static event hook_RecalculateStats RecalculateStats { add => hooks.Add(value); remove => hooks.Remove(value); }
        public static int RecalculateStatsHooks => hooks.Count;
        internal static void Invoke(global::RoR2.CharacterBody self, orig_RecalculateStats original)
        {
            orig_RecalculateStats call = original;
            foreach (var h in hooks) { var inner = call; var hook = h; call = s => hook(inner, s); }
            call(self);
        }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        private static readonly List<hook_TakeDamageProcess> hooks = new List<hook_TakeDamageProcess>();
        public static event hook_TakeDamageProcess TakeDamageProcess { add => hooks.Add(value); remove => hooks.Remove(value); }
        public static int TakeDamageProcessHooks => hooks.Count;
        internal static void Invoke(global::RoR2.HealthComponent self, global::RoR2.DamageInfo info, orig_TakeDamageProcess original)
        {
            orig_TakeDamageProcess call = original;
            foreach (var h in hooks) { var inner = call; var hook = h; call = (s, d) => hook(inner, s, d); }
            call(self, info);
        }
    }
}

/// <summary>Stand-in for the sound engine: every play gets an id; stopping one is logged.</summary>
public static class AkSoundEngine
{
    private static uint lastId;
    public static readonly HashSet<uint> Playing = new HashSet<uint>();
    public static uint PostEvent(string name, GameObject obj)
    {
        // Every call gets a fresh id here, even for an event no bank defines, while the real sound
        // engine returns 0 when the post fails.
        uint id = ++lastId;
        Playing.Add(id);
        World.Log($"sound {name} on {(obj ? obj.name : "nothing")} at {(obj ? obj.transform.position : Vector3.zero)} (play id {id})");
        return id;
    }
    public static void StopPlayingID(uint id)
    {
        if (Playing.Remove(id)) World.Log($"sound stopped (play id {id})");
    }
}

namespace RoR2BepInExPack
{
    public static class GameAssetPathsBetter
    {
        public static class RoR2_Base_GreaterWisp
        {
            public const string matGreaterWisp_mat = "RoR2/Base/GreaterWisp/matGreaterWisp.mat";
            public const string WispCannonGhost_prefab = "RoR2/Base/GreaterWisp/WispCannonGhost.prefab";
        }
        public static class RoR2_Base_Wisp
        {
            public const string matWispFire_mat = "RoR2/Base/Wisp/matWispFire.mat";
            public const string WispDeath_prefab = "RoR2/Base/Wisp/WispDeath.prefab";
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// Always true here; the real property is true only while a server is running.
    /// </summary>
    public static class NetworkServer { public static bool active => true; }
}
