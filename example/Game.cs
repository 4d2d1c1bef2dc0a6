// The host's part: loads the plugin as the mod loader does, then plays the game's part for one
// player from typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using Host;
using R2API;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public class Game
    {
        /// <summary>
        /// Printed by Run whenever Command matches no case or a number in the line fails to parse.
        /// </summary>
        public const string Usage = "usage: variant <primary|secondary|utility|special> <n> | skin <n> | spawn | ally <x> <y> <z> [health] | enemy <x> <y> <z> [health] | aim <x> <y> <z> | move <x> <y> <z> | hold <button>... <seconds> | press <button> | wait <seconds> | status";
        /// <summary>
        /// The only names hold and press accept; Step turns each into one input-bank button.
        /// </summary>
        static readonly string[] Buttons = { "primary", "secondary", "utility", "special", "jump", "sprint" };

        /// <summary>
        /// Every message goes out here, including world events once Load has pointed World.OnEvent
        /// at it.
        /// </summary>
        public readonly Action<string> Print;
        /// <summary>
        /// Static, so the plugin is created once per process: a later Game's Load only rewires
        /// World.OnEvent and returns.
        /// </summary>
        public static BaseUnityPlugin Plugin { get; private set; }
        /// <summary>
        /// Made on first need by variant, skin or spawn, always for the first registered survivor's
        /// body.
        /// </summary>
        public CharacterMaster Master { get; private set; }
        public CharacterBody Player { get; private set; }
        public GameObject Hud { get; private set; }
        /// <summary>
        /// World point to aim at, null until the first aim command; Step re-applies it every step,
        /// so the aim follows the body as it moves.
        /// </summary>
        private Vector3? aimPoint;
        /// <summary>
        /// Buttons held by the running hold or press; Step pushes their state every step, and the
        /// command clears the set when its wait ends.
        /// </summary>
        private readonly HashSet<string> down = new HashSet<string>();

        public Game(Action<string> print) { Print = print; }

        /// <summary>As the mod loader does: finds the [BepInPlugin] class in the assembly and adds it to a GameObject,
        /// so Awake runs; then the game builds its catalogs.</summary>
        public void Load(Assembly assembly)
        {
            World.OnEvent = Print;
            // Plain reference test: once a plugin exists, later calls stop here.
            if (!ReferenceEquals(Plugin, null)) return;
            // First throws if the assembly has no [BepInPlugin] class; if there are several, only
            // the first found is loaded.
            Type type = assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            var info = type.GetCustomAttribute<BepInPlugin>();
            Print($"loading {info.Name} {info.Version} ({info.GUID})");
            var manager = new GameObject("BepInEx_Manager");
            Plugin = (BaseUnityPlugin)manager.AddComponent(type);
            World.EndOfFrame();
            DamageMacros.Init();
            // Lists what the plugin added to the content collections, one printed line each.
            foreach (string line in Registered()) Print(line);
        }

        /// <summary>
        /// Lazy: nothing runs until enumerated. Each registered body must have a SkillLocator with
        /// all four slots and a ModelSkinController, or enumeration stops with a
        /// NullReferenceException at that body.
        /// </summary>
        public IEnumerable<string> Registered()
        {
            foreach (var s in ContentAddition.Survivors)
            {
                // Child 0 of the display prefab is taken as the model; its local height is the
                // reported raise.
                Transform raised = s.displayPrefab.transform.GetChild(0);
                yield return $"survivor {s.displayNameToken}: body {s.bodyPrefab.name}, display {s.displayPrefab.name} (model raised {raised.localPosition.y:0.##})";
            }
            foreach (var b in ContentAddition.Bodies)
            {
                var slots = b.GetComponents<GenericSkill>();
                yield return $"body {b.name}: {LanguageAPI.Tokens.GetValueOrDefault(b.GetComponent<CharacterBody>().baseNameToken)}, {slots.Length} skill slots";
                var locator = b.GetComponent<SkillLocator>();
                // Each slot lists its family's variants by name token; a family missing from
                // ContentAddition.SkillFamilies is flagged.
                foreach (var (slot, skill) in new[] { ("primary", locator.primary), ("secondary", locator.secondary), ("utility", locator.utility), ("special", locator.special) })
                    yield return $"  {slot} {skill.skillName}: {string.Join(", ", skill.skillFamily.variants.Select(v => v.skillDef.skillNameToken))}" +
                        (ContentAddition.SkillFamilies.Contains(skill.skillFamily) ? "" : " (family not registered)");
                var skins = b.GetComponentInChildren<ModelSkinController>();
                yield return $"  skins: {string.Join(", ", skins.skins.Select(s => s.nameToken))}";
            }
            foreach (var m in ContentAddition.Masters) yield return $"master {m.name}: body {m.GetComponent<CharacterMaster>().bodyPrefab.name}";
            yield return $"projectiles ({ContentAddition.Projectiles.Count}): {string.Join(", ", ContentAddition.Projectiles.Select(p => p.name))}";
            yield return $"buffs ({ContentAddition.BuffDefs.Count}): {string.Join(", ", ContentAddition.BuffDefs.Select(p => p.name))}";
            yield return $"skill families ({ContentAddition.SkillFamilies.Count}), skill defs ({ContentAddition.SkillDefs.Count})";
            yield return $"entity states ({ContentAddition.EntityStates.Count}): {string.Join(", ", ContentAddition.EntityStates.Select(t => t.Name))}";
            yield return $"hooks: CharacterBody.RecalculateStats {On.RoR2.CharacterBody.RecalculateStatsHooks}, HealthComponent.TakeDamageProcess {On.RoR2.HealthComponent.TakeDamageProcessHooks}";
        }

        /// <summary>Runs one typed command; a wrong one prints the usage line.</summary>
        public void Run(string line)
        {
            // Empty entries are dropped, so a run of spaces separates like one space and a blank
            // line does nothing.
            string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return;
            try
            {
                // Only FormatException from Int or Float becomes the usage line; other exceptions,
                // such as an OverflowException for an out-of-range integer, pass to the caller.
                if (!Command(a)) Print(Usage);
            }
            catch (FormatException) { Print(Usage); }
        }

        /// <summary>
        /// Returns false when no case fits: unknown word, wrong argument count, unknown slot or
        /// button, or no live player for move, hold and press.
        /// </summary>
        private bool Command(string[] a)
        {
            switch (a[0])
            {
                // Keyed by the skill name of that slot on the first survivor's body prefab:
                // "variant secondary 1" sets loadout.variants[that skillName] = 1.
                case "variant" when a.Length == 3 && Slot(a[1]) != null:
                    Master ??= NewMaster();
                    Master.loadout.variants[Slot(a[1]).skillName] = Int(a[2]);
                    Print($"loadout: {a[1]} variant {a[2]}");
                    return true;
                case "skin" when a.Length == 2:
                    Master ??= NewMaster();
                    Master.loadout.skin = Int(a[1]);
                    Print($"loadout: skin {a[1]}");
                    return true;
                case "spawn" when a.Length == 1:
                    Spawn();
                    return true;
                case "ally" when a.Length == 4 || a.Length == 5:
                    Add("RoR2/Base/Drones/Drone2Body.prefab", TeamIndex.Player, a);
                    return true;
                case "enemy" when a.Length == 4 || a.Length == 5:
                    Add("Prefabs/CharacterBodies/CommandoBody", TeamIndex.Monster, a);
                    return true;
                case "aim" when a.Length == 4:
                    aimPoint = Vec(a, 1);
                    Aim();
                    return true;
                // Player's bool test is false before spawn and after the body is destroyed, so
                // move is rejected then.
                case "move" when a.Length == 4 && Player:
                    Player.inputBank.moveVector = Vec(a, 1);
                    return true;
                // Every token between the word and the last must be a button, and the last is the
                // time: "hold primary jump 1.5" holds both for 1.5 s, while "hold primary x" fails
                // parsing and prints usage.
                case "hold" when a.Length >= 3 && a.Skip(1).Take(a.Length - 2).All(Buttons.Contains) && Player:
                    float seconds = Float(a[a.Length - 1]);
                    foreach (string b in a.Skip(1).Take(a.Length - 2)) down.Add(b);
                    Wait(seconds);
                    // Clearing only changes the set; the release reaches the input bank on the
                    // next Step, so it shows up in the following wait or press.
                    down.Clear();
                    return true;
                case "press" when a.Length == 2 && Buttons.Contains(a[1]) && Player:
                    down.Add(a[1]);
                    // Exactly one step, since Wait turns World.Step into Round(1) = 1 step.
                    Wait(World.Step);
                    down.Clear();
                    return true;
                case "wait" when a.Length == 2:
                    Wait(Float(a[1]));
                    return true;
                case "status" when a.Length == 1:
                    foreach (string l in Status()) Print(l);
                    return true;
            }
            return false;
        }

        private CharacterMaster NewMaster()
        {
            var m = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
            m.bodyPrefab = ContentAddition.Survivors[0].bodyPrefab;
            return m;
        }

        /// <summary>
        /// Reads the survivor's body prefab, not the spawned body, so it works before spawn.
        /// </summary>
        private GenericSkill Slot(string name) => SlotOf(ContentAddition.Survivors[0].bodyPrefab.GetComponent<SkillLocator>(), name);
        /// <summary>
        /// Any name other than the four slots gives null.
        /// </summary>
        private static GenericSkill SlotOf(SkillLocator l, string name) =>
            name == "primary" ? l.primary : name == "secondary" ? l.secondary : name == "utility" ? l.utility : name == "special" ? l.special : null;

        /// <summary>The player's body at (0, 10, 0); the game hands control over, and puts the body's crosshair on
        /// the HUD, once the body has left its spawn state.</summary>
        public void Spawn()
        {
            if (Player) { Print("already spawned"); return; }
            Master ??= NewMaster();
            // Spawns at a fixed point on the Player team from the master, which variant or skin
            // may already have made.
            Player = Master.SpawnBody(new Vector3(0f, 10f, 0f), Quaternion.identity, TeamIndex.Player);
            // Applies an aim given before spawning.
            Aim();
            // First throws if the body has no state machine named Body.
            var body = Player.GetComponents<EntityStateMachine>().First(m => m.customName == "Body");
            // Steps the world until the Body machine has a state other than the spawn state,
            // giving up after 500 steps; the crosshair is made either way.
            for (int i = 0; i < 500 && (body.state == null || body.state is EntityStates.SpawnTeleporterState); i++) Step();
            Hud = UnityEngine.Object.Instantiate(Player.defaultCrosshairPrefab);
            Hud.GetComponent<HudElement>().targetCharacterBody = Player;
        }

        private void Add(string address, TeamIndex team, string[] a)
        {
            var prefab = AssetText.Game.Load<GameObject>(address);
            var g = UnityEngine.Object.Instantiate(prefab, Vec(a, 1), Quaternion.identity);
            var body = g.GetComponent<CharacterBody>();
            body.teamComponent.teamIndex = team;
            if (a.Length == 5)
            {
                float h = Float(a[4]);
                // The base maximum is raised to at least h and stats are recalculated before
                // health is set, so h fits: base 100 with 250 gives health 250, while with 40 the
                // base stays 100 and health is 40.
                body.baseMaxHealth = Mathf.Max(body.baseMaxHealth, h);
                body.RecalculateStats();
                body.healthComponent.health = h;
            }
            Print($"{g.name} on team {team} at {g.transform.position}");
        }

        private void Aim()
        {
            // Unit vector from the aim origin to the point; nothing changes without a player or a
            // point.
            if (Player && aimPoint.HasValue) Player.inputBank.aimDirection = (aimPoint.Value - Player.inputBank.aimOrigin).normalized;
        }

        public void Wait(float seconds)
        {
            // Rounded to the nearest step count, ties to even, and never below one: if World.Step
            // were 0.02, "wait 0.05" gives Round(2.5) = 2 steps, and "wait 0" still gives one.
            int steps = Math.Max(1, (int)Math.Round(seconds / World.Step));
            for (int i = 0; i < steps; i++) Step();
        }

        /// <summary>
        /// All six buttons are pushed every step, held or not, so button edges track the down set;
        /// the aim is then renewed before the world advances.
        /// </summary>
        private void Step()
        {
            if (Player)
            {
                var input = Player.inputBank;
                input.skill1.PushState(down.Contains("primary"));
                input.skill2.PushState(down.Contains("secondary"));
                input.skill3.PushState(down.Contains("utility"));
                input.skill4.PushState(down.Contains("special"));
                input.jump.PushState(down.Contains("jump"));
                input.rawSprintInput.PushState(down.Contains("sprint"));
                Aim();
            }
            World.StepOnce();
        }

        /// <summary>
        /// Lazy like Registered; the player part assumes the Ultron tracker, a ModelSkinController
        /// and the named model children on the body.
        /// </summary>
        public IEnumerable<string> Status()
        {
            yield return $"time {World.Time:0.00}";
            // Every live object with a CharacterBody: player, allies and enemies alike.
            foreach (var body in World.Live.Select(g => g.GetComponent<CharacterBody>()).Where(b => b))
            {
                var h = body.healthComponent;
                string buffs = string.Join(" ", body.activeBuffs.Select(b => b.name));
                yield return $"{body.name} team {body.teamComponent.teamIndex} at {body.transform.position} health {h.health:0.####}/{h.fullHealth:0.####} barrier {h.barrier:0.####} move speed {body.moveSpeed:0.####} buffs [{buffs}]";
            }
            if (!Player) yield break;
            foreach (var m in Player.GetComponents<EntityStateMachine>())
                yield return $"  {m.customName}: {m.state?.GetType().Name}";
            var l = Player.skillLocator;
            foreach (var slot in new[] { "primary", "secondary", "utility", "special" })
            {
                var s = SlotOf(l, slot);
                // Recharge time appears only while stock is below its maximum.
                yield return $"  {slot} {s.skillDef.skillNameToken}: stock {s.stock}/{s.maxStock}" + (s.stock < s.maxStock ? $", recharge {s.cooldownRemaining:0.##} s" : "");
            }
            var skins = Player.GetComponentInChildren<ModelSkinController>();
            yield return $"  skin {skins.skins[skins.currentSkinIndex].nameToken}";
            var parts = Player.GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>();
            var model = parts.FindChild("Model").GetComponent<SkinnedMeshRenderer>();
            // Each named part must exist under the model's ChildLocator; Jet parts also report
            // their y scale.
            yield return $"  model: {model.material?.name} {model.sharedMesh?.name}; " + string.Join(" ", new[] { "JetL", "JetR", "JetCenter", "Tentacles", "Pointer", "WispFlame", "WispFlameHand", "WispFlameCannon" }
                .Select(n => parts.FindChild(n)).Select(t => $"{t.name}:{(t.gameObject.activeSelf ? "shown" : "hidden")}" + (t.name.StartsWith("Jet") ? $"(y {t.localScale.y:0.##})" : "")));
            var tracker = Player.GetComponent<Ultron.UltronTracker>();
            var target = tracker.GetTrackingTarget();
            var reticle = World.Live.Select(g => g.GetComponent<Ultron.UltronTrackerVisual>()).FirstOrDefault(v => v);
            // Style is read from which pip child is active, with Core Pip checked first: that one
            // shown means heal style, the cloned pip shown means shock style, and neither means
            // not styled yet.
            string style = !reticle ? "no reticle" : reticle.transform.Find("Core Pip").gameObject.activeSelf ? "heal style" : reticle.transform.Find("Core Pip(Clone)").gameObject.activeSelf ? "shock style" : "reticle not styled yet";
            yield return $"  tracked: {(target ? target.healthComponent.name : "none")}, {style}";
            if (Hud)
            {
                // Child "Circle (1)" of the crosshair instance; its z angle and image state are
                // reported.
                var inner = Hud.transform.Find("Circle (1)");
                yield return $"  crosshair inner circle: angle {inner.eulerAngles.z:0.#}, {(inner.GetComponent<RawImage>().enabled ? "shown" : "hidden")}";
            }
        }

        /// <summary>
        /// Invariant culture, so "1.5" reads the same in any locale; bad text throws
        /// FormatException, which Run turns into the usage line.
        /// </summary>
        static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
        static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        /// <summary>
        /// Three numbers from a[i], a[i+1] and a[i+2], read as x, y and z.
        /// </summary>
        static Vector3 Vec(string[] a, int i) => new Vector3(Float(a[i]), Float(a[i + 1]), Float(a[i + 2]));
    }
}
