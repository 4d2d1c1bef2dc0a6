/*
 * Registers a flying healer-drone survivor with the game. At plugin start it loads an embedded
 * asset bundle and sound bank, builds cloned projectile, drone, effect and tracker prefabs,
 * assembles the body prefab with its model, skins, hurtbox and four skill slots, and registers the
 * survivor, master, buffs and entity states through R2API's ContentAddition. Most prefabs are
 * clones of base-game assets fetched through Addressables or the legacy resource loader, with
 * materials and child objects swapped. The build steps hand their results to one another through
 * public static fields, so the call order in Awake matters. Two game hooks attached at the end of
 * body creation change behaviour at run time: one adds to or halves move speed for the mod's
 * buffs, and the other turns this body's hits on same-team targets into healing.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using RoR2.Navigation;
using RoR2.Projectile;
using RoR2.UI;
using Ultron.Modules;
using Ultron.GalraRex;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;

namespace Ultron
{
    /// <summary>
    /// BepInEx identifies the plugin by the MODUID string given here, alongside the display name
    /// and version in the same attribute.
    /// </summary>
    [BepInPlugin(MODUID, "Ultron", "3.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// A const, so its value is compiled into the attribute above and into any other code that
        /// reads it.
        /// </summary>
        public const string MODUID = "com.rob.Ultron";

        /// <summary>
        /// Set once in Awake from the embedded resource and never unloaded here. CreateMaterial and
        /// every LoadAsset call in the build methods read it, so it has to be assigned before any
        /// of them run.
        /// </summary>
        public static AssetBundle mainAssetBundle;
        /// <summary>
        /// Cache for the Commando body's first default material. CreateMaterial fills it on its
        /// first call and then copies it as the shader template for every custom material.
        /// </summary>
        internal static Material commandoMat;

        /// <summary>
        /// Assembled by CreateUltronBody. The survivor def, the display prefab and the master
        /// prefab all point at this one object.
        /// </summary>
        public static GameObject ultronBodyPrefab;
        /// <summary>
        /// Cloned from the body prefab's first child after the body has been registered.
        /// CreateUltronSurvivor hands it to the character-select screen.
        /// </summary>
        public static GameObject ultronDisplayPrefab;
        /// <summary>
        /// Clone of the base-game healing drone master. Its bodyPrefab is repointed to
        /// ultronBodyPrefab, so a master spawned from it uses this body.
        /// </summary>
        public static GameObject ultronMasterPrefab;
        public static SurvivorDef ultronSurvivorDef;

        /// <summary>
        /// All three orbs are clones of one grenade-launcher projectile and differ only in ghost,
        /// impact effect, blast settings and healing fraction. The jellyfish and wisp skins swap
        /// the ghosts of the first two.
        /// </summary>
        public static GameObject ultOrbProjectile;
        public static GameObject basicOrbProjectile;
        public static GameObject megaOrbProjectile;

        /// <summary>
        /// Area projectiles built from the spore grenade zone with its damage-over-time component
        /// removed. Each keeps only a visual child and a fixed lifetime.
        /// </summary>
        public static GameObject droneHealProjectile;
        public static GameObject droneDamageProjectile;
        /// <summary>
        /// Drone models cloned from the bundle without network registration. Each one has its
        /// renderers' materials replaced in CreateProjectile.
        /// </summary>
        public static GameObject helperDrone;
        public static GameObject ultronDrone;
        public static GameObject jellyDrone;
        public static GameObject wispDrone;

        /// <summary>
        /// Built in CreateEffects, the last build step Awake calls.
        /// </summary>
        public static GameObject zapChargeEffectPrefab;

        /// <summary>
        /// Created near the end of CreateUltronBody, just before the stats hook that checks them is
        /// attached.
        /// </summary>
        public static BuffDef ultronSpeedBuff;
        public static BuffDef ultronSlowBuff;

        /// <summary>
        /// Indicator prefab built in CreateAssets from the Huntress tracking indicator.
        /// </summary>
        public static GameObject trackerPrefab;

        /// <summary>
        /// Private copies of two construct beam materials, each with its colour ramp texture
        /// replaced.
        /// </summary>
        public static Material beamMat;
        public static Material beamMat2;

        /// <summary>
        /// BepInEx calls this once when the plugin loads, so every prefab, skill and survivor is
        /// built and registered during game start-up.
        /// </summary>
        private void Awake()
        {
            // The resource name is the assembly's default namespace followed by the embedded file
            // name. It has to match the project's embedded resource exactly for the stream to be
            // found.
            using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ultron.ultron"))
            {
                mainAssetBundle = AssetBundle.LoadFromStream(manifestResourceStream);
            }
            // The whole sound bank is read into a byte array sized to the stream's length and
            // handed to R2API's SoundAPI, which registers it with the game's sound engine.
            using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ultron.ultron_bank.bnk"))
            {
                byte[] soundBankBytes = new byte[manifestResourceStream.Length];
                manifestResourceStream.Read(soundBankBytes, 0, soundBankBytes.Length);
                SoundAPI.SoundBanks.Add(soundBankBytes);
            }
            
            // The bundle and sound bank are loaded first because CreateUltronBody,
            // CreateProjectile and CreateMaterial all read mainAssetBundle. CreateUltronSurvivor
            // must follow CreateUltronBody, since it reads ultronBodyPrefab and
            // ultronDisplayPrefab, which stay null until that method has run. CreateProjectile
            // runs before CreateUltronBody, whose skins read the orb projectiles.
            CreateAssets();
            CreateProjectile();
            CreateUltronBody();
            CreateUltronSurvivor();
            // Effects depend only on base-game assets, not on the body or survivor, so they can be
            // built last.
            CreateEffects();

            // Each skill state class is added to the game's entity state catalog, so that skill
            // defs and state machine transitions can refer to it by type. The out flag that
            // reports whether the type was added is discarded.
            ContentAddition.AddEntityState<Barrage>(out _);
            ContentAddition.AddEntityState<Dash>(out _);
            ContentAddition.AddEntityState<FireBeam>(out _);
            ContentAddition.AddEntityState<Zap>(out _);
            ContentAddition.AddEntityState<MainState>(out _);
            ContentAddition.AddEntityState<FireOrb>(out _);
            ContentAddition.AddEntityState<FireDrone>(out _);
            ContentAddition.AddEntityState<EnterBarrage>(out _);
            ContentAddition.AddEntityState<ChargeBomba>(out _);
            ContentAddition.AddEntityState<Bomba>(out _);
            // The nano-beam states are registered one stage at a time, from the entry state
            // through to the end state, so that every stage is in the catalog.
            ContentAddition.AddEntityState<GalraRex.Beam2.EnterNanoBeam>(out _);
            ContentAddition.AddEntityState<GalraRex.Beam2.NanoBeam2>(out _);
            ContentAddition.AddEntityState<GalraRex.Beam2.NanoBeam3>(out _);
            ContentAddition.AddEntityState<GalraRex.Beam2.NanoBeam4>(out _);
            ContentAddition.AddEntityState<GalraRex.Beam2.EndNanoBeam>(out _);
        }
        /// <summary>
        /// Builds the lock-on indicator prefab and the two recoloured beam materials. It must run
        /// before CreateProjectile and CreateUltronBody, which read only other fields, so its
        /// position in Awake is free apart from following the bundle load.
        /// </summary>
        private void CreateAssets()
        {
            #region Assets
            // The third argument, false, leaves the clone unregistered with the network, as with
            // every visual-only clone in this class.
            trackerPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/HuntressTrackingIndicator"), "RobUltronTrackerPrefab", false);
            // Children are found by their exact names in the Huntress indicator. Find returns null
            // if a name does not match, and the GetComponent call chained onto it would then fail.
            trackerPrefab.transform.Find("Core Pip").GetComponent<SpriteRenderer>().sprite = Addressables.LoadAssetAsync<Sprite>("RoR2/DLC3/Drone Tech/texHealingIcon.png").WaitForCompletion();
            // An alpha of 50/255 is about 0.2, so the pip is mostly transparent. The same alpha is
            // reused on the bottom, holder and aura pieces.
            trackerPrefab.transform.Find("Core Pip").GetComponent<SpriteRenderer>().color = new Color(0.5f, 1f, 0.5f, 50f / 255f);
            trackerPrefab.transform.Find("Core Pip").localScale = Vector3.one * 0.01f;


            // ignore everything below this, i tweaked the shit out of this and got it to look the way i wanted through a lot of hard work i dont want to accidentally break lol

            GameObject Bottom = UnityEngine.Object.Instantiate(trackerPrefab.transform.Find("Core Pip").gameObject, trackerPrefab.transform);
            Bottom.transform.localPosition = Vector3.zero;
            Bottom.transform.localScale = Vector3.one * 0.125f;
            Bottom.GetComponent<SpriteRenderer>().sprite = Addressables.LoadAssetAsync<Sprite>("RoR2/DLC3/Drone Tech/texCommandActivateTarget.png").WaitForCompletion();
            Bottom.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 50f / 255f);

            // Every sprite under Holder gets the same lock-on sprite. Each one is offset 0.19
            // along local x, rotated 90 degrees and squashed to 0.05 by 0.03. The truth test on
            // rend skips any renderer that has already been destroyed.
            foreach (SpriteRenderer rend in trackerPrefab.transform.Find("Holder").gameObject.GetComponentsInChildren<SpriteRenderer>())
            {
                if (rend)
                {
                    rend.sprite = Addressables.LoadAssetAsync<Sprite>("RoR2/Base/Engi/texUIEngiMissileLockedOn.png").WaitForCompletion();
                    rend.gameObject.transform.localPosition = new Vector3(0.19f, 0f, 0f);
                    rend.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 90f));
                    rend.gameObject.transform.localScale = new Vector3(0.05f, 0.03f, 1f);
                    rend.color = new Color(0.5f, 1f, 0.5f, 50f / 255f);
                }
            }

            // Aura copies Holder after Holder's sprites have been edited, so it starts with them.
            // The loop then turns its children to 270 degrees instead of 90, mirroring the
            // originals, and tints them cyan (0.5, 1, 1) instead of green.
            GameObject Aura = UnityEngine.Object.Instantiate(trackerPrefab.transform.Find("Holder").gameObject, trackerPrefab.transform);
            Aura.transform.localPosition = Vector3.zero;
            Aura.transform.localScale = Vector3.one;
            foreach (SpriteRenderer rend in Aura.GetComponentsInChildren<SpriteRenderer>())
            {
                if (rend)
                {
                    rend.sprite = Addressables.LoadAssetAsync<Sprite>("RoR2/Base/Engi/texUIEngiMissileLockedOn.png").WaitForCompletion();
                    rend.gameObject.transform.localPosition = new Vector3(0.19f, 0f, 0f);
                    rend.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 270f));
                    rend.gameObject.transform.localScale = new Vector3(0.05f, 0.03f, 1f);
                    rend.color = new Color(0.5f, 1f, 1f, 50f/255f);
                }
            }

            // The dark core shrinks to 0.12 and takes a green tint of 135/255 on red and blue,
            // with an alpha of 50/255.
            trackerPrefab.transform.Find("Core, Dark").localScale = Vector3.one * 0.12f;
            trackerPrefab.transform.Find("Core, Dark").GetComponent<SpriteRenderer>().color = new Color(135 / 255f, 1f, 135 / 255f, 50 / 255f);

            // Inner copies the resized dark core and shrinks it to 0.09, so it sits inside it. It
            // gets a blue tint at alpha 100/255 (about 0.39) and an overbrightening UI material.
            GameObject Inner = UnityEngine.Object.Instantiate(trackerPrefab.transform.Find("Core, Dark").gameObject, trackerPrefab.transform);
            Inner.transform.localPosition = Vector3.zero;
            Inner.transform.localScale = Vector3.one * 0.09f;
            Inner.GetComponent<SpriteRenderer>().color = new Color(85 / 255f, 137 / 255f, 1f, 100f / 255f);
            Inner.GetComponent<SpriteRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/Base/UI/SpecialUIMaterials/matUIOverbrighten2x.mat").WaitForCompletion();

            // All six sprite pieces, the three originals and their three copies, are switched off
            // in the prefab, so instances start with none of them shown.
            trackerPrefab.transform.Find("Core Pip").gameObject.SetActive(false);
            Bottom.SetActive(false);
            
            trackerPrefab.transform.Find("Holder").gameObject.SetActive(false);
            Aura.SetActive(false);
            
            trackerPrefab.transform.Find("Core, Dark").gameObject.SetActive(false);
            Inner.SetActive(false);

            // The component is added only after every piece exists and has been disabled.
            UltronTrackerVisual visualizer = trackerPrefab.AddComponent<UltronTrackerVisual>();

            // Instantiate makes a separate material, so the SetTexture call changes only this copy
            // and not the game's shared construct beam material.
            beamMat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/DLC1/MajorAndMinorConstruct/matMajorConstructBeam.mat").WaitForCompletion());
            beamMat.SetTexture("_RemapTex", Addressables.LoadAssetAsync<Texture>("RoR2/Base/Common/ColorRamps/texRampGolem.png").WaitForCompletion());

            // Same copy-then-recolour pattern as beamMat, using the backdrop material and the
            // electric golem ramp.
            beamMat2 = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/DLC1/MajorAndMinorConstruct/matConstructBeamBackdrop.mat").WaitForCompletion());
            beamMat2.SetTexture("_RemapTex", Addressables.LoadAssetAsync<Texture>("RoR2/Base/Common/ColorRamps/texRampGolemElectric.png").WaitForCompletion());
            #endregion
        }

        /// <summary>
        /// Builds the charge effect used for the zap skill by cloning the Clay Bruiser minigun
        /// charge effect and swapping its particle materials.
        /// </summary>
        private void CreateEffects()
        {
            #region Effects
            // Not network-registered, like the other visual clones.
            zapChargeEffectPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/ClayBruiser/ChargeClayBruiserMinigun.prefab").WaitForCompletion(), "RobUltronZapChargeEffect", false);
            zapChargeEffectPrefab.transform.Find("FlameTrails, World").GetComponent<ParticleSystemRenderer>().trailMaterial = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matLightningArm.mat").WaitForCompletion();
            zapChargeEffectPrefab.transform.Find("FlameBillboards, Local").GetComponent<ParticleSystemRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/Base/Loader/matLoaderLightningLarge.mat").WaitForCompletion();
            // The smoke and light children are deactivated rather than removed, so they stay in
            // the prefab but never render.
            zapChargeEffectPrefab.transform.Find("SmokeBillboard").gameObject.SetActive(false);
            zapChargeEffectPrefab.transform.Find("Point Light").gameObject.SetActive(false);
            // The dark ring takes the lunar teleporter lightning material, matching the lightning
            // look of the trails and billboards above.
            zapChargeEffectPrefab.transform.Find("Ring, Dark").GetComponent<ParticleSystemRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/Base/Teleporters/matTPLunarLightning.mat").WaitForCompletion();
            zapChargeEffectPrefab.transform.Find("FlameTrails, World").GetComponent<ParticleSystemRenderer>().trailMaterial = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matLightningArm.mat").WaitForCompletion();

            #endregion
        }

        /// <summary>
        /// Runs for every damage event once it is attached in CreateUltronBody. When the attacker's
        /// body carries this survivor's name token and the target is on the attacker's team, the
        /// hit becomes a heal of the same amount and the damage is cancelled. All other hits pass
        /// through untouched.
        /// </summary>
        private void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Both checks use Unity's overloaded truth test, so a destroyed target or attacker
            // counts as missing and skips the conversion.
            if (self && damageInfo.attacker)
            {
                CharacterBody attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
                // The attacker is identified by the name token assigned in CreateUltronBody, so
                // any body given that token is treated the same way.
                if (attackerBody.baseNameToken == "ROB_ULTRON_BODY_NAME")
                {
                    
                        // Only same-team hits are converted. If the teams differ, or either team
                        // component is missing, the hit goes through as normal damage.
                        if (self.body.teamComponent && attackerBody.teamComponent && self.body.teamComponent.teamIndex == attackerBody.teamComponent.teamIndex)
                        {
                            // The target is healed by the full incoming damage amount; for
                            // example, a 55-damage orb hit on an ally restores 55 health. The true
                            // argument marks the heal as non-regen healing.
                            self.Heal(damageInfo.damage, default(ProcChainMask), true);
                            // Zeroing the damage, proc coefficient and force, and setting
                            // rejected, stops the original call from also hurting the ally,
                            // triggering on-hit items or knocking it back.
                            damageInfo.damage = 0f;
                            damageInfo.procCoefficient = 0f;
                            damageInfo.rejected = true;
                            damageInfo.force = Vector3.zero;
                        }
                    
                    
                
                }
            }
            // orig is called on every path, so the game's own damage processing and any other
            // hooks always run, even for a rejected hit.
            orig(self, damageInfo);
        }

        /// <summary>
        /// Builds a game-shader material from a bundle material of the same name. It copies the
        /// Commando template, then maps the bundle material's standard properties (_Color,
        /// _MainTex, _EmissionMap, _BumpMap) onto the game shader's names. For example,
        /// CreateMaterial("matUltron", 3, white, 0) copies the colour, main texture and emission
        /// map, sets emission to white at power 3, and leaves the normal strength at 0.
        /// </summary>
        public static Material CreateMaterial(string materialName, float emission, Color emissionColor, float normalStrength)
        {
            // The template is looked up only the first time, when the cached field is still empty.
            // Later calls reuse the cached material.
            if (!commandoMat) commandoMat = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial;

            // The copy is made before the bundle lookup. When the name is not found, the shared
            // template itself is returned instead of a copy.
            Material material = UnityEngine.Object.Instantiate<Material>(commandoMat);
            Material newMaterial = mainAssetBundle.LoadAsset<Material>(materialName);

            if (!newMaterial) return commandoMat;

            material.name = materialName;
            material.SetColor("_Color", newMaterial.GetColor("_Color"));
            material.SetTexture("_MainTex", newMaterial.GetTexture("_MainTex"));
            material.SetColor("_EmColor", emissionColor);
            material.SetFloat("_EmPower", emission);
            material.SetTexture("_EmTex", newMaterial.GetTexture("_EmissionMap"));

            // The normal texture is copied only when the strength is positive. The strength is
            // always written, so a strength of 0 leaves the template's normal texture in place
            // with no visible effect.
            if (normalStrength > 0)
                material.SetTexture("_NormalTex", newMaterial.GetTexture("_BumpMap"));
            material.SetFloat("_NormalStrength", normalStrength);

            return material;
        }
        /// <summary>
        /// The shorter overloads chain down to the full one. Supplying just the name gives emission
        /// 0, a black emission colour and a normal strength of 0.
        /// </summary>
        public static Material CreateMaterial(string materialName)
        {
            return CreateMaterial(materialName, 0);
        }
        public static Material CreateMaterial(string materialName, float emission)
        {
            return CreateMaterial(materialName, emission, Color.black);
        }
        public static Material CreateMaterial(string materialName, float emission, Color emissionColor)
        {
            return CreateMaterial(materialName, emission, emissionColor, 0);
        }


        /// <summary>
        /// Builds the three orb projectiles, the four drone model prefabs and the two drone area
        /// projectiles. It registers the five projectiles with ContentAddition so the game's
        /// projectile catalog can spawn them.
        /// </summary>
        private void CreateProjectile()
        {
            #region Projectiles
            #region Orb Projectile
            // The third argument, true, registers the clone with the network. Projectiles are
            // spawned on the server and mirrored to clients, so this is needed. All three orbs
            // start from this same grenade-launcher prefab.
            ultOrbProjectile = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab").WaitForCompletion(), "RobUltronOrbProjectile", true);
            // The ghost is the visual that follows the projectile. It comes from the Lemurian
            // fireball, with its Flames particle material swapped for the construct beam material.
            GameObject ultOrbGhost = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Lemurian/FireballGhost.prefab").WaitForCompletion(), "RobUltronOrbProjectileGhost", false);
            ultOrbGhost.transform.Find("Flames").GetComponent<ParticleSystemRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/DLC1/MajorAndMinorConstruct/matMajorConstructBeam.mat").WaitForCompletion();
            SetGhostPrefab(ultOrbProjectile, ultOrbGhost);
            // The explosion effect shown on impact comes from the minor construct.
            ultOrbProjectile.GetComponent<ProjectileImpactExplosion>().impactEffect = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/MajorAndMinorConstruct/OmniExplosionVFXMinorConstruct.prefab").WaitForCompletion();
            // The ultimate orb keeps HealOnDestroy's default fraction, while the basic and mega
            // orbs set it to 1.
            ultOrbProjectile.AddComponent<HealOnDestroy>();
            ContentAddition.AddProjectile(ultOrbProjectile);

            #endregion
            #region Basic Orb Projectile
            basicOrbProjectile = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab").WaitForCompletion(), "RobUltronBasicOrbProjectile", true);
            // The ultOrbGhost local is reused to hold the basic orb's ghost, cloned from the lunar
            // golem twin shot.
            ultOrbGhost = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarGolem/LunarGolemTwinShotProjectileGhost.prefab").WaitForCompletion(), "RobUltronBasicOrbProjectileGhost", false);

            SetGhostPrefab(basicOrbProjectile, ultOrbGhost);
            basicOrbProjectile.GetComponent<ProjectileImpactExplosion>().impactEffect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarWisp/LunarWispTrackingBombExplosion.prefab").WaitForCompletion();
            // A 10-unit radius with no falloff means every target inside the blast takes the full
            // amount, whether it is at the centre or the edge.
            basicOrbProjectile.GetComponent<ProjectileImpactExplosion>().blastRadius = 10f;
            basicOrbProjectile.GetComponent<ProjectileImpactExplosion>().falloffModel = BlastAttack.FalloffModel.None;
            basicOrbProjectile.AddComponent<HealOnDestroy>().fraction = 1f;
            ContentAddition.AddProjectile(basicOrbProjectile);

            #endregion
            #region Mega Orb Projectile
            megaOrbProjectile = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab").WaitForCompletion(), "RobUltronMegaOrbProjectile", true);
            ultOrbGhost = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarWisp/LunarWispTrackingBombGhost.prefab").WaitForCompletion(), "RobUltronMegaOrbProjectileGhost", false);

            SetGhostPrefab(megaOrbProjectile, ultOrbGhost);
            megaOrbProjectile.GetComponent<ProjectileImpactExplosion>().impactEffect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarWisp/LunarWispTrackingBombExplosion.prefab").WaitForCompletion();
            // The mega orb keeps the grenade's original blast radius and falloff, unlike the basic
            // orb.
            megaOrbProjectile.AddComponent<HealOnDestroy>().fraction = 1f;
            ContentAddition.AddProjectile(megaOrbProjectile);

            #endregion

            #region Drone Projectiles

            // These are separate material instances from the ones CreateUltronBody makes under the
            // same names. The helper drone's material uses emission power 5, while the default
            // skin's uses 2.
            Material ultronMat = CreateMaterial("matUltron", 3f, Color.white, 0f);
            Material helpMat = CreateMaterial("matHELP", 5f, Color.white, 0f);

            // Game materials are assigned directly here without copying, so the drones share them
            // with the base game.
            Material wispMat = Addressables.LoadAssetAsync<Material>("RoR2/Base/GreaterWisp/matGreaterWispFire.mat").WaitForCompletion();
            Material ultronExplosion = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matGolemExplosion.mat").WaitForCompletion();

            #region Helper Drone
            // GetComponentInChildren returns only the first renderer of each type, so only one
            // mesh and one particle renderer on the helper drone are changed.
            helperDrone = PrefabAPI.InstantiateClone(mainAssetBundle.LoadAsset<GameObject>("HelperDrone"), "RobUltronHelperDrone", false);
            helperDrone.GetComponentInChildren<MeshRenderer>().material = helpMat;
            helperDrone.GetComponentInChildren<ParticleSystemRenderer>().material = wispMat;

            #endregion

            #region Ultron Drone
            ultronDrone = PrefabAPI.InstantiateClone(mainAssetBundle.LoadAsset<GameObject>("UltronDrone"), "RobUltronDrone", false);
            ultronDrone.GetComponentInChildren<MeshRenderer>().material = ultronMat;
            ultronDrone.GetComponentInChildren<ParticleSystemRenderer>().material = ultronExplosion;
            #endregion
            #region Jelly Drone
            Material jellyMat = Addressables.LoadAssetAsync<Material>("RoR2/Base/Jellyfish/matJellyfish.mat").WaitForCompletion();
            // Unlike the helper drone, every mesh and skinned mesh renderer on the jellyfish drone
            // gets the jellyfish material.
            jellyDrone = PrefabAPI.InstantiateClone(mainAssetBundle.LoadAsset<GameObject>("JellyDrone"), "RobJellyDrone", false);
            foreach (MeshRenderer rend in jellyDrone.GetComponentsInChildren<MeshRenderer>())
            {
                if (rend)
                    rend.material = jellyMat;
            }

            foreach (SkinnedMeshRenderer rend in jellyDrone.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (rend)
                    rend.material = jellyMat;
            }
            #endregion
            #region Wisp Drone

            // Asset paths come from RoR2BepInExPack's generated path constants rather than string
            // literals. The mesh renderers take the greater wisp body material, and the particle
            // renderers take the small wisp's fire material.
            Material greaterWisp = Addressables.LoadAssetAsync<Material>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_GreaterWisp.matGreaterWisp_mat).WaitForCompletion();
            Material regularWisp = Addressables.LoadAssetAsync<Material>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Wisp.matWispFire_mat).WaitForCompletion();
            wispDrone = PrefabAPI.InstantiateClone(mainAssetBundle.LoadAsset<GameObject>("WispDrone"), "RobWispDrone", false);
            foreach (MeshRenderer rend in wispDrone.GetComponentsInChildren<MeshRenderer>())
            {
                if (rend)
                    rend.material = greaterWisp;
            }

            foreach (ParticleSystemRenderer rend in wispDrone.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                if (rend)
                    rend.material = regularWisp;
            }
            #endregion

            #region Heal Projectile

            // Network-registered like the orbs. Its scale is reset to one so that only the
            // attached effect sets its visual size.
            droneHealProjectile = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/SporeGrenadeProjectileDotZone"), "RobUltronDroneHealProjectile", true);
            droneHealProjectile.transform.localScale = Vector3.one;
            // Removing the damage-over-time zone leaves a projectile that harms nothing by itself.
            UnityEngine.Object.Destroy(droneHealProjectile.GetComponent<ProjectileDotZone>());
            // Clearing the flight sound loop stops the inherited spore grenade loop from playing.
            droneHealProjectile.GetComponent<ProjectileController>().flightSoundLoop = null;
            // The heal zone lives 2 seconds, while the damage zone built below lives 5.
            droneHealProjectile.AddComponent<DestroyOnTimer>().duration = 2f;

            // The bundle's HealEffect asset is edited in place, taking the area material of the
            // teleporter heal nova. Because this happens before the clone is made, the clone
            // carries that material.
            GameObject healEffectPrefab = mainAssetBundle.LoadAsset<GameObject>("HealEffect");
            GameObject healNovaEffect = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/TPHealNovaEffect");
            Material healMat = healNovaEffect.transform.Find("AreaIndicator").GetComponent<ParticleSystemRenderer>().material;
            healEffectPrefab.GetComponentInChildren<ParticleSystemRenderer>().material = healMat;
            // The grenade zone's first child, its original visual, is destroyed before the new
            // effect is parented. Destroy targets that specific object, so the new effect is not
            // affected.
            UnityEngine.Object.Destroy(droneHealProjectile.transform.GetChild(0).gameObject);

            GameObject healEffect = PrefabAPI.InstantiateClone(healEffectPrefab, "DroneHealEffect", false);
            healEffect.transform.parent = droneHealProjectile.transform;
            healEffect.transform.localPosition = Vector3.zero;
            // A scale of 16 × 2 = 32 units.
            healEffect.transform.localScale = Vector3.one * 16f * 2f;

            ContentAddition.AddProjectile(droneHealProjectile);

            #endregion
            #region Damage Projectile

            // Built the same way as the heal projectile. It differs only in its 5-second lifetime,
            // the bundle's BurnEffect asset and a lightning sphere particle material.
            droneDamageProjectile = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/SporeGrenadeProjectileDotZone"), "RobUltronDroneDamageProjectile", true);
            droneDamageProjectile.transform.localScale = Vector3.one;
            UnityEngine.Object.Destroy(droneDamageProjectile.GetComponent<ProjectileDotZone>());
            droneDamageProjectile.GetComponent<ProjectileController>().flightSoundLoop = null;
            droneDamageProjectile.AddComponent<DestroyOnTimer>().duration = 5f;

            GameObject burnEffectPrefab = mainAssetBundle.LoadAsset<GameObject>("BurnEffect");
            burnEffectPrefab.GetComponentInChildren<ParticleSystemRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matLightningSphere.mat").WaitForCompletion();
            UnityEngine.Object.Destroy(droneDamageProjectile.transform.GetChild(0).gameObject);

            GameObject burnEffect = PrefabAPI.InstantiateClone(burnEffectPrefab, "DroneDamageEffect", false);
            burnEffect.transform.parent = droneDamageProjectile.transform;
            burnEffect.transform.localPosition = Vector3.zero;
            burnEffect.transform.localScale = Vector3.one * 16f * 2f;

            ContentAddition.AddProjectile(droneDamageProjectile);
            #endregion

            #endregion
            #endregion
        }
        /// <summary>
        /// Builds the playable body from the base healing drone. It swaps in the bundle model with
        /// four skins, sets stats, crosshair and language tokens, replaces all skills with four new
        /// skill families, registers the body, display and master, and finally creates the buffs
        /// and attaches both game hooks.
        /// </summary>
        private void CreateUltronBody()
        {
            #region Body
            // The clone inherits the drone's components. The model, the generic skills and several
            // CharacterBody fields are then replaced below.
            ultronBodyPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Drones/Drone2Body.prefab").WaitForCompletion(), "RobUltronBody", true);


            // All four primary skill defs run on the Weapon state machine. Nano-beam and plasma
            // cutter both enter EnterNanoBeam and differ only in name and icon.
            SkillDef beamSkillDef = Skills.CreatePrimarySkillDef(new SerializableEntityStateType(typeof(FireBeam)), "Weapon", "ENCEPHALO-RAY", "UNLEASH A BURNING ENERGY BEAM THAT DEALS <style=cIsDamage>350% DAMAGE</style>, ENDING IN AN <style=cIsUtility>EXPLOSION</style> DEALING <style=cIsDamage>500% DAMAGE</style>.", mainAssetBundle.LoadAsset<Sprite>("texPrimaryIcon"), false);
            SkillDef orbSkillDef = Skills.CreatePrimarySkillDef(new SerializableEntityStateType(typeof(FireOrb)), "Weapon", "REPULSOR BLAST", "FIRE NANO PULSE CANNONS THAT <style=cIsHealth>HARM HOSTILE COMBATANTS</style> AND <style=cIsHealing>HEAL FRIENDLY COMBATANTS</style> FOR <style=cIsDamage>320%</style>.", mainAssetBundle.LoadAsset<Sprite>("texAltPrimaryIcon"), false);
            SkillDef nanoBeamSkillDef = Skills.CreatePrimarySkillDef(new SerializableEntityStateType(typeof(GalraRex.Beam2.EnterNanoBeam)), "Weapon", "NANO-BEAM", "CHARGE UP A SCORCHING PLASMA BEAM THAT DEALS <style=cIsDamage>270%-630% DAMAGE PER SECOND</style>.", mainAssetBundle.LoadAsset<Sprite>("texNanoBeamIcon"), false);
            SkillDef plasmaCutterSkillDef = Skills.CreatePrimarySkillDef(new SerializableEntityStateType(typeof(GalraRex.Beam2.EnterNanoBeam)), "Weapon", "PLASMA CUTTER", "CHARGE UP A SCORCHING PLASMA BEAM THAT DEALS <style=cIsDamage>270%-630% DAMAGE PER SECOND</style>.", mainAssetBundle.LoadAsset<Sprite>("texPlasmaBeamIcon"), false);


            // The crosshair is a clone of the Captain crosshair. Its inner circle gets the Captain
            // inner texture at half opacity.
            GameObject crosshairPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Captain/CaptainCrosshair.prefab").WaitForCompletion(), "RobUltronCrosshair", false);
            crosshairPrefab.transform.Find("Circle (1)").GetComponentInChildren<RawImage>().texture = Addressables.LoadAssetAsync<Texture>("RoR2/Base/Captain/texCaptainCrosshairInner.png").WaitForCompletion();
            crosshairPrefab.transform.Find("Circle (1)").GetComponentInChildren<RawImage>().color = new Color(1f, 1f, 1f, 0.5f);

            // The inner circle is shrunk to 0.32 of its size and given a CrosshairRotator.
            crosshairPrefab.transform.Find("Circle (1)").localScale *= 0.32f;
            crosshairPrefab.transform.Find("Circle (1)").gameObject.AddComponent<CrosshairRotator>();

            // Only the first RawImage found in the hierarchy is disabled. The inner circle's
            // image, edited above, keeps its own enabled state unless it happens to be that first
            // one.
            crosshairPrefab.GetComponentInChildren<RawImage>().enabled = false;

            CrosshairController crosshairCont = crosshairPrefab.GetComponentInChildren<CrosshairController>();
            // Crosshair opacity ranges from 0.15 to 0.75 as the spread grows, with the spread
            // capped at 15 degrees.
            crosshairCont.minSpreadAlpha = 0.15f;
            crosshairCont.maxSpreadAlpha = 0.75f;
            crosshairCont.maxSpreadAngle = 15f;

            // The name token registered here is the one the damage hook compares against to
            // recognise this body as the attacker.
            LanguageAPI.Add("ROB_ULTRON_BODY_NAME", "HEL-P");
            LanguageAPI.Add("ROB_ULTRON_BODY_LORE", "''Yeah, but why a dinky little healing drone?''\r\n\r\nA pile of scraps sits scattered on the bench, with the barest hint of organization. Two men in grease-covered overalls, stuffed to the brim with hand tools, preside over it.\r\n\r\n''Compact, agile, and it's already got all the ports on the mobo I need to interface all the new parts.''\r\n\r\n''This thing is ancient tech, man. I don't care how much you upgrade it, this is turd polishing.''\r\n\r\n''Just you wait til I get done with this baby. Watch and learn.''\r\n\r\n''There's no way this is gonna work...''\r\n\r\nScrews and wires fly as more modules and components are roughly patched into the drone's systems. \r\n\r\n''Voila! Now just to fire 'er up and see how she runs!''\r\n\r\nThe drone's headlights flicker and fade, and the tech swiftly knocks it with the heel of his hand. It comes to life and floats into the air above the table.\r\n\r\n''Welcome to the world, HEL-P! You're here to save lives and protect our crew.''\r\n\r\nThe drone beeps in acknowledgement.\r\n\r\n''Run weapons tests.''\r\n\r\nThe drone beeps, and a gooseneck arm snakes out of the drone's rear panel. Three claw-like appendages unfold and shudder as it amasses energy. Suddenly, a laser erupts from the arm, blasting a hole in the whiteboard behind the two technicians.\r\n\r\n''Woah! You sure that kinda power delivery is safe for this little thing?''\r\n\r\n''Just you wait, it gets better. HEL-P, command override IMPERATIVE: PATCH!''\r\n\r\nThe drone beeps, and flicks its arm towards the two techs, sending out two miniscule drones. The drones gently land on each of their shoulders, emitting a small green aura.\r\n\r\n''Holy crap, how did you get that module to fit onboard?\r\n\r\n''With enough spare parts, a RAM upgrade, and a little know-how, you can make these old things do plenty. That's not even the best part, though. HEL-P, execute Kona Protocol!''\r\n\r\nAnother beep of acknowledgement, and a port rotates open on the underside of the drone, dispensing a dark liquid into the tech's now-empty mug.\r\n\r\n''...Is that a coffee maker?''");
            LanguageAPI.Add("ROB_ULTRON_BODY_SUBTITLE", "Mildly Confused Helper");


            #region CharacterBody
            CharacterBody bodyComponent = ultronBodyPrefab.GetComponent<CharacterBody>();
            bodyComponent.baseNameToken = "ROB_ULTRON_BODY_NAME";
            bodyComponent.subtitleNameToken = "ROB_ULTRON_BODY_SUBTITLE";
            bodyComponent.portraitIcon = mainAssetBundle.LoadAsset<Texture>("texHELPIcon");
            // The same RGB 71/168/83 green is reused as the survivor's primaryColor and as the
            // colour of both buffs.
            bodyComponent.bodyColor = new Color(71 / 255f, 168 / 255f, 83 / 255f);

            // Acceleration 50, speed 14 and base health 50 replace the drone's values outright.
            bodyComponent.baseAcceleration = 50f;
            bodyComponent.baseMoveSpeed = 14f;
            bodyComponent.baseMaxHealth = 50f;
            // Health growth per level is scaled from the cloned drone's value, not set to a fixed
            // number.
            bodyComponent.levelMaxHealth *= 0.2f;
            bodyComponent.baseDamage = 11f;
            // Per-level damage is 11 × 0.2 = 2.2, and per-level regen is 0.5 × 0.2 = 0.1. At level
            // 3, for example, base damage is 11 + 2 × 2.2 = 15.4.
            bodyComponent.levelDamage = bodyComponent.baseDamage * 0.2f;
            bodyComponent.baseRegen = 0.5f;
            bodyComponent.levelRegen = bodyComponent.baseRegen * 0.2f;
            bodyComponent.armor = 0f;
            // Assigning the flags replaces any the drone had, leaving ImmuneToExecutes as the only
            // one.
            bodyComponent.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;

            //spreadbloom stuff from captain
            bodyComponent.spreadBloomCurve = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CaptainBody").GetComponent<CharacterBody>().spreadBloomCurve;
            // Captain's bloom curve is paired with a decay time of 0.1 seconds.
            bodyComponent.spreadBloomDecayTime = 0.1f;
            bodyComponent.spreadBloomInternal = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CaptainBody").GetComponent<CharacterBody>().spreadBloomInternal;

            // The same crosshair is also set as the sprint override, so sprinting does not swap it
            // out.
            bodyComponent._defaultCrosshairPrefab = crosshairPrefab;
            bodyComponent.preferredInitialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            // A multiplier of 1 means sprinting adds no speed.
            bodyComponent.sprintingSpeedMultiplier = 1f;
            bodyComponent.sprintCrosshairPrefabOverride = crosshairPrefab;

            // The body arrives in a robot crate drop pod when spawning by pod.
            bodyComponent.preferredPodPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Toolbot/RoboCratePod.prefab").WaitForCompletion();


            // Both the body's preferred state and the state machine start in the teleporter spawn
            // state, then fall back to MainState as their main state.
            ultronBodyPrefab.GetComponent<EntityStateMachine>().initialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            ultronBodyPrefab.GetComponent<EntityStateMachine>().mainStateType = new SerializableEntityStateType(typeof(MainState));
            ultronBodyPrefab.AddComponent<EquipmentSlot>();
            // UltronTracker is attached to the body prefab; the secondary drone skill is built as
            // a tracking skill below.
            ultronBodyPrefab.AddComponent<UltronTracker>();
            #endregion
            #region Model

            // The parent is stored before the old model is destroyed, because modelTransform
            // cannot be read once that object is gone.
            ModelLocator modelLocator = ultronBodyPrefab.GetComponent<ModelLocator>();

            Transform parent = modelLocator.modelTransform.parent;
            // DestroyImmediate removes the drone's model at once, rather than at frame end as
            // Destroy would. Later lookups, such as the display clone's GetChild, therefore see
            // only the new model.
            UnityEngine.Object.DestroyImmediate(modelLocator.modelTransform.gameObject);

            // The bundle model is placed under the old parent at its local origin, with no
            // rotation, at quarter scale.
            GameObject model = UnityEngine.Object.Instantiate(mainAssetBundle.LoadAsset<GameObject>("mdlUltron"));
            model.transform.parent = parent;
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
            model.transform.localScale = Vector3.one * 0.25f;

            model.AddComponent<UltronAnimationEvents>();

            // ModelLocator is repointed at the new model so the game drives this model instead of
            // the destroyed one.
            modelLocator.modelTransform = model.transform;

            // matHELP with emission power 2 is the default look. The Ultron material is kept for
            // the Ultron skin.
            Material ultronMat = CreateMaterial("matUltron", 3f, Color.white, 0f);
            Material cuteUltronMat = CreateMaterial("matHELP", 2f, Color.white, 0f);

            Mesh ultronMesh = mainAssetBundle.LoadAsset<Mesh>("meshUltron");
            Mesh helpMesh = mainAssetBundle.LoadAsset<Mesh>("meshHELP");

            Mesh jellyfishMesh = mainAssetBundle.LoadAsset<Mesh>("meshJellyfish");
            Mesh wispMesh = mainAssetBundle.LoadAsset<Mesh>("meshWisp");

            // The local is named greaterWisp but holds the greater wisp fire material. It is used
            // for the jet and flame particles, not for the wisp skin's body.
            Material greaterWisp = Addressables.LoadAssetAsync<Material>("RoR2/Base/GreaterWisp/matGreaterWispFire.mat").WaitForCompletion();

            ChildLocator childLocator = model.GetComponent<ChildLocator>();

            // The HELP material and mesh are applied directly as well, so the prefab looks right
            // even before any skin is applied.
            childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>().material = cuteUltronMat;
            childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>().sharedMesh = helpMesh;
            childLocator.FindChild("JetCenter").GetComponent<ParticleSystemRenderer>().material = greaterWisp;
            childLocator.FindChild("JetL").GetComponent<ParticleSystemRenderer>().material = greaterWisp;
            childLocator.FindChild("JetR").GetComponent<ParticleSystemRenderer>().material = greaterWisp;
            childLocator.FindChild("WispFlame").GetComponent<ParticleSystemRenderer>().material = greaterWisp;
            childLocator.FindChild("WispFlameHand").GetComponent<ParticleSystemRenderer>().material = greaterWisp;
            childLocator.FindChild("WispFlameCannon").GetComponent<ParticleSystemRenderer>().material = greaterWisp;

            // Light infos are left empty and auto-population is off, so the model's lights are not
            // tracked by CharacterModel.
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = bodyComponent;
            characterModel.autoPopulateLightInfos = false;
            characterModel.baseLightInfos = new CharacterModel.LightInfo[]
            {
            };
            // Four renderer entries: the body mesh and the centre, left and right jets. Other
            // renderers on the model are not listed here.
            characterModel.baseRendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = cuteUltronMat,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>()
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = greaterWisp,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("JetCenter").GetComponent<ParticleSystemRenderer>()
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = greaterWisp,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("JetL").GetComponent<ParticleSystemRenderer>()
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = greaterWisp,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("JetR").GetComponent<ParticleSystemRenderer>()
                    },
                };

            #region Skins

            // The default skin repeats the base renderer list, so selecting it restores the HELP
            // material on the body and the fire material on the jets.
            SkinDef defaultSkin = Skins.NewSkinDef(model.gameObject, "Default", mainAssetBundle.LoadAsset<Sprite>("texHelpySkin"),
                new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = cuteUltronMat,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>()
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = greaterWisp,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("JetCenter").GetComponent<ParticleSystemRenderer>()
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = greaterWisp,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("JetL").GetComponent<ParticleSystemRenderer>()
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = greaterWisp,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("JetR").GetComponent<ParticleSystemRenderer>()
                    },
                });

            // The mesh swap targets the Model renderer. Each skin brings its own mesh for that one
            // renderer: HELP, jellyfish, wisp or Ultron.
            defaultSkin.skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[] {
                new SkinDefParams.MeshReplacement() {
                    mesh = helpMesh,
                    renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>()
                }
            };

            // Every skin's activation list names the same eight children and sets each one
            // explicitly, so switching skins never leaves another skin's parts showing. The
            // default skin shows only the side jets and the Pointer.
            defaultSkin.skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[]
            {
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetL").gameObject, shouldActivate = true},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetR").gameObject, shouldActivate = true},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetCenter").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("Tentacles").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("Pointer").gameObject, shouldActivate = true},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlame").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlameHand").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlameCannon").gameObject, shouldActivate = false},
            };

            // The jellyfish skin uses the game's jellyfish material on both the body mesh and the
            // Tentacles particle renderer.
            Material jellyfishMat = Addressables.LoadAssetAsync<Material>("RoR2/Base/Jellyfish/matJellyfish.mat").WaitForCompletion();
            SkinDef jellySkin = Skins.NewSkinDef(model.gameObject, "Jellyfish", mainAssetBundle.LoadAsset<Sprite>("texJellySkin"),
                new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = jellyfishMat,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>()
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = jellyfishMat,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("Tentacles").GetComponent<ParticleSystemRenderer>()
                    },
                });

            jellySkin.skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[] {
                new SkinDefParams.MeshReplacement() {
                    mesh = jellyfishMesh,
                    renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>()
                }
            };

            // Only the Tentacles child is shown for this skin.
            jellySkin.skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[]
            {
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetL").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetR").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetCenter").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("Tentacles").gameObject, shouldActivate = true},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("Pointer").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlame").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlameHand").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlameCannon").gameObject, shouldActivate = false},
            };

            // Under this skin the basic and ultimate orbs use the Vagrant cannon ghost. The mega
            // orb is not listed, so it keeps its own ghost.
            jellySkin.skinDefParams.projectileGhostReplacements = new SkinDefParams.ProjectileGhostReplacement[]
            {
                new SkinDefParams.ProjectileGhostReplacement{
                    projectilePrefab = basicOrbProjectile,
                    projectileGhostReplacementPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Vagrant/VagrantCannonGhost.prefab").WaitForCompletion(),
                },
                new SkinDefParams.ProjectileGhostReplacement{
                    projectilePrefab = ultOrbProjectile,
                    projectileGhostReplacementPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Vagrant/VagrantCannonGhost.prefab").WaitForCompletion(),
                }
            };

            // The wisp skin lists only the body renderer, which takes the greater wisp body
            // material.
            SkinDef wispSkin = Skins.NewSkinDef(model.gameObject, "Wisp", mainAssetBundle.LoadAsset<Sprite>("texWispSkin"),
                new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = Addressables.LoadAssetAsync<Material>("RoR2/Base/GreaterWisp/matGreaterWisp.mat").WaitForCompletion(),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>()
                    },
                });

            wispSkin.skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[] {
                new SkinDefParams.MeshReplacement() {
                    mesh = wispMesh,
                    renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>()
                }
            };

            // Only the three wisp flames are shown for this skin.
            wispSkin.skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[]
            {
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetL").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetR").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetCenter").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("Tentacles").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("Pointer").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlame").gameObject, shouldActivate = true},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlameHand").gameObject, shouldActivate = true},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlameCannon").gameObject, shouldActivate = true},
            };

            // Under this skin the same two orbs use the greater wisp cannon ghost instead.
            wispSkin.skinDefParams.projectileGhostReplacements = new SkinDefParams.ProjectileGhostReplacement[]
            {
                new SkinDefParams.ProjectileGhostReplacement{
                    projectilePrefab = basicOrbProjectile,
                    projectileGhostReplacementPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_GreaterWisp.WispCannonGhost_prefab).WaitForCompletion()
                },
                new SkinDefParams.ProjectileGhostReplacement{
                    projectilePrefab = ultOrbProjectile,
                    projectileGhostReplacementPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_GreaterWisp.WispCannonGhost_prefab).WaitForCompletion()
                }
            };

            // The Ultron skin uses the emission-3 Ultron material on the body and the golem
            // explosion material on the centre jet.
            SkinDef ultronSkin = Skins.NewSkinDef(model.gameObject, "Ultron", mainAssetBundle.LoadAsset<Sprite>("texUltronSkin"),
                new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = ultronMat,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>()
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matGolemExplosion.mat").WaitForCompletion(),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        ignoresMaterialOverrides = false,
                        renderer = childLocator.FindChild("JetCenter").GetComponent<ParticleSystemRenderer>()
                    },
                });

            ultronSkin.skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[] {
                new SkinDefParams.MeshReplacement() {
                    mesh = ultronMesh,
                    renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>()
                }
            };

            // Only the centre jet is shown for this skin.
            ultronSkin.skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[]
            {
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetL").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetR").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("JetCenter").gameObject, shouldActivate = true},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("Tentacles").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("Pointer").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlame").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlameHand").gameObject, shouldActivate = false},
                new SkinDefParams.GameObjectActivation{gameObject = childLocator.FindChild("WispFlameCannon").gameObject, shouldActivate = false},
            };

            // The array order sets each skin's index, and index 0 (the default skin) is the one
            // used when none has been chosen.
            ModelSkinController skinController = model.gameObject.AddComponent<ModelSkinController>();
            skinController.skins = new SkinDef[]
            {
                    defaultSkin,
                    jellySkin,
                    wispSkin,
                    ultronSkin
            };
            // The animator is read from the CharacterModel's own object, which is the model root.
            skinController.animator = characterModel.GetComponent<Animator>();
            skinController.characterModel = characterModel;

            characterModel.mainSkinnedMeshRenderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>();

            #endregion
            #endregion
            #region Hurtbox
            // The model gets a single hurtbox on the MainHurtbox child, linked back to the body's
            // HealthComponent.
            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();

            HurtBox mainHurtBox = childLocator.FindChild("MainHurtbox").gameObject.AddComponent<HurtBox>();
            // The entityPrecise layer is the layer used for precise hits against characters.
            mainHurtBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            mainHurtBox.healthComponent = ultronBodyPrefab.GetComponent<HealthComponent>();
            // Marked as bullseye so it can be targeted by aim assist. This is why bullseyeCount
            // below is 1.
            mainHurtBox.isBullseye = true;
            mainHurtBox.damageModifier = HurtBox.DamageModifier.Normal;
            mainHurtBox.hurtBoxGroup = hurtBoxGroup;
            // indexInGroup has to match this hurtbox's position in the hurtBoxes array assigned
            // next, which is 0.
            mainHurtBox.indexInGroup = 0;

            hurtBoxGroup.hurtBoxes = new HurtBox[]
            {
                mainHurtBox
            };
            hurtBoxGroup.mainHurtBox = mainHurtBox;
            hurtBoxGroup.bullseyeCount = 1;
            #endregion
            #region SkillLocator
            // Literal display text is written straight into the passive skill's token fields, with
            // no language entry registered for it.
            SkillLocator skillLocator = ultronBodyPrefab.GetComponent<SkillLocator>();
            skillLocator.passiveSkill.enabled = true;
            skillLocator.passiveSkill.skillNameToken = "DYNAMIC FLIGHT";
            skillLocator.passiveSkill.skillDescriptionToken = "HEL-P IS ABLE TO <style=cIsUtility>FLY FREELY</style>, BUT IS <style=cIsHealth>EXTREMELY FRAGILE</style>.";
            skillLocator.passiveSkill.icon = mainAssetBundle.LoadAsset<Sprite>("texPassiveIcon");

            // The component list is collected before the new skills are added, and Destroy on a
            // component is deferred. Only the drone's inherited skills are removed; the four added
            // below are not.
            foreach (GenericSkill skill in ultronBodyPrefab.GetComponents<GenericSkill>())
            {
                UnityEngine.Object.Destroy(skill);
            }

            // Three primary variants, with the beam at default index 0.
            GenericSkill primaryGenericSkill = ultronBodyPrefab.AddComponent<GenericSkill>();
            SkillFamily primaryFamily = new SkillFamily
            {
                catalogIndex = 0,
                defaultVariantIndex = 0,
                variants = new SkillFamily.Variant[]
                {
                    new SkillFamily.Variant
                    {
                        skillDef = beamSkillDef,
                        unlockableDef = null,
                        viewableNode = null
                    },

                    new SkillFamily.Variant
                    {
                        skillDef = orbSkillDef,
                        unlockableDef = null,
                        viewableNode = null
                    },
                    
                    new SkillFamily.Variant
                    {
                        skillDef = plasmaCutterSkillDef,
                        unlockableDef = null,
                        viewableNode = null
                    },
                }
            };
            // The backing field is assigned directly on the prefab's component.
            primaryGenericSkill._skillFamily = primaryFamily;
            primaryGenericSkill.skillName = "UltronPrimary";
            primaryGenericSkill.hideInCharacterSelect = false;
            ultronBodyPrefab.GetComponent<SkillLocator>().primary = primaryGenericSkill;
            
            // Every family has to be registered, or the game's skill catalog will not know it.
            ContentAddition.AddSkillFamily(primaryFamily);

            #region Secondary

            // The drone skill holds one charge on a 10-second cooldown that starts only when the
            // skill ends. It cancels sprinting and needs a fresh key press for each use.
            SkillDefInfo droneSkillDefInfo = new SkillDefInfo()
            {
                skillName = "UltronDrone",
                skillNameToken = "IMPERATIVE: PATCH",
                skillDescriptionToken = "TARGET AN <style=cIsUtility>ENTITY</style> TO DEPLOY A <style=cIsUtility>DRONE</style> TO THEM. ENEMIES SUFFER A CHAINING <style=cIsDamage>ELECTRIC SHOCK FOR <style=cIsDamage>100% DAMAGE</style>, WHILE ALLIES <style=cIsHealing>HEAL 25% MAX HEALTH</style>.",
                icon = mainAssetBundle.LoadAsset<Sprite>("texSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(FireDrone)),
                activationStateMachineName = "Weapon",
                baseMaxStock = 1,
                baseRechargeInterval = 10,
                beginSkillCooldownOnSkillEnd = true,
                canceledFromSprinting = false,
                forceSprintDuringState = false,
                fullRestockOnAssign = true,
                interruptPriority = InterruptPriority.Skill,
                resetCooldownTimerOnUse = false,
                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = true,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1
            };

            // Built with the tracking variant of the skill def helper, unlike the zap, dash and
            // special skills.
            SkillDef droneSkillDef = Skills.CreateTrackingSkillDef(droneSkillDefInfo);

            // The zap holds up to 3 charges and gets one back every 5 seconds, so emptying all
            // three takes 15 seconds to refill fully. Unlike the drone skill, it does not cancel
            // sprinting.
            SkillDefInfo zapSkillDefInfo = new SkillDefInfo()
            {
                skillName = "UltronZap",
                skillNameToken = "IMPERATIVE: NEUTRALIZE",
                skillDescriptionToken = "ZAP A HOSTILE COMBATANT TO <style=cIsUtility>SHOCK</style> THEM FOR <style=cIsDamage>30%</style> DAMAGE. <style=cIsUtility>HOLD UP TO 3 CHARGES.</style>",
                icon = mainAssetBundle.LoadAsset<Sprite>("texTazerIcon"),
                activationState = new SerializableEntityStateType(typeof(Zap)),
                activationStateMachineName = "Weapon",
                baseMaxStock = 3,
                baseRechargeInterval = 5,
                beginSkillCooldownOnSkillEnd = true,
                canceledFromSprinting = false,
                forceSprintDuringState = false,
                fullRestockOnAssign = true,
                interruptPriority = InterruptPriority.Skill,
                resetCooldownTimerOnUse = false,
                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = false,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1
            };

            SkillDef zapSkillDef = Skills.CreateSkillDef(zapSkillDefInfo);

            // The drone skill is the secondary's default variant, and zap is the alternative.
            GenericSkill secondGenericSkill = ultronBodyPrefab.AddComponent<GenericSkill>();
            SkillFamily secondFamily = new SkillFamily
            {
                catalogIndex = 0,
                defaultVariantIndex = 0,
                variants = new SkillFamily.Variant[]
                {
                    new SkillFamily.Variant
                    {
                        skillDef = droneSkillDef,
                        unlockableDef = null,
                        viewableNode = null
                    },

                    new SkillFamily.Variant
                    {
                        skillDef = zapSkillDef,
                        unlockableDef = null,
                        viewableNode = null
                    },
                }
            };
            secondGenericSkill._skillFamily = secondFamily;
            secondGenericSkill.skillName = "Ultrons";
            secondGenericSkill.hideInCharacterSelect = false;
            ultronBodyPrefab.GetComponent<SkillLocator>().secondary = secondGenericSkill;
            ContentAddition.AddSkillFamily(secondFamily);

            #endregion
            #region Utility
            // The dash runs on the Body state machine, so it does not occupy the Weapon machine
            // used by the other skills. PrioritySkill lets it interrupt states of lower priority,
            // and it is not counted as a combat skill.
            SkillDefInfo dashSkillDefInfo = new SkillDefInfo()
            {
                skillName = "UltronDash",
                skillNameToken = "IMPERATIVE: FLEE",
                skillDescriptionToken = "DASH, GAINING <style=cIsHealing>25% BARRIER</style>, AND THEN ENTER AN <style=cIsUtility>ACCELERATED</style> STATE FOR THE NEXT <style=cIsDamage>7 SECONDS</style>.",
                icon = mainAssetBundle.LoadAsset<Sprite>("texUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(Dash)),
                activationStateMachineName = "Body",
                baseMaxStock = 1,
                baseRechargeInterval = 12,
                beginSkillCooldownOnSkillEnd = true,
                canceledFromSprinting = false,
                forceSprintDuringState = false,
                fullRestockOnAssign = true,
                interruptPriority = InterruptPriority.PrioritySkill,
                resetCooldownTimerOnUse = false,
                isCombatSkill = false,
                mustKeyPress = true,
                cancelSprintingOnActivation = false,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1
            };

            SkillDef dashSkillDef = Skills.CreateSkillDef(dashSkillDefInfo);

            GenericSkill utilityGenericSkill = ultronBodyPrefab.AddComponent<GenericSkill>();
            SkillFamily utilityFamily = new SkillFamily
            {
                catalogIndex = 0,
                defaultVariantIndex = 0,
                variants = new SkillFamily.Variant[]
                {
                    new SkillFamily.Variant
                    {
                        skillDef = dashSkillDef,
                        unlockableDef = null,
                        viewableNode = null
                    },
                }
            };
            utilityGenericSkill._skillFamily = utilityFamily;
            utilityGenericSkill.skillName = "UltronUtility";
            utilityGenericSkill.hideInCharacterSelect = false;
            ultronBodyPrefab.GetComponent<SkillLocator>().utility = utilityGenericSkill;
            ContentAddition.AddSkillFamily(utilityFamily);

            #endregion
            #region Special

            // The barrage holds 3 charges on a 15-second recharge. The cooldown starts on use
            // rather than when the skill ends, and holding the key keeps activating it.
            SkillDefInfo barrageSkillDefInfo = new SkillDefInfo()
            {
                skillName = "UltronBarrage",
                skillNameToken = "IMPERATIVE: EXTERMINATE",
                skillDescriptionToken = "FIRE A BARRAGE OF ENERGY THAT <style=cIsHealth>HARMS HOSTILE COMBATANTS</style> AND <style=cIsHealing>HEALS FRIENDLY COMBATANTS</style> FOR <style=cIsDamage>5x500%</style>. <style=cIsUtility>HOLD UP TO 3 CHARGES.</style>",
                icon = mainAssetBundle.LoadAsset<Sprite>("texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(EnterBarrage)),
                activationStateMachineName = "Weapon",
                baseMaxStock = 3,
                baseRechargeInterval = 15,
                beginSkillCooldownOnSkillEnd = false,
                canceledFromSprinting = false,
                forceSprintDuringState = false,
                fullRestockOnAssign = true,
                interruptPriority = InterruptPriority.Skill,
                resetCooldownTimerOnUse = false,
                isCombatSkill = true,
                mustKeyPress = false,
                cancelSprintingOnActivation = false,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1
            };

            SkillDef barrageSkillDef = Skills.CreateSkillDef(barrageSkillDefInfo);

            // Bomba consumes no stock when it activates, yet needs at least one charge to start.
            SkillDefInfo bombaSkillDefInfo = new SkillDefInfo
            {
                skillName = "UltronBomba",
                skillNameToken = "INVINCIBLE PULSE CANNON",
                skillDescriptionToken = "FIRE A DEVASTATING BLAST THAT <style=cIsHealth>HARMS HOSTILE COMBATANTS</style> AND <style=cIsHealing>HEALS FRIENDLY COMBATANTS</style> FOR <style=cIsDamage>2500-7500%</style> BASED ON <style=cIsUtility>CHARGES USED.</style>",
                icon = mainAssetBundle.LoadAsset<Sprite>("texAltSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(ChargeBomba)),
                activationStateMachineName = "Weapon",
                baseMaxStock = 3,
                baseRechargeInterval = 15,
                beginSkillCooldownOnSkillEnd = false,
                canceledFromSprinting = false,
                forceSprintDuringState = false,
                fullRestockOnAssign = true,
                interruptPriority = InterruptPriority.Skill,
                resetCooldownTimerOnUse = false,
                isCombatSkill = true,
                mustKeyPress = false,
                cancelSprintingOnActivation = false,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 0
            };

            SkillDef bombaSkillDef = Skills.CreateSkillDef(bombaSkillDefInfo);

            // Barrage is the default special and Bomba the alternative.
            GenericSkill specialGenericSkill = ultronBodyPrefab.AddComponent<GenericSkill>();
            SkillFamily specialFamily = new SkillFamily
            {
                catalogIndex = 0,
                defaultVariantIndex = 0,
                variants = new SkillFamily.Variant[]
                {
                    new SkillFamily.Variant
                    {
                        skillDef = barrageSkillDef,
                        unlockableDef = null,
                        viewableNode = null
                    },

                    new SkillFamily.Variant
                    {
                        skillDef = bombaSkillDef,
                        unlockableDef = null,
                        viewableNode = null
                    }
                }
            };
            specialGenericSkill._skillFamily = specialFamily;
            specialGenericSkill.skillName = "Ultronu";
            specialGenericSkill.hideInCharacterSelect = false;
            ultronBodyPrefab.GetComponent<SkillLocator>().special = specialGenericSkill;
            ContentAddition.AddSkillFamily(specialFamily);
            #endregion

            
            #endregion
            #endregion
            // The body is registered only after its model, hurtbox and skills are complete.
            ContentAddition.AddBody(ultronBodyPrefab);

            #region Display Prefab
            // The display clones the body's first child, after the model swap. Its own first child
            // is raised 1.75 units for the character-select screen.
            ultronDisplayPrefab = PrefabAPI.InstantiateClone(ultronBodyPrefab.transform.GetChild(0).gameObject, "RobUltronDisplay", true);
            ultronDisplayPrefab.transform.GetChild(0).transform.localPosition = new Vector3(0f, 1.75f, 0f);
            #endregion

            #region Master
            // Network-registered like the body, since masters are spawned by the server.
            ultronMasterPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Drones/Drone2Master.prefab").WaitForCompletion(), "RobUltronMonsterMaster", true);

            CharacterMaster ultronMaster = ultronMasterPrefab.GetComponent<CharacterMaster>();
            ultronMaster.bodyPrefab = ultronBodyPrefab;

            ContentAddition.AddMaster(ultronMasterPrefab);
            #endregion

            // Both buffs use the body colour and have no icon, and neither stacks or counts as a
            // debuff. The slow buff is hidden from the buff bar and the speed buff is not.
            ultronSpeedBuff = AddNewBuff("bdUltronSpeed", null, bodyComponent.bodyColor, false, false, false);
            ultronSlowBuff = AddNewBuff("bdUltronSlow", null, bodyComponent.bodyColor, false, false, true);
            // The hooks are attached here, after both buff fields are set, because the stats hook
            // reads them. Being static events, they stay attached for the rest of the session.
            On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
        }
        /// <summary>
        /// orig runs first, so the buff adjustments apply on top of the fully computed move speed,
        /// after items and every other modifier.
        /// </summary>
        private void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig(self);
            if (self)
            {
                if (self.HasBuff(ultronSpeedBuff))
                {
                    // A flat +5 after all multipliers. For example, a base 14 becomes 19.
                    self.moveSpeed += 5f;
                }
                else if (self.HasBuff(ultronSlowBuff))
                {
                    // Halving applies only when the speed buff is absent, so having both buffs
                    // gives just the +5. For example, 14 becomes 7.
                    self.moveSpeed *= 0.5f;
                }
            }
        }
        /// <summary>
        /// Creates a buff definition from the given settings, registers it with ContentAddition and
        /// returns it so the caller can keep a reference for HasBuff checks.
        /// </summary>
        internal static BuffDef AddNewBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff, bool isHidden = false)
        {
            BuffDef newBuff = ScriptableObject.CreateInstance<BuffDef>();
            newBuff.name = buffName;
            newBuff.buffColor = buffColor;
            newBuff.canStack = canStack;
            newBuff.isDebuff = isDebuff;
            // A null eliteDef means the buff is not tied to any elite type.
            newBuff.eliteDef = null;
            newBuff.iconSprite = buffIcon;
            newBuff.isHidden = isHidden;


            ContentAddition.AddBuffDef(newBuff);

            return newBuff;
        }
        /// <summary>
        /// Must run after CreateUltronBody, because it reads the body and display prefabs. The
        /// survivor entry then points the character-select screen at both.
        /// </summary>
        private void CreateUltronSurvivor()
        {
            #region Survivor
            ultronSurvivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            ultronSurvivorDef.bodyPrefab = ultronBodyPrefab;
            ultronSurvivorDef.displayPrefab = ultronDisplayPrefab;
            // The name is placed directly in the token field; it is the same text registered for
            // the body's name token.
            ultronSurvivorDef.displayNameToken = "HEL-P";
            ultronSurvivorDef.descriptionToken = "";
            ultronSurvivorDef.outroFlavorToken = "..and so he left.";
            ultronSurvivorDef.mainEndingEscapeFailureFlavorToken = "..and so he vanished.";
            // Determines where the survivor appears in the character-select list relative to the
            // others.
            ultronSurvivorDef.desiredSortPosition = 20f;
            ultronSurvivorDef.unlockableDef = null;
            ultronSurvivorDef.cachedName = "Ultron";
            // The same green as bodyColor, written out again here.
            ultronSurvivorDef.primaryColor = new Color(71f / 255f, 168f / 255f, 83f / 255f);
            ultronSurvivorDef.hidden = false;
            ContentAddition.AddSurvivorDef(ultronSurvivorDef);
            #endregion
        }
        /// <summary>
        /// Returns a new renderer array the same length as the input, with materials replaced by
        /// index. Null entries in materials keep that slot's default material. materials must be no
        /// longer than defaultRenderers, or the index runs past the end of the new array.
        /// </summary>
        private static CharacterModel.RendererInfo[] SkinRendererInfos(CharacterModel.RendererInfo[] defaultRenderers, Material[] materials)
        {
            CharacterModel.RendererInfo[] newRendererInfos = new CharacterModel.RendererInfo[defaultRenderers.Length];
            defaultRenderers.CopyTo(newRendererInfos, 0);

            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i])
                {
                    newRendererInfos[i].defaultMaterial = materials[i];
                }
            }
            return newRendererInfos;
        }
        /// <summary>
        /// Looks up the projectile's controller and, if one exists, passes it on. A prefab without
        /// a controller is left unchanged.
        /// </summary>
        public static void SetGhostPrefab(GameObject projectilePrefab, GameObject ghost)
        {
            ProjectileController pc = projectilePrefab.GetComponent<ProjectileController>();
            if (pc) SetGhostPrefab(pc, ghost);
        }
        /// <summary>
        /// Sets the ghost in all three places the controller can take it from: the direct field,
        /// the address and the asset-or-reference wrapper.
        /// </summary>
        public static void SetGhostPrefab(ProjectileController pc, GameObject ghost)
        {
            if (pc)
            {
                pc.ghostPrefab = ghost;
                // The address inherited from the cloned projectile is cleared, and the direct
                // reference is set to the new ghost, so the base projectile's ghost is not loaded
                // in its place.
                pc.ghostPrefabAddress = null;
                pc.ghostAssetOrDirectReference = new AssetOrDirectReference<GameObject>
                {
                    address = null,
                    _address = null,
                    directRef = ghost,
                    _directRef = ghost,
                    loadOnAssigned = true
                };
            }
        }
    }
}
