/*
 * Registers a playable flying drone survivor, together with its projectiles, skins, skills and
 * buff, with the game when BepInEx loads the plugin. Awake loads an embedded asset bundle and
 * sound bank, then builds the projectiles, body, survivor definition and effects in a fixed order,
 * and finally registers the entity state types the skills run. The static fields hold each built
 * prefab and definition, so later steps and other code can reach them after Awake;
 * CreateUltronSurvivor, for example, reads the body and display prefabs that CreateUltronBody
 * stores. Most visuals are synchronous Addressables clones of game assets with their materials
 * swapped, and CreateMaterial copies bundle textures onto a copy of a game material. A
 * RecalculateStats hook adds flat move speed to any body holding the speed buff.
 */
using BepInEx;
using EntityStates.Toolbot;
using R2API;
using R2API.ContentManagement;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using System;
using System.IO;
using System.Reflection;
using Ultron.Modules;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace Ultron
{

    /// <summary>
    /// BepInEx reads this attribute, creates the component and Unity then calls Awake once; the
    /// plugin GUID comes from MODUID.
    /// </summary>
    [BepInPlugin(MODUID, "Ultron", "2.4.0")]

    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Plugin GUID given to BepInPlugin; BepInEx identifies the plugin by this string, so
        /// changing it makes it count as a different plugin.
        /// </summary>
        public const string MODUID = "com.rob.Ultron";
        /// <summary>
        /// Filled by Awake's first step, and every LoadAsset call in this class, including those in
        /// CreateMaterial, depends on it, so none of them may run before Awake has loaded it.
        /// </summary>
        public static AssetBundle mainAssetBundle;
        /// <summary>
        /// Template material fetched lazily by the first CreateMaterial call and cached. It is also
        /// the value CreateMaterial returns when a bundle material is missing, so that instance is
        /// shared rather than copied.
        /// </summary>
        internal static Material commandoMat;
        /// <summary>
        /// Built by CreateUltronBody from a drone body clone; CreateUltronSurvivor and the master
        /// prefab both point at it.
        /// </summary>
        public static GameObject ultronBodyPrefab;
        /// <summary>
        /// Cloned from the body's first child inside CreateUltronBody, and then handed to the
        /// survivor definition for the character select screen.
        /// </summary>
        public static GameObject ultronDisplayPrefab;
        public static GameObject ultronMasterPrefab;
        /// <summary>
        /// Created and registered by CreateUltronSurvivor, which reads both the body and display
        /// prefabs, so it has to run after CreateUltronBody.
        /// </summary>
        public static SurvivorDef ultronSurvivorDef;

        /// <summary>
        /// The three orb projectiles are cloned from the same grenade launcher projectile and
        /// differ only in ghost, impact effect and HealOnDestroy fraction.
        /// </summary>
        public static GameObject ultOrbProjectile;
        public static GameObject basicOrbProjectile;
        public static GameObject megaOrbProjectile;

        /// <summary>
        /// The two drone projectiles are spore grenade zone clones with the damage-over-time zone
        /// removed. They serve as timed visual zones that destroy themselves after 2 and 5 seconds.
        /// </summary>
        public static GameObject droneHealProjectile;
        public static GameObject droneDamageProjectile;

        /// <summary>
        /// The three drone visuals are cloned with network registration off and never passed to
        /// ContentAddition, so they exist only as local prefabs.
        /// </summary>
        public static GameObject helperDrone; //the helpy drone
        public static GameObject ultronDrone; //ultron's drone
        public static GameObject jellyDrone; //a jelly's drone
        /// <summary>
        /// Built last in Awake by CreateEffects, as a local, non-networked clone.
        /// </summary>
        public static GameObject zapChargeEffectPrefab;
        /// <summary>
        /// Created at the end of CreateUltronBody; CharacterBody_RecalculateStats checks for it on
        /// every stat recalculation.
        /// </summary>
        public static BuffDef ultronSpeedBuff;
        /// <summary>
        /// Runs once at plugin load. The bundle and sound bank come first because all later steps
        /// load assets from mainAssetBundle, and entity state registration comes last.
        /// </summary>
        private void Awake()
        {
            // The resource name must match the embedded resource's manifest name exactly.
            // GetManifestResourceStream returns null when nothing has that name, and everything
            // after this step depends on the bundle.
            using (System.IO.Stream assetStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Ultron.ultron"))
            {
                mainAssetBundle = AssetBundle.LoadFromStream(assetStream);
            }

            using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Ultron.ultron_bank.bnk"))
            {
                // The array is sized from the stream length, so the whole bank is read in one call
                // and handed to R2API's SoundAPI as raw bytes.
                byte[] array = new byte[stream.Length];
                stream.Read(array, 0, array.Length);
                SoundAPI.SoundBanks.Add(array);
            }

            // CreateProjectile runs before CreateUltronBody, because the Jellyfish skin reads
            // basicOrbProjectile and ultOrbProjectile for its ghost replacements.
            CreateProjectile();
            CreateUltronBody();
            // Must stay after CreateUltronBody, because it copies ultronBodyPrefab and
            // ultronDisplayPrefab, which are null until that method has run.
            CreateUltronSurvivor();
            // Only builds the local zap charge visual and reads nothing the earlier steps create,
            // so its position in the sequence does not matter to them.
            CreateEffects();

            // Each state type is registered with R2API so the entity state catalog indexes it;
            // skill definitions and the body's state machine refer to these types, and networked
            // state changes need a catalog index for them.
            ContentAddition.AddEntityState<GalraRex.Barrage>(out _);
            ContentAddition.AddEntityState<GalraRex.Dash>(out _);
            ContentAddition.AddEntityState<GalraRex.FireBeam>(out _);
            ContentAddition.AddEntityState<GalraRex.Zap>(out _);
            ContentAddition.AddEntityState<GalraRex.MainState>(out _);
            ContentAddition.AddEntityState<GalraRex.FireOrb>(out _);
            ContentAddition.AddEntityState<GalraRex.FireDrone>(out _);
            ContentAddition.AddEntityState<GalraRex.EnterBarrage>(out _);
            ContentAddition.AddEntityState<GalraRex.ChargeBomba>(out _);
            ContentAddition.AddEntityState<GalraRex.Bomba>(out _);
            ContentAddition.AddEntityState<GalraRex.Beam2.EnterNanoBeam>(out _);
            ContentAddition.AddEntityState<GalraRex.Beam2.NanoBeam2>(out _);
            ContentAddition.AddEntityState<GalraRex.Beam2.NanoBeam3>(out _);
            ContentAddition.AddEntityState<GalraRex.Beam2.NanoBeam4>(out _);
        }
        /// <summary>
        /// Clones the clay bruiser minigun charge effect without network registration and repaints
        /// its particle children. Children are located by exact name, so a renamed child makes Find
        /// return null and the chained call throw.
        /// </summary>
        private void CreateEffects()
        {
            zapChargeEffectPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/ClayBruiser/ChargeClayBruiserMinigun.prefab").WaitForCompletion(), "RobUltronZapChargeEffect", false);

            // Child names include commas and spaces exactly as they appear in the source prefab's
            // hierarchy.
            zapChargeEffectPrefab.transform.Find("FlameTrails, World").GetComponent<ParticleSystemRenderer>().trailMaterial = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matLightningArm.mat").WaitForCompletion();
            zapChargeEffectPrefab.transform.Find("FlameBillboards, Local").GetComponent<ParticleSystemRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/Base/Loader/matLoaderLightningLarge.mat").WaitForCompletion();
            // Deactivating these children on the prefab means every spawned copy starts without
            // the smoke billboard and the point light.
            zapChargeEffectPrefab.transform.Find("SmokeBillboard").gameObject.SetActive(false);
            zapChargeEffectPrefab.transform.Find("Point Light").gameObject.SetActive(false);
            // The dark ring gets the lunar lightning material, so the charge effect reads as
            // electric rather than as fire.
            zapChargeEffectPrefab.transform.Find("Ring, Dark").GetComponent<ParticleSystemRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/Base/Teleporters/matTPLunarLightning.mat").WaitForCompletion();
            zapChargeEffectPrefab.transform.Find("FlameTrails, World").GetComponent<ParticleSystemRenderer>().trailMaterial = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matLightningArm.mat").WaitForCompletion();


        }

        /// <summary>
        /// Hook signature for HealthComponent.TakeDamageProcess. When the attacker's body carries
        /// the "HEL-P" base name token and shares the victim's team, the hit is turned into healing
        /// of the same size. In every other case the damage passes through untouched.
        /// </summary>
        private void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Unity's overloaded bool check treats a destroyed victim or attacker GameObject as
            // missing, so the swap is skipped for them.
            if (self && damageInfo.attacker)
            {
                CharacterBody attackerCB = damageInfo.attacker.GetComponent<CharacterBody>();

                if (attackerCB.baseNameToken == "HEL-P")
                {
                    // Both team components must exist before their team indices are compared; a
                    // body without one always takes normal damage.
                    if (self.body.teamComponent && attackerCB.teamComponent && self.body.teamComponent.teamIndex == attackerCB.teamComponent.teamIndex)
                    {
                        // The heal amount is the raw incoming damage, so a hit of 22 heals 22
                        // before any healing modifiers apply; a default ProcChainMask is passed.
                        self.Heal(damageInfo.damage, default, true);
                        // Zeroing damage, proc coefficient and force and marking the hit rejected
                        // makes the later orig call process a hit that deals nothing, knocks
                        // nothing back and triggers no procs.
                        damageInfo.damage = 0f;
                        damageInfo.procCoefficient = 0f;
                        damageInfo.rejected = true;
                        damageInfo.force = Vector3.zero;
                    }
                }

              
            }

            // orig is called on every path, so normal damage and other hooks on TakeDamageProcess
            // still run.
            orig(self, damageInfo);
        }

        /// <summary>
        /// Builds a character material by copying the game's Commando material and moving color,
        /// main texture, emission map and, optionally, the normal map over from a bundle material
        /// of the given name. For example, CreateMaterial("matUltron", 3f, Color.white, 0f) gives
        /// _EmPower 3, a white _EmColor, no _NormalTex assignment and a _NormalStrength of 0.
        /// </summary>
        public static Material CreateMaterial(string materialName, float emission, Color emissionColor, float normalStrength)
        {
            // Loaded only on the first call; later calls reuse the cached template.
            if (!commandoMat) commandoMat = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial;
            // Each successful call returns its own copy, so setting properties on it leaves the
            // game's Commando material untouched.
            Material mat = UnityEngine.Object.Instantiate<Material>(commandoMat);
            Material tempMat = mainAssetBundle.LoadAsset<Material>(materialName);
            // With no bundle material of that name, the shared template itself comes back, not a
            // copy, so callers must not modify the result in that case.
            if (!tempMat) return commandoMat;

            mat.name = materialName;
            // The destination property names belong to the cloned game shader, while the sources
            // are read under Unity Standard shader names, which the bundle materials are expected
            // to carry.
            mat.SetColor("_Color", tempMat.GetColor("_Color"));
            mat.SetTexture("_MainTex", tempMat.GetTexture("_MainTex"));
            mat.SetColor("_EmColor", emissionColor);
            mat.SetFloat("_EmPower", emission);
            mat.SetTexture("_EmTex", tempMat.GetTexture("_EmissionMap"));
            // The normal map is copied only for a positive strength; the strength is always
            // written, so 0 leaves whatever normal texture the copy inherited at zero strength.
            if (normalStrength > 0f) mat.SetTexture("_NormalTex", tempMat.GetTexture("_BumpMap"));
            mat.SetFloat("_NormalStrength", normalStrength);

            return mat;
        }
        /// <summary>
        /// The overloads fill in defaults step by step: CreateMaterial("x") becomes ("x", 0, black)
        /// and then ("x", 0, black, 0).
        /// </summary>
        public static Material CreateMaterial(string materialName) { return CreateMaterial(materialName, 0f); }
        public static Material CreateMaterial(string materialName, float emission) { return CreateMaterial(materialName, emission, Color.black); }
        public static Material CreateMaterial(string materialName, float emission, Color emissionColor) { return CreateMaterial(materialName, emission, emissionColor, 0f); }

        /// <summary>
        /// Builds the three orb projectiles, the three drone visuals and the two drone zone
        /// projectiles. Each networked projectile is cloned with registration on and passed to
        /// ContentAddition.AddProjectile, which is needed for multiplayer.
        /// </summary>
        private void CreateProjectile()
        {
            //the ULT orb
            {
                // Passing true to InstantiateClone gives the clone a network identity; the clone
                // name has to be unique among registered prefabs.
                ultOrbProjectile = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab").WaitForCompletion(), "RobUltronOrbProjectile", true);

                //cool ball
                GameObject ghostBall = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Lemurian/FireballGhost.prefab").WaitForCompletion(), "RobUltronOrbProjectileGhost", false);
                // Only the ghost's "Flames" child is repainted, with the construct beam material;
                // the rest of the fireball ghost keeps its look.
                ghostBall.transform.Find("Flames").GetComponent<ParticleSystemRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/DLC1/MajorAndMinorConstruct/matMajorConstructBeam.mat").WaitForCompletion();

                // Uses the helper below, which also clears any address reference the grenade
                // projectile carried, so this ghost is the one that spawns.
                SetGhostPrefab(ultOrbProjectile, ghostBall);

                //set the explosion effect to a bigger explosion effect
                ultOrbProjectile.GetComponent<ProjectileImpactExplosion>().impactEffect = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/MajorAndMinorConstruct/OmniExplosionVFXMinorConstruct.prefab").WaitForCompletion();

                // Unlike the other two orbs, this one leaves fraction at HealOnDestroy's own
                // default.
                ultOrbProjectile.AddComponent<HealOnDestroy>();
                //add it to the projectile catalog or it won't work in multiplayer
                ContentAddition.AddProjectile(ultOrbProjectile);
            }

            //the r2 orb
            {
                // Same base projectile as the ult orb, but with a lunar golem twin shot ghost.
                basicOrbProjectile = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab").WaitForCompletion(), "RobUltronBasicOrbProjectile", true);

                //cool ball
                GameObject ghostBall = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarGolem/LunarGolemTwinShotProjectileGhost.prefab").WaitForCompletion(), "RobUltronBasicOrbProjectileGhost", false);

                SetGhostPrefab(basicOrbProjectile, ghostBall);

                //set the explosion effect to a bigger explosion effect
                basicOrbProjectile.GetComponent<ProjectileImpactExplosion>().impactEffect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarWisp/LunarWispTrackingBombExplosion.prefab").WaitForCompletion();
                // The fraction is set to 1 here, which differs from the ult orb, which keeps the
                // component's default.
                basicOrbProjectile.AddComponent<HealOnDestroy>().fraction = 1f;

                //add it to the projectile catalog or it won't work in multiplayer
                ContentAddition.AddProjectile(basicOrbProjectile);
            }

            //the sec orb
            {
                // The third clone of the grenade projectile uses the lunar wisp tracking bomb
                // ghost.
                megaOrbProjectile = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab").WaitForCompletion(), "RobUltronMegaOrbProjectile", true);

                //cool ball
                GameObject ghostBall = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarWisp/LunarWispTrackingBombGhost.prefab").WaitForCompletion(), "RobUltronMegaOrbProjectileGhost", false);

                SetGhostPrefab(megaOrbProjectile, ghostBall);

                //set the explosion effect to a bigger explosion effect
                megaOrbProjectile.GetComponent<ProjectileImpactExplosion>().impactEffect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarWisp/LunarWispTrackingBombExplosion.prefab").WaitForCompletion();
                // The impact effect two lines above is the same one basicOrbProjectile uses, and
                // the fraction is also 1.
                megaOrbProjectile.AddComponent<HealOnDestroy>().fraction = 1f;

                //add it to the projectile catalog or it won't work in multiplayer
                ContentAddition.AddProjectile(megaOrbProjectile);
            }

            // Drone materials use emissions 3 and 5; the body's own matHELP, built in
            // CreateUltronBody, uses 2, so the drone looks brighter.
            var matUltron = CreateMaterial("matUltron", 3f, Color.white, 0f);
            var matHelper = CreateMaterial("matHELP", 5f, Color.white, 0f);
            // The wisp fire material goes on the helper drone's particles and the golem explosion
            // material goes on the ultron drone's particles.
            Material matGreaterWisp = Addressables.LoadAssetAsync<Material>("RoR2/Base/GreaterWisp/matGreaterWispFire.mat").WaitForCompletion();
            Material matHealOrbital = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matGolemExplosion.mat").WaitForCompletion();


            // GetComponentInChildren returns only the first matching renderer it finds, so a drone
            // model with several mesh renderers gets the material on one of them only.
            helperDrone = PrefabAPI.InstantiateClone(mainAssetBundle.LoadAsset<GameObject>("HelperDrone"), "RobUltronHelperDrone", false);
            helperDrone.GetComponentInChildren<MeshRenderer>().material = matHelper;
            helperDrone.GetComponentInChildren<ParticleSystemRenderer>().material = matGreaterWisp;

            ultronDrone = PrefabAPI.InstantiateClone(mainAssetBundle.LoadAsset<GameObject>("UltronDrone"), "RobUltronDrone", false);
            ultronDrone.GetComponentInChildren<MeshRenderer>().material = matUltron;
            ultronDrone.GetComponentInChildren<ParticleSystemRenderer>().material = matHealOrbital;
            Material matJelly = Addressables.LoadAssetAsync<Material>("RoR2/Base/Jellyfish/matJellyfish.mat").WaitForCompletion();
            jellyDrone = PrefabAPI.InstantiateClone(mainAssetBundle.LoadAsset<GameObject>("JellyDrone"), "RobJellyDrone", false);

            // The loop that follows assigns matJelly to every skinned renderer, including the one
            // set here, so afterwards they all carry the jellyfish material.
            jellyDrone.GetComponentInChildren<SkinnedMeshRenderer>().material = matUltron;

            foreach (SkinnedMeshRenderer smesh in jellyDrone.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                // Each renderer is checked before assignment; the loop only reaches renderers the
                // prefab's hierarchy contains, whether active or not.
                if (smesh) smesh.material = matJelly;
            }


            // healing projectile section
            droneHealProjectile =
            PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/SporeGrenadeProjectileDotZone"),
            "RobUltronDroneHealProjectile", true);

            // The root scale is reset to 1, so the effect child added below sets the visible size
            // by itself.
            droneHealProjectile.transform.localScale = Vector3.one;

            // removes the aoe dot
            UnityEngine.Object.Destroy(droneHealProjectile.GetComponent<ProjectileDotZone>());
            // Clearing the flight sound loop keeps the zone silent while it exists.
            droneHealProjectile.GetComponent<ProjectileController>().flightSoundLoop = null;
            // The zone removes itself 2 seconds after spawning; the damage zone below lasts 5
            // seconds.
            droneHealProjectile.AddComponent<RoR2.DestroyOnTimer>().duration = 2f;

            // adds the healing effect
            GameObject healprojmodel = mainAssetBundle.LoadAsset<GameObject>("HealEffect");
            // The material is borrowed from the teleporter heal nova's "AreaIndicator" particle
            // renderer and assigned to the bundle asset itself before cloning, so the clone made
            // below inherits it.
            GameObject healeffectobj = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/TPHealNovaEffect");
            Material mat = healeffectobj.transform.Find("AreaIndicator").GetComponent<ParticleSystemRenderer>().material;
            healprojmodel.GetComponentInChildren<ParticleSystemRenderer>().material = mat;
            // Removes the spore projectile's first child, its original visual, so that only the
            // new heal effect is shown.
            UnityEngine.Object.Destroy(droneHealProjectile.transform.GetChild(0).gameObject);
            // The effect clone is local, not networked, and becomes part of the projectile prefab
            // once it is parented under it.
            GameObject instance = PrefabAPI.InstantiateClone(healprojmodel, "DroneHealEffect", false);
            instance.transform.parent = droneHealProjectile.transform;
            instance.transform.localPosition = Vector3.zero;
            // 16 * 2 gives a scale of 32 on each axis, relative to the root scale of 1 set above.
            instance.transform.localScale = Vector3.one * 16 * 2;


            // Registered with ContentAddition.AddProjectile like the orbs, so that it can be fired
            // in multiplayer.
            ContentAddition.AddProjectile(droneHealProjectile);

            // damaging projectile section
            droneDamageProjectile =
            PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/SporeGrenadeProjectileDotZone"),
            "RobUltronDroneDamageProjectile", true);

            // Built the same way as the heal projectile; only the lifetime and the visual differ.
            droneDamageProjectile.transform.localScale = Vector3.one;

            // removes the aoe dot
            UnityEngine.Object.Destroy(droneDamageProjectile.GetComponent<ProjectileDotZone>());
            droneDamageProjectile.GetComponent<ProjectileController>().flightSoundLoop = null;
            droneDamageProjectile.AddComponent<RoR2.DestroyOnTimer>().duration = 5f;

            // adds the damaging effect
            GameObject damageprojmodel = mainAssetBundle.LoadAsset<GameObject>("BurnEffect");
            // The lightning sphere material is set on the bundle asset before cloning, just as the
            // heal material was.
            damageprojmodel.GetComponentInChildren<ParticleSystemRenderer>().material = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matLightningSphere.mat").WaitForCompletion();
            UnityEngine.Object.Destroy(droneDamageProjectile.transform.GetChild(0).gameObject);
            GameObject instance2 = PrefabAPI.InstantiateClone(damageprojmodel, "DroneDamageEffect", false);
            instance2.transform.parent = droneDamageProjectile.transform;
            instance2.transform.localPosition = Vector3.zero;
            // Same 32-unit scale as the heal effect, on a root of scale 1.
            instance2.transform.localScale = Vector3.one * 16 * 2;






            // Registered with ContentAddition.AddProjectile, the same way as the heal zone.
            ContentAddition.AddProjectile(droneDamageProjectile);
        }

        /// <summary>
        /// Starts from a clone of a drone body, so movement, health and state machine components
        /// come from the drone. It then replaces the model with the bundle model, sets renderer and
        /// skin data against that model's ChildLocator, builds one hurtbox and four skill slots,
        /// and registers the body, the master and a buff. The model swap must come before the
        /// skins, because the skins capture renderers from the new model. The stat hook is
        /// subscribed at the very end.
        /// </summary>
        private void CreateUltronBody()
        {
            //cloning drone 2 so the drone can hover and heal
            ultronBodyPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Drones/Drone2Body.prefab").WaitForCompletion(), "RobUltronBody", true);

            // The first two primary definitions become the variants of the primary family built
            // under the Skills region. Their description strings are given directly as token text,
            // so the <style> tags render with the game's text styles.
            SkillDef primaryres = Skills.CreatePrimarySkillDef(new EntityStates.SerializableEntityStateType(typeof(GalraRex.FireBeam)), "Weapon", "ENCEPHALO-RAY",
                "UNLEASH A BURNING ENERGY BEAM THAT DEALS <style=cIsDamage>350% DAMAGE</style>, ENDING IN AN <style=cIsUtility>EXPLOSION</style> DEALING <style=cIsDamage>500% DAMAGE</style>.",
                mainAssetBundle.LoadAsset<Sprite>("texPrimaryIcon"), false);

            SkillDef primaryres2 = Skills.CreatePrimarySkillDef(new EntityStates.SerializableEntityStateType(typeof(GalraRex.FireOrb)), "Weapon", "REPULSOR BLAST",
                "FIRE NANO PULSE CANNONS THAT <style=cIsHealth>HARM HOSTILE COMBATANTS</style> AND <style=cIsHealing>HEAL FRIENDLY COMBATANTS</style> FOR <style=cIsDamage>220%</style>.",
                mainAssetBundle.LoadAsset<Sprite>("texAltPrimaryIcon"), false);

            SkillDef primaryres3 = Skills.CreatePrimarySkillDef(new EntityStates.SerializableEntityStateType(typeof(GalraRex.Beam2.EnterNanoBeam)), "Weapon", "NANO-BEAM", "ENGI_PRIMARY_ALT_DESCRIPTION", mainAssetBundle.LoadAsset<Sprite>("texNanoBeamIcon"), false);

            // The crosshair is cloned from the Captain crosshair without network registration. The
            // child "Circle (1)" gets the inner texture at half alpha, is shrunk to 0.32 of its
            // size and gets a rotator.
            GameObject ultronCrosshair = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Captain/CaptainCrosshair.prefab").WaitForCompletion(), "RobUltronCrosshair", false);
            ultronCrosshair.transform.Find("Circle (1)").GetComponentInChildren<RawImage>().texture = Addressables.LoadAssetAsync<Texture>("RoR2/Base/Captain/texCaptainCrosshairInner.png").WaitForCompletion();
            ultronCrosshair.transform.Find("Circle (1)").GetComponentInChildren<RawImage>().color = new Color(1f, 1f, 1f, 0.5f);
            ultronCrosshair.transform.Find("Circle (1)").localScale *= 0.32f;
            ultronCrosshair.transform.Find("Circle (1)").gameObject.AddComponent<CrosshairRotator>();
            // GetComponentInChildren returns the first RawImage in depth-first order from the
            // root, so which image gets hidden depends on the Captain prefab's hierarchy.
            ultronCrosshair.GetComponentInChildren<RawImage>().enabled = false;

            CrosshairController ultronCcont = ultronCrosshair.GetComponentInChildren<CrosshairController>();
            // At zero spread the crosshair shows at 0.15 alpha and at full spread at 0.75, and
            // full spread corresponds to 15 degrees.
            ultronCcont.minSpreadAlpha = 0.15f;
            ultronCcont.maxSpreadAlpha = 0.75f;
            ultronCcont.maxSpreadAngle = 15f;

            // LanguageAPI maps each token to its display text; the body name token set below
            // resolves to "HEL-P".
            LanguageAPI.Add("ROB_ULTRON_BODY_NAME", "HEL-P");
            LanguageAPI.Add("ROB_ULTRON_BODY_LORE", "''Yeah, but why a dinky little healing drone?''\r\n\r\nA pile of scraps sits scattered on the bench, with the barest hint of organization. Two men in grease-covered overalls, stuffed to the brim with hand tools, preside over it.\r\n\r\n''Compact, agile, and it's already got all the ports on the mobo I need to interface all the new parts.''\r\n\r\n''This thing is ancient tech, man. I don't care how much you upgrade it, this is turd polishing.''\r\n\r\n''Just you wait til I get done with this baby. Watch and learn.''\r\n\r\n''There's no way this is gonna work...''\r\n\r\nScrews and wires fly as more modules and components are roughly patched into the drone's systems. \r\n\r\n''Voila! Now just to fire 'er up and see how she runs!''\r\n\r\nThe drone's headlights flicker and fade, and the tech swiftly knocks it with the heel of his hand. It comes to life and floats into the air above the table.\r\n\r\n''Welcome to the world, HEL-P! You're here to save lives and protect our crew.''\r\n\r\nThe drone beeps in acknowledgement.\r\n\r\n''Run weapons tests.''\r\n\r\nThe drone beeps, and a gooseneck arm snakes out of the drone's rear panel. Three claw-like appendages unfold and shudder as it amasses energy. Suddenly, a laser erupts from the arm, blasting a hole in the whiteboard behind the two technicians.\r\n\r\n''Woah! You sure that kinda power delivery is safe for this little thing?''\r\n\r\n''Just you wait, it gets better. HEL-P, command override IMPERATIVE: PATCH!''\r\n\r\nThe drone beeps, and flicks its arm towards the two techs, sending out two miniscule drones. The drones gently land on each of their shoulders, emitting a small green aura.\r\n\r\n''Holy crap, how did you get that module to fit onboard?\r\n\r\n''With enough spare parts, a RAM upgrade, and a little know-how, you can make these old things do plenty. That's not even the best part, though. HEL-P, execute Kona Protocol!''\r\n\r\nAnother beep of acknowledgement, and a port rotates open on the underside of the drone, dispensing a dark liquid into the tech's now-empty mug.\r\n\r\n''...Is that a coffee maker?''");

            LanguageAPI.Add("ROB_ULTRON_BODY_SUBTITLE", "Mildly Confused Helper");

            // Fields this block does not assign keep the cloned drone's values.
            CharacterBody component = ultronBodyPrefab.GetComponent<CharacterBody>();
            component.baseNameToken = "ROB_ULTRON_BODY_NAME";
            component.subtitleNameToken = "ROB_ULTRON_BODY_SUBTITLE";
            component.portraitIcon = mainAssetBundle.LoadAsset<Texture>("texHELPIcon");

            // The same RGB values are reused for the speed buff's color and for the survivor's
            // primary color.
            component.bodyColor = new Color(0.2784314f, 0.65882355f, 0.3254902f); //tentacle color
            component.baseAcceleration = 50;
            component.baseMoveSpeed = 14;
            component.baseMaxHealth = 50;
            // Health growth scales the cloned drone's own level value by 0.2, while damage and
            // regen growth come from the new base values: 11 × 0.2 = 2.2 damage and 0.5 × 0.2 =
            // 0.1 regen per level.
            component.levelMaxHealth = component.levelMaxHealth * 0.2f;
            component.baseDamage = 11;
            component.levelDamage = component.baseDamage * 0.2f;
            component.baseRegen = 0.50f;
            component.levelRegen = component.baseRegen * 0.2f;
            component.armor = 0;
            // The flags are assigned, not combined, so any flags the drone body had are dropped
            // and only SprintAnyDirection remains.
            component.bodyFlags = CharacterBody.BodyFlags.SprintAnyDirection;
            component._defaultCrosshairPrefab = ultronCrosshair;
            component.preferredInitialStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.SpawnTeleporterState));

            // A multiplier of 1 means sprinting leaves move speed unchanged.
            component.sprintingSpeedMultiplier = 1f;

            component.sprintCrosshairPrefabOverride = ultronCrosshair;
            // The spread curve and internal bloom value are taken from the Captain body, so the
            // crosshair reacts like Captain's, while bloom decays faster, in 0.1 seconds.
            var StupidRandomCBforSpreadValues = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CaptainBody").GetComponent<CharacterBody>();
            component.spreadBloomCurve = StupidRandomCBforSpreadValues.spreadBloomCurve;
            component.spreadBloomDecayTime = 0.1f;
            component.spreadBloomInternal = StupidRandomCBforSpreadValues.spreadBloomInternal;

            // Picks the pod prefab the survivor arrives in at the start of a run.
            component.preferredPodPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Toolbot/RoboCratePod.prefab").WaitForCompletion();

            // GetComponent returns the first EntityStateMachine on the root, so only that
            // machine's initial and main states change. MainState resolves only because Awake
            // registers it.
            ultronBodyPrefab.GetComponent<EntityStateMachine>().initialStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.SpawnTeleporterState));
            ultronBodyPrefab.GetComponent<EntityStateMachine>().mainStateType = new EntityStates.SerializableEntityStateType(typeof(GalraRex.MainState));

            // Adding an EquipmentSlot lets the body hold and use equipment.
            ultronBodyPrefab.AddComponent<EquipmentSlot>();
            ultronBodyPrefab.AddComponent<UltronTracker>();

            var modelLocator = ultronBodyPrefab.GetComponent<ModelLocator>();

            // The parent of the drone's model becomes the new model's parent. DestroyImmediate
            // removes the old model at once, so later GetChild and component lookups on the body
            // see only the new model.
            var transform = modelLocator.modelTransform.parent;
            Component.DestroyImmediate(modelLocator.modelTransform.gameObject);

            // Object.Instantiate creates a plain copy that becomes part of the body prefab once it
            // is parented under it.
            GameObject ultronModelPrefab = UnityEngine.Object.Instantiate(mainAssetBundle.LoadAsset<GameObject>("mdlUltron"));

            ultronModelPrefab.transform.parent = transform;
            ultronModelPrefab.transform.localPosition = new Vector3(0f, 0f, 0f);
            ultronModelPrefab.transform.localRotation = Quaternion.identity;
            // The bundle model is shown at a quarter of its size.
            ultronModelPrefab.transform.localScale = new Vector3(1f, 1f, 1f) * 0.25f;

            // Pointing the ModelLocator at the new model is what makes the game treat it as the
            // body's model.
            modelLocator.modelTransform = ultronModelPrefab.transform;

            Material matUltron = CreateMaterial("matUltron", 3f, Color.white, 0f);
            Material matHELP = CreateMaterial("matHELP", 2f, Color.white, 0f);

            Mesh ultronMesh = mainAssetBundle.LoadAsset<Mesh>("meshUltron");
            Mesh helperMesh = mainAssetBundle.LoadAsset<Mesh>("meshHELP");
            Mesh jellyMesh = mainAssetBundle.LoadAsset<Mesh>("meshJellyfish");
            Material matGreaterWisp = Addressables.LoadAssetAsync<Material>("RoR2/Base/GreaterWisp/matGreaterWispFire.mat").WaitForCompletion();

            // The bundle model's ChildLocator has to provide the names Model, JetCenter, JetL,
            // JetR, Tentacles and MainHurtbox; FindChild returns null for an unknown name and the
            // chained GetComponent then throws.
            ChildLocator childLocator = ultronModelPrefab.GetComponent<ChildLocator>();

            // The body mesh and material set here match the Default skin, so the prefab looks
            // right before any skin is applied.
            childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>().material = matHELP;
            childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>().sharedMesh = helperMesh;
            childLocator.FindChild("JetCenter").GetComponent<ParticleSystemRenderer>().material = matGreaterWisp;
            childLocator.FindChild("JetL").GetComponent<ParticleSystemRenderer>().material = matGreaterWisp;
            childLocator.FindChild("JetR").GetComponent<ParticleSystemRenderer>().material = matGreaterWisp;

            // Automatic light gathering is turned off and the light list left empty, so the model
            // carries no light infos.
            CharacterModel characterModel = ultronModelPrefab.AddComponent<CharacterModel>();
            characterModel.body = component;
            characterModel.autoPopulateLightInfos = false;

            characterModel.baseLightInfos = new CharacterModel.LightInfo[0];

            //necessary for the character to properly function
            characterModel.baseRendererInfos = new CharacterModel.RendererInfo[]
            {
                new CharacterModel.RendererInfo
                {
                    // Index 0 is the body mesh and indexes 1 to 3 are the three jet particle
                    // renderers; SkinRendererInfos addresses renderers by the same positions.
                    defaultMaterial = matHELP,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    hideOnDeath = false,
                    ignoreOverlays = false,
                    renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>(),
                    ignoresMaterialOverrides = false
                },
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = matGreaterWisp,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    hideOnDeath = false,
                    ignoreOverlays = false,
                    renderer = childLocator.FindChild("JetCenter").GetComponent<ParticleSystemRenderer>(),
                    ignoresMaterialOverrides = false
                },
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = matGreaterWisp,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    hideOnDeath = false,
                    ignoreOverlays = false,
                    renderer = childLocator.FindChild("JetL").GetComponent<ParticleSystemRenderer>(),
                    ignoresMaterialOverrides = false
                },
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = matGreaterWisp,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    hideOnDeath = false,
                    ignoreOverlays = false,
                    renderer = childLocator.FindChild("JetR").GetComponent<ParticleSystemRenderer>(),
                    ignoresMaterialOverrides = false
                }
            };


            // The Default skin repeats the base renderer layout: matHELP on the body and wisp fire
            // on all three jets.
            SkinDef defaultSkin = Skins.NewSkinDef(ultronModelPrefab.gameObject, "Default", mainAssetBundle.LoadAsset<Sprite>("texHelpySkin"),
                new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = matHELP,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>(),
                        ignoresMaterialOverrides = false
                    },
                        new CharacterModel.RendererInfo
                        {
                            defaultMaterial = matGreaterWisp,
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                            hideOnDeath = false,
                            ignoreOverlays = false,
                            renderer = childLocator.FindChild("JetCenter").GetComponent<ParticleSystemRenderer>(),
                            ignoresMaterialOverrides = false
                        },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = matGreaterWisp,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        renderer = childLocator.FindChild("JetL").GetComponent<ParticleSystemRenderer>(),
                        ignoresMaterialOverrides = false
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = matGreaterWisp,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        renderer = childLocator.FindChild("JetR").GetComponent<ParticleSystemRenderer>(),
                        ignoresMaterialOverrides = false
                    }
                });


            // The Default skin restores the helper mesh on the body renderer, which undoes another
            // skin's mesh swap when this one is applied.
            defaultSkin.skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[]
            {
                new SkinDefParams.MeshReplacement {
                    mesh = helperMesh,
                    renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>(),
                }
            };

            // Only the side jets are switched on; JetCenter and Tentacles are switched off, even
            // though JetCenter still has a renderer entry.
            defaultSkin.skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[]
            {
                    new SkinDefParams.GameObjectActivation
                    {
                    gameObject = childLocator.FindChild("JetL").gameObject,
                    shouldActivate = true
                    },
                        new SkinDefParams.GameObjectActivation
                        {
                            gameObject = childLocator.FindChild("JetR").gameObject,
                            shouldActivate = true
                        },
                        new SkinDefParams.GameObjectActivation
                        {
                            gameObject = childLocator.FindChild("JetCenter").gameObject,
                            shouldActivate = false
                        },
                        new SkinDefParams.GameObjectActivation
                        {
                            gameObject = childLocator.FindChild("Tentacles").gameObject,
                            shouldActivate = false
                        }
            };

            Material matJelly = Addressables.LoadAssetAsync<Material>("RoR2/Base/Jellyfish/matJellyfish.mat").WaitForCompletion();
            // The Jellyfish skin lists only two renderers, the body and the Tentacles particle
            // renderer, and both use the jellyfish material.
            SkinDef Jellyfish = Skins.NewSkinDef(ultronModelPrefab.gameObject, "Jellyfish", mainAssetBundle.LoadAsset<Sprite>("texJellySkin"),
        new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = matJelly,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>(),
                        ignoresMaterialOverrides = false
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = matJelly,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        renderer = childLocator.FindChild("Tentacles").GetComponent<ParticleSystemRenderer>(),
                        ignoresMaterialOverrides = false
                    }
        });

            // Swaps in the jellyfish mesh on the same body renderer that the other skins change.
            Jellyfish.skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[]
            {
                new SkinDefParams.MeshReplacement {
                    mesh = jellyMesh,
                    renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>(),
                }
            };

            // The Tentacles object is the only one this skin activates; all three jets are
            // switched off.
            Jellyfish.skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[]
        {
                    new SkinDefParams.GameObjectActivation
                    {
                    gameObject = childLocator.FindChild("JetL").gameObject,
                    shouldActivate = false
                    },
                        new SkinDefParams.GameObjectActivation
                        {
                            gameObject = childLocator.FindChild("JetR").gameObject,
                            shouldActivate = false
                        },
                        new SkinDefParams.GameObjectActivation
                        {
                            gameObject = childLocator.FindChild("JetCenter").gameObject,
                            shouldActivate = false
                        },
        new SkinDefParams.GameObjectActivation
        {
            gameObject = childLocator.FindChild("Tentacles").gameObject,
            shouldActivate = true
        }
                };

            // While this skin is in use, the basic and ult orbs spawn the vagrant cannon ghost.
            // megaOrbProjectile has no entry, so it keeps its own ghost.
            Jellyfish.skinDefParams.projectileGhostReplacements = new SkinDefParams.ProjectileGhostReplacement[]
            {
                new SkinDefParams.ProjectileGhostReplacement
                 {
                    projectilePrefab = basicOrbProjectile,
                    projectileGhostReplacementPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Vagrant/VagrantCannonGhost.prefab").WaitForCompletion()
                },
                new SkinDefParams.ProjectileGhostReplacement
                {
                    projectilePrefab = ultOrbProjectile,
                    projectileGhostReplacementPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Vagrant/VagrantCannonGhost.prefab").WaitForCompletion()
                }
            };


            // The Ultron skin uses matUltron on the body and the golem explosion material on the
            // centre jet.
            SkinDef Ultron = Skins.NewSkinDef(ultronModelPrefab.gameObject, "Ultron", mainAssetBundle.LoadAsset<Sprite>("texUltronSkin"),
             new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = matUltron,                 
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        hideOnDeath = false,
                        ignoreOverlays = false,
                        renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>(),
                        ignoresMaterialOverrides = false
                    },
                        new CharacterModel.RendererInfo
                        {
                            defaultMaterial = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matGolemExplosion.mat").WaitForCompletion(),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                            hideOnDeath = false,
                            ignoreOverlays = false,
                            renderer = childLocator.FindChild("JetCenter").GetComponent<ParticleSystemRenderer>(),
                            ignoresMaterialOverrides = false
                        }
             });

            // Swaps in the ultron mesh on the body renderer.
            Ultron.skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[]
            {
                new SkinDefParams.MeshReplacement {
                    mesh = ultronMesh,
                    renderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>(),
                }
            };

            // JetCenter is the only object this skin activates, the reverse of the Default skin's
            // jet setup.
            Ultron.skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[]
            {

                    new SkinDefParams.GameObjectActivation
                    {
                        gameObject = childLocator.FindChild("JetL").gameObject,
                        shouldActivate = false
                    },
                    new SkinDefParams.GameObjectActivation
                    {
                        gameObject = childLocator.FindChild("JetR").gameObject,
                        shouldActivate = false
                    },
                    new SkinDefParams.GameObjectActivation
                    {
                        gameObject = childLocator.FindChild("JetCenter").gameObject,
                        shouldActivate = true
                    },
                        new SkinDefParams.GameObjectActivation
                        {
                            gameObject = childLocator.FindChild("Tentacles").gameObject,
                            shouldActivate = false
                        }
            };

            // The array position is the skin index: 0 Default, 1 Jellyfish, 2 Ultron. Loadouts
            // store that index, so reordering the array changes which skin a saved choice selects.
            ModelSkinController skinController = ultronModelPrefab.AddComponent<ModelSkinController>();
            skinController.skins = new SkinDef[]
            {
                defaultSkin,
                Jellyfish,
                Ultron
            };

            skinController.animator = ultronModelPrefab.GetComponent<Animator>();
            skinController.characterModel = characterModel;
            // The body renderer is recorded as the main skinned mesh renderer, the same one every
            // skin swaps meshes on.
            characterModel.mainSkinnedMeshRenderer = childLocator.FindChild("Model").GetComponent<SkinnedMeshRenderer>();

            // A single hurtbox is built on the MainHurtbox child. Its indexInGroup 0 matches its
            // position in the array, and bullseyeCount 1 matches the one hurtbox flagged as a
            // bullseye.
            HurtBoxGroup hurtBoxGroup = ultronModelPrefab.AddComponent<HurtBoxGroup>();

            var mainHurtbox = childLocator.FindChild("MainHurtbox").gameObject;

            HurtBox mainHurtboxBox = mainHurtbox.AddComponent<HurtBox>();
            // The entityPrecise layer is the layer that precise hit checks look at for character
            // hurtboxes.
            mainHurtboxBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            mainHurtboxBox.healthComponent = ultronBodyPrefab.GetComponent<HealthComponent>();
            mainHurtboxBox.isBullseye = true;
            mainHurtboxBox.damageModifier = HurtBox.DamageModifier.Normal;
            mainHurtboxBox.hurtBoxGroup = hurtBoxGroup;
            mainHurtboxBox.indexInGroup = 0;
            hurtBoxGroup.hurtBoxes = new HurtBox[]
            {
                mainHurtboxBox
            };
            hurtBoxGroup.mainHurtBox = mainHurtboxBox;
            hurtBoxGroup.bullseyeCount = 1;

            #region Skills

            //passive
            {
                // The passive exists only as display data on the SkillLocator; its tokens are
                // given as raw text.
                SkillLocator skillLocator = ultronBodyPrefab.GetComponent<SkillLocator>();

                skillLocator.passiveSkill.enabled = true;
                skillLocator.passiveSkill.skillNameToken = "DYNAMIC FLIGHT";
                skillLocator.passiveSkill.skillDescriptionToken = "HEL-P IS ABLE TO <style=cIsUtility>FLY FREELY</style>, BUT IS <style=cIsHealth>EXTREMELY FRAGILE</style>.";
                skillLocator.passiveSkill.icon = mainAssetBundle.LoadAsset<Sprite>("texPassiveIcon");
            }

            //primary
            {
                // All GenericSkill components inherited from the drone are destroyed before the
                // four new slots are added, so the SkillLocator only points at slots built here.
                var wombo = ultronBodyPrefab.GetComponents<GenericSkill>();
                foreach (GenericSkill generic in wombo) { UnityEngine.Object.Destroy(generic); }
                GenericSkill primaryGenericSkill = ultronBodyPrefab.AddComponent<GenericSkill>();
                SkillFamily skillFamilyPrimary = new SkillFamily();
                skillFamilyPrimary.catalogIndex = 0;
                // Variant index 0, the first entry in the array below, is what a fresh loadout
                // selects.
                skillFamilyPrimary.defaultVariantIndex = 0U;
                skillFamilyPrimary.variants = new SkillFamily.Variant[]
                {
                    new SkillFamily.Variant
                    {
                        skillDef = primaryres, //base variant
                        unlockableDef = null,
                        viewableNode = null
                    },
                    new SkillFamily.Variant
                    {
                        skillDef = primaryres2, //alt variant
                        unlockableDef = null,
                        viewableNode = null
                    }
                };

                // The family is built in code, so it is assigned straight to the backing field.
                primaryGenericSkill._skillFamily = skillFamilyPrimary;
                primaryGenericSkill.skillName = "UltronPrimary";
                primaryGenericSkill.hideInCharacterSelect = false;
                ultronBodyPrefab.GetComponent<SkillLocator>().primary = primaryGenericSkill;
                // Each family is registered with ContentAddition so the skill catalog includes it.
                ContentAddition.AddSkillFamily(skillFamilyPrimary);
            }

            //secondary
            {
                // The tracking variant has one charge and a 10 second recharge that starts when
                // the state ends. It needs a fresh key press and cancels sprinting when activated.
                SkillDef tracking = Skills.CreateTrackingSkillDef(new SkillDefInfo() { 
                    skillName = "UltronDrone",
                    skillNameToken = "IMPERATIVE: PATCH",
                    skillDescriptionToken = "TARGET AN <style=cIsUtility>ENTITY</style> TO DEPLOY A <style=cIsUtility>DRONE</style> TO THEM. ENEMIES SUFFER A CHAINING <style=cIsDamage>ELECTRIC SHOCK FOR <style=cIsDamage>100% DAMAGE</style>, WHILE ALLIES <style=cIsHealing>HEAL 25% MAX HEALTH</style>.",
                    icon = mainAssetBundle.LoadAsset<Sprite>("texSecondaryIcon"),
                    activationState = new EntityStates.SerializableEntityStateType(typeof(GalraRex.FireDrone)),
                    activationStateMachineName = "Weapon",
                    baseMaxStock = 1,
                    baseRechargeInterval = 10f,
                    beginSkillCooldownOnSkillEnd = true,
                    canceledFromSprinting = false,
                    forceSprintDuringState = false,
                    fullRestockOnAssign = true,
                    interruptPriority = EntityStates.InterruptPriority.Skill,
                    resetCooldownTimerOnUse = false,
                    isCombatSkill = true,
                    mustKeyPress = true,
                    cancelSprintingOnActivation = true,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1
                });

                // Two charges, each recharging in 5 seconds one at a time; using it does not
                // cancel sprinting.
                SkillDef zap = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "UltronZap",
                    skillNameToken = "IMPERATIVE: NEUTRALIZE",
                    skillDescriptionToken = "ZAP A HOSTILE COMBATANT TO <style=cIsUtility>SHOCK</style> THEM FOR <style=cIsDamage>30%</style> DAMAGE. <style=cIsUtility>HOLD UP TO 2 CHARGES.</style>",
                    icon = mainAssetBundle.LoadAsset<Sprite>("texSecondaryIcon"),
                    activationState = new EntityStates.SerializableEntityStateType(typeof(GalraRex.Zap)),
                    activationStateMachineName = "Weapon",
                    baseMaxStock = 2,
                    baseRechargeInterval = 5f,
                    beginSkillCooldownOnSkillEnd = true,
                    canceledFromSprinting = false,
                    forceSprintDuringState = false,
                    fullRestockOnAssign = true,
                    interruptPriority = EntityStates.InterruptPriority.Skill,
                    resetCooldownTimerOnUse = false,
                    isCombatSkill = true,
                    mustKeyPress = true,
                    cancelSprintingOnActivation = false,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1
                });

                GenericSkill secondaryGenericSkill = ultronBodyPrefab.AddComponent<GenericSkill>();
                SkillFamily skillFamilySecondary = new SkillFamily();
                skillFamilySecondary.catalogIndex = 0;
                skillFamilySecondary.defaultVariantIndex = 0U;
                // The tracking drone is the default secondary and the zap is the alternative.
                skillFamilySecondary.variants = new SkillFamily.Variant[]
                {
                    new SkillFamily.Variant
                    {
                        skillDef = tracking, //base variant
                        unlockableDef = null,
                        viewableNode = null
                    },
                    new SkillFamily.Variant
                    {
                        skillDef = zap, //alt variant
                        unlockableDef = null,
                        viewableNode = null
                    }
                };

                secondaryGenericSkill._skillFamily = skillFamilySecondary;
                secondaryGenericSkill.skillName = "Ultrons";
                secondaryGenericSkill.hideInCharacterSelect = false;
                ultronBodyPrefab.GetComponent<SkillLocator>().secondary = secondaryGenericSkill;
                ContentAddition.AddSkillFamily(skillFamilySecondary);
            }

            //utility
            {
                // PrioritySkill lets the dash interrupt states running at Skill priority. Marking
                // it non-combat keeps it from counting as a combat action.
                SkillDef util = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "UltronDash",
                    skillNameToken = "IMPERATIVE: FLEE",
                    skillDescriptionToken = "DASH, GAINING <style=cIsHealing>25% BARRIER</style>, AND THEN ENTER AN <style=cIsUtility>ACCELERATED</style> STATE FOR THE NEXT <style=cIsDamage>7 SECONDS</style>.",
                    icon = mainAssetBundle.LoadAsset<Sprite>("texUtilityIcon"),
                    activationState = new EntityStates.SerializableEntityStateType(typeof(GalraRex.Dash)),
                    activationStateMachineName = "Weapon",
                    baseMaxStock = 1,
                    baseRechargeInterval = 12f,
                    beginSkillCooldownOnSkillEnd = true,
                    canceledFromSprinting = false,
                    forceSprintDuringState = false,
                    fullRestockOnAssign = true,
                    interruptPriority = EntityStates.InterruptPriority.PrioritySkill,
                    resetCooldownTimerOnUse = false,
                    isCombatSkill = false,
                    mustKeyPress = true,
                    cancelSprintingOnActivation = false,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1
                });

                GenericSkill utilityGenericSkill = ultronBodyPrefab.AddComponent<GenericSkill>();
                SkillFamily skillFamilyUtility = new SkillFamily();
                skillFamilyUtility.catalogIndex = 0;
                skillFamilyUtility.defaultVariantIndex = 0U;
                skillFamilyUtility.variants = new SkillFamily.Variant[]
                {
                    new SkillFamily.Variant
                    {
                        skillDef = util, //base variant
                        unlockableDef = null,
                        viewableNode = null
                    }
                };

                utilityGenericSkill._skillFamily = skillFamilyUtility;
                utilityGenericSkill.skillName = "UltronUtility";
                utilityGenericSkill.hideInCharacterSelect = false;
                ultronBodyPrefab.GetComponent<SkillLocator>().utility = utilityGenericSkill;
                ContentAddition.AddSkillFamily(skillFamilyUtility);
            }

            //special
            {
                // With beginSkillCooldownOnSkillEnd false, recharge runs even during the barrage.
                // mustKeyPress false means that holding the button keeps firing while charges
                // remain, and an empty stock of 3 refills one charge per 12 seconds, so 36 seconds
                // in all.
                SkillDef special = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "UltronBarrage",
                    skillNameToken = "IMPERATIVE: EXTERMINATE",
                    skillDescriptionToken = "FIRE A BARRAGE OF ENERGY THAT <style=cIsHealth>HARMS HOSTILE COMBATANTS</style> AND <style=cIsHealing>HEALS FRIENDLY COMBATANTS</style> FOR <style=cIsDamage>5x600%</style>. <style=cIsUtility>HOLD UP TO 3 CHARGES.</style>",
                    icon = mainAssetBundle.LoadAsset<Sprite>("texSpecialIcon"),
                    activationState = new EntityStates.SerializableEntityStateType(typeof(GalraRex.EnterBarrage)),
                    activationStateMachineName = "Weapon",
                    baseMaxStock = 3,
                    baseRechargeInterval = 12f,
                    beginSkillCooldownOnSkillEnd = false,
                    canceledFromSprinting = false,
                    forceSprintDuringState = false,
                    fullRestockOnAssign = true,
                    interruptPriority = EntityStates.InterruptPriority.Skill,
                    resetCooldownTimerOnUse = false,
                    isCombatSkill = true,
                    mustKeyPress = false,
                    cancelSprintingOnActivation = false,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1
                });

                // The alternative special has a single charge on a 30 second recharge and starts
                // with ChargeBomba.
                SkillDef special2 = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "UltronBomba",
                    skillNameToken = "INVINCIBLE PULSE CANNON",
                    skillDescriptionToken = "FIRE A DEVASTATING PULSE CANNON THAT <style=cIsHealth>HARMS HOSTILE COMBATANTS</style> AND <style=cIsHealing>HEALS FRIENDLY COMBATANTS</style> FOR <style=cIsDamage>4000%</style>.",
                    icon = mainAssetBundle.LoadAsset<Sprite>("texAltPrimaryIcon"),
                    activationState = new EntityStates.SerializableEntityStateType(typeof(GalraRex.ChargeBomba)),
                    activationStateMachineName = "Weapon",
                    baseMaxStock = 1,
                    baseRechargeInterval = 30f,
                    beginSkillCooldownOnSkillEnd = false,
                    canceledFromSprinting = false,
                    forceSprintDuringState = false,
                    fullRestockOnAssign = true,
                    interruptPriority = EntityStates.InterruptPriority.Skill,
                    resetCooldownTimerOnUse = false,
                    isCombatSkill = true,
                    mustKeyPress = false,
                    cancelSprintingOnActivation = false,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1
                });

                GenericSkill specialGenericSkill = ultronBodyPrefab.AddComponent<GenericSkill>();
                SkillFamily skillFamilySpecial = new SkillFamily();
                skillFamilySpecial.catalogIndex = 0;
                skillFamilySpecial.defaultVariantIndex = 0U;
                // Barrage is the default special and the pulse cannon is the alternative.
                skillFamilySpecial.variants = new SkillFamily.Variant[]
                {
                    new SkillFamily.Variant
                    {
                        skillDef = special, //base variant
                        unlockableDef = null,
                        viewableNode = null
                    },
                    new SkillFamily.Variant
                    {
                        skillDef = special2, //alt variant
                        unlockableDef = null,
                        viewableNode = null
                    }
                };

                specialGenericSkill._skillFamily = skillFamilySpecial;
                specialGenericSkill.skillName = "Ultronu";
                specialGenericSkill.hideInCharacterSelect = false;
                ultronBodyPrefab.GetComponent<SkillLocator>().special = specialGenericSkill;
                ContentAddition.AddSkillFamily(skillFamilySpecial);
            }
            #endregion

            // Registers the body prefab with the body catalog through ContentAddition.
            ContentAddition.AddBody(ultronBodyPrefab);

            //display prefab
            {
                // The display is a networked clone of the body's first child, and that clone's own
                // first child is raised to a height of 1.75 for the selection screen.
                ultronDisplayPrefab = PrefabAPI.InstantiateClone(ultronBodyPrefab.transform.GetChild(0).gameObject, "RobUltronDisplay", true);
                ultronDisplayPrefab.transform.GetChild(0).transform.localPosition = new Vector3(0f, 1.75f, 0f);
            }

            // Every component of the cloned drone master is kept; only the body it spawns is
            // changed.
            ultronMasterPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Drones/Drone2Master.prefab").WaitForCompletion(), "RobUltronMonsterMaster", true);

            //set the master's body to ultron
            var cm = ultronMasterPrefab.GetComponent<CharacterMaster>();
            cm.bodyPrefab = ultronBodyPrefab;

            // Registers the master with ContentAddition, and with it the link to the new body.
            ContentAddition.AddMaster(ultronMasterPrefab);


            // The speed buff has no icon, uses the body color, does not stack and is not a debuff.
            ultronSpeedBuff = AddNewBuff("bdUltronSpeed", null, component.bodyColor, false, false);
            // Awake runs once, so the hook is added once; adding it a second time would add the
            // speed bonus twice.
            On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
        }

        /// <summary>
        /// Runs the game's own stat calculation first, then adds a flat 5 to move speed for buff
        /// holders. orig recomputes moveSpeed from scratch on each call, so the bonus never builds
        /// up: a body whose recalculated speed is 14 ends at 19 every time.
        /// </summary>
        private void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig.Invoke(self);
            if (self && self.HasBuff(ultronSpeedBuff))
            {
                // The bonus is added after the game's own multipliers, so they do not scale it.
                self.moveSpeed += 5f;
            }
        }

        /// <summary>
        /// Creates a BuffDef, fills in its display and stacking data, registers it with
        /// ContentAddition and returns it. The returned instance is the one HasBuff checks must be
        /// given.
        /// </summary>
        internal static BuffDef AddNewBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff, bool isHidden = false)
        {
            var buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.eliteDef = null;
            buffDef.iconSprite = buffIcon;
            buffDef.isHidden = isHidden;
            ContentAddition.AddBuffDef(buffDef);
            return buffDef;
        }

        /// <summary>
        /// Builds the survivor definition that puts the body into character select, using the body
        /// and display prefabs CreateUltronBody produced.
        /// </summary>
        private void CreateUltronSurvivor()
        {
            //add our survivor to our content pack
            ultronSurvivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            ultronSurvivorDef.bodyPrefab = ultronBodyPrefab;
            ultronSurvivorDef.displayPrefab = ultronDisplayPrefab;
            ultronSurvivorDef.displayNameToken = "HEL-P";
            ultronSurvivorDef.descriptionToken = "";
            ultronSurvivorDef.outroFlavorToken = "..and so he left.";
            ultronSurvivorDef.mainEndingEscapeFailureFlavorToken = "..and so he vanished.";
            // Sets where the survivor appears in character select, where survivors are ordered by
            // this value.
            ultronSurvivorDef.desiredSortPosition = 20f;
            ultronSurvivorDef.unlockableDef = null;

            // The survivor's internal name is set separately from its display token.
            ultronSurvivorDef.cachedName = "Ultron";
            // Same color as the body color set in CreateUltronBody.
            ultronSurvivorDef.primaryColor = new Color(0.2784314f, 0.65882355f, 0.3254902f);
            ultronSurvivorDef.hidden = false;

            ContentAddition.AddSurvivorDef(ultronSurvivorDef);
        }

        #region Utilities
        /// <summary>
        /// Returns a copy of the renderer infos with materials replaced by position, skipping null
        /// entries. For 4 renderers and materials {null, wisp}, entry 1 gets wisp and entries 0, 2
        /// and 3 stay as they were. materials must be no longer than defaultRenderers, or the
        /// indexing throws.
        /// </summary>
        private static CharacterModel.RendererInfo[] SkinRendererInfos(CharacterModel.RendererInfo[] defaultRenderers, Material[] materials)
        {
            CharacterModel.RendererInfo[] newRendererInfos = new CharacterModel.RendererInfo[defaultRenderers.Length];
            // RendererInfo is a struct, so CopyTo copies the values, and the edits below leave the
            // caller's array untouched.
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
        #endregion
        /// <summary>
        /// Does nothing when the prefab has no ProjectileController.
        /// </summary>
        public static void SetGhostPrefab(GameObject p, GameObject ghost)
        {
            ProjectileController pc = p.GetComponent<ProjectileController>();
            if (pc) SetGhostPrefab(pc, ghost);
        }

        /// <summary>
        /// Sets the ghost as a direct reference and clears both address fields, so the controller
        /// spawns this ghost rather than loading one by address inherited from the cloned
        /// projectile.
        /// </summary>
        public static void SetGhostPrefab(ProjectileController pc, GameObject ghost)
        {
            if (pc)
            {
                pc.ghostPrefab = ghost;
                pc.ghostPrefabAddress = null;
                // Both the public fields and their backing fields are filled, so whichever the
                // controller reads holds the ghost, and loadOnAssigned is set to true.
                pc.ghostAssetOrDirectReference = new RoR2.ContentManagement.AssetOrDirectReference<GameObject>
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
