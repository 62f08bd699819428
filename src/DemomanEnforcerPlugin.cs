/*
 * Adds two extra skins, blue and red, to the Enforcer2Body character and gives their names display
 * text. Awake creates the EventSub and passes it to BoneTransformations. Start loads the embedded
 * asset bundle, hooks Language.LoadStrings, puts game shaders onto bundle materials, and asks
 * BodyCatalog to call BodyCatalogInit once the catalog is available. That callback runs the blue
 * and then the red Add method. Each Add method builds one SkinDef for the in-game body model and
 * another for the lobby display model, and appends each to that model's ModelSkinController. Every
 * built SkinDef is stored in a fixed slot of the shared skins array, which is then handed to the
 * EventSub.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using MonoMod.RuntimeDetour.HookGen;
using BepInEx;
using BepInEx.Logging;
using RoR2;
using RoR2.ContentManagement;
using MwSkinAdditions;

namespace DemomanEnforcer
{
    /// <summary>
    /// BepInEx loads this plugin under the given GUID, name and version. All of its fields are
    /// static and are shared by the callbacks it registers.
    /// </summary>
    [BepInPlugin("com.Jallanor.DemomanEnforcer", "DemomanEnforcer", "1.0.0")]
    public class DemomanEnforcerPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set at the top of Start, before any callback that logs through InstanceLogger is
        /// registered.
        /// </summary>
        internal static DemomanEnforcerPlugin Instance { get; private set; }
        /// <summary>
        /// Yields null while Instance is unset, so a call made through it before Start would throw
        /// a null reference.
        /// </summary>
        internal static ManualLogSource InstanceLogger => Instance?.Logger;

        /// <summary>
        /// Read from the assembly's embedded resource in Start. Every mesh, material, sprite and
        /// prefab used by the skins is loaded from this bundle.
        /// </summary>
        private static AssetBundle assetBundle = null;
        
        /// <summary>
        /// Holds the bundle materials whose shader ReplaceShaders replaced; entries are only ever
        /// added.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();
        
        /// <summary>
        /// Created in Awake and given to BoneTransformations there. AfterBodyCatalogInit later
        /// assigns it the skin array and initialises it.
        /// </summary>
        private static EventSub eventSub;
        /// <summary>
        /// Slot layout: 0 is the blue body skin, 1 the blue lobby skin, 2 the red body skin and 3
        /// the red lobby skin. A slot stays null when adding that skin fails or is skipped.
        /// </summary>
        private static SkinDef[] skins = new SkinDef[4]; 
        /// <summary>
        /// Unity runs Awake before Start, so eventSub already exists by the time the callback
        /// registered here reaches AfterBodyCatalogInit.
        /// </summary>
        private void Start()
        {
            Instance = this;
            
            // The resource name must match the embedded bundle's manifest name exactly;
            // GetManifestResourceStream returns null when no resource has that name.
            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DemomanEnforcer.miyowidemomanenforcer"))
            {
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }

            // Skin creation waits until the body catalog is ready, because the Add methods look up
            // the body prefab by name.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // Detours Language.LoadStrings with LanguageLoadStrings. The cast gives the hook the
            // delegate shape it needs: the original method plus the Language instance.
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);
            ReplaceShaders();
        }

        /// <summary>
        /// Runs once, after both Add methods. Arrays are reference types, so eventSub.skinDefs and
        /// skins are the same array, and Init is called only after that assignment.
        /// </summary>
        private static void AfterBodyCatalogInit()
        {
            eventSub.skinDefs = skins;
            eventSub.Init();
        }

        /// <summary>
        /// The two body materials and the launcher material get HGStandard, and the visor material
        /// gets HGCloudRemap. The paths must match the asset names inside the bundle.
        /// </summary>
        private static void ReplaceShaders()
        {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", [
                "Assets/SkinAssets/DemomanEnforcer/matDemomanEnforcerBlue.mat", 
                "Assets/SkinAssets/DemomanEnforcer/matGrenadeLauncher.mat", 
                "Assets/SkinAssets/DemomanEnforcer/matDemomanEnforcerRed.mat"
            ]);
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGCloudRemap.shader", [
                "Assets/SkinAssets/DemomanEnforcer/matDemomanVisor.mat"
            ]);
        }

        /// <summary>
        /// Blocks on the Addressables load with WaitForCompletion and then gives that one shader to
        /// every listed material. A path missing from the bundle makes LoadAsset return null, so
        /// the shader assignment throws and the remaining materials are left unchanged.
        /// </summary>
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            foreach(var materialPath in materialPaths)
            {
                var material = assetBundle.LoadAsset<Material>(materialPath);
                material.shader = shader;
                materialsWithRoRShader.Add(material);
            }
        }

        /// <summary>
        /// The hook runs orig first, so the language's normal strings load before anything is
        /// added. It then sets the two tokens that the blue and red SkinDefs use as nameToken, on
        /// every language load.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            orig(self);
            self.SetStringByToken("JALLANOR_SKIN_DEFDEMOMANENFORCERBLUE_NAME", "Demoman (Blue)");
            self.SetStringByToken("JALLANOR_SKIN_DEFDEMOMANENFORCERRED_NAME", "Demoman (Red)");
        }

        /// <summary>
        /// Blue is added before red, so on each controller the blue skin is appended ahead of the
        /// red one. The build steps of both Add methods sit inside try/catch blocks, so
        /// AfterBodyCatalogInit still runs after a logged failure in either of them.
        /// </summary>
        private static void BodyCatalogInit()
        {
            AddEnforcer2BodyDefDemomanEnforcerBlueSkin();
            AddEnforcer2BodyDefDemomanEnforcerRedSkin();
            AfterBodyCatalogInit();
        }

        /// <summary>
        /// Stores the blue body-model skin in slot 0.
        /// </summary>
        private static void Enforcer2BodyDefDemomanEnforcerBlueSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
            skins[0] = skinDef;
        }
        
        /// <summary>
        /// Builds one blue SkinDef rooted at mdl; the Add method calls it for the body model and
        /// again for the lobby display model. Each section is wrapped in Helpers.TryCatchThrow with
        /// a label. The first argument to ThrowIfNull or ThrowIfOutOfBounds numbers the element
        /// within that section. The Add methods log a caught FieldException's message and an inner
        /// ElementException's Index. Nothing is attached to the controller here.
        /// </summary>
        private static SkinDef CreateEnforcer2BodyDefDemomanEnforcerBlueSkin(GameObject mdl, ModelSkinController skinController)
        {
            // The true argument includes inactive children, so renderers on disabled objects can
            // still be found by name.
            var renderers = mdl.GetComponentsInChildren<Renderer>(true);

            var skin = ScriptableObject.CreateInstance<SkinDef>();
    
            // The params object holds the renderer, mesh, activation and replacement arrays; the
            // SkinDef only references it.
            var skinParams = ScriptableObject.CreateInstance<SkinDefParams>();
            
            skin.skinDefParams = skinParams;
            skin.name = "DefDemomanEnforcerBlue";
            skin.nameToken = "JALLANOR_SKIN_DEFDEMOMANENFORCERBLUE_NAME";

            skin.rootObject = mdl;

            Helpers.TryCatchThrow("Icon", () => 
            {
                skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\DemomanEnforcer\\Icons\\DefDemomanEnforcerBlueIcon.png");
            });
            
            Helpers.TryCatchThrow("Unlockable Name", () => 
            {
                skin.unlockableDef = null;
            });

            Helpers.TryCatchThrow("Base Skins", () =>
            {
                // Takes element 0 of the controller's existing skins as the base skin.
                // ThrowIfOutOfBounds covers a controller whose skins array is empty.
                skin.baseSkins = new[]
                {
                    Helpers.ThrowIfOutOfBounds(0, "Index 0 is out of bounds of skins array", skinController.skins, 0),
                };
            });

            Helpers.TryCatchThrow("Renderer Infos", () =>
            {
                // Two renderer infos: the body renderer Enforcer_geo gets the blue material, and
                // Enforcer_Gun_low gets the launcher material. Renderers are matched by exact name
                // and the first match wins. A missing name throws as element 0 or 1.
                skinParams.rendererInfos = new[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/DemomanEnforcer/matDemomanEnforcerBlue.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = Helpers.ThrowIfNull(0, "There is no renderer with the name \"Enforcer_geo\"", renderers.FirstOrDefault(r => r.name == "Enforcer_geo")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/DemomanEnforcer/matGrenadeLauncher.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = Helpers.ThrowIfNull(1, "There is no renderer with the name \"Enforcer_Gun_low\"", renderers.FirstOrDefault(r => r.name == "Enforcer_Gun_low")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                };
            });

            Helpers.TryCatchThrow("MeshReplacements", () =>
            {
                // The body and launcher renderers get bundle meshes. Entries 2 to 4 point at the
                // light renderers with a null mesh. Each renderer is looked up by name again, so a
                // missing one fails here just as it does in Renderer Infos.
                skinParams.meshReplacements = new[]
                {
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\DemomanEnforcer\\Meshes\\DemomanBody.mesh"),
                        renderer = Helpers.ThrowIfNull(0, "There is no renderer with the name \"Enforcer_geo\"", renderers.FirstOrDefault(r => r.name == "Enforcer_geo"))
                    },
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\DemomanEnforcer\\Meshes\\DemomanGrenadeLauncher.mesh"),
                        renderer = Helpers.ThrowIfNull(1, "There is no renderer with the name \"Enforcer_Gun_low\"", renderers.FirstOrDefault(r => r.name == "Enforcer_Gun_low"))
                    },
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = null,
                        renderer = Helpers.ThrowIfNull(2, "There is no renderer with the name \"FootLights\"", renderers.FirstOrDefault(r => r.name == "FootLights"))
                    },
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = null,
                        renderer = Helpers.ThrowIfNull(3, "There is no renderer with the name \"FootLights\"", renderers.FirstOrDefault(r => r.name == "FootLights"))
                    },
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = null,
                        renderer = Helpers.ThrowIfNull(4, "There is no renderer with the name \"ShoulderLights\"", renderers.FirstOrDefault(r => r.name == "ShoulderLights"))
                    },
    
                    };
            });

            Helpers.TryCatchThrow("Game Object Activations", () =>
            {
                // Finds the head bone by its path under the model's transform; a missing path
                // throws as element 0. The activation sets shouldActivate to false and
                // spawnPrefabOnModelObject to true, with a cloned Visor prefab and a local
                // position, rotation and uniform scale of 1.303144 for it.
                skinParams.gameObjectActivations = new[]
                {
                    new SkinDefParams.GameObjectActivation
                    {
                        gameObject = Helpers.ThrowIfNull(0, "There is no renderer at path \"Armature/ROOT/base/stomach/spine/chest/neck/head\"", mdl.transform.Find("Armature/ROOT/base/stomach/spine/chest/neck/head")).gameObject,
                        shouldActivate = false,
                        spawnPrefabOnModelObject = true,
                        localPosition =  new Vector3(1.846862f, -0.08305855f, 0f),
                        localRotation = new Vector3(272.2699f, 90f, 0f),
                        localScale = new Vector3(1.303144f, 1.303144f, 1.303144f),
                        prefab = Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/DemomanEnforcer/Prefabs/Visor.prefab")),
                    },
                };
            });

            Helpers.TryCatchThrow("Light Infos", () =>
            {
                // Light, minion and projectile ghost replacements are set to empty arrays rather
                // than left null.
                skinParams.lightReplacements = [];
            });

            Helpers.TryCatchThrow("Minion Skin Replacements", () =>
            {
                skinParams.minionSkinReplacements = [];  
            });

            Helpers.TryCatchThrow("Projectile Ghost Replacements", () =>
            {
                skinParams.projectileGhostReplacements = [];
            });

            // The skin is returned without being added anywhere; the caller appends it to the
            // controller's skins.
            return skin;
        }

        /// <summary>
        /// Stores the blue lobby skin, built on the display prefab, in slot 1.
        /// </summary>
        private static void Enforcer2BodyDefDemomanEnforcerBlueLobbySkinAdded(SkinDef skinDef, GameObject displayPrefab)
        {
            skins[1] = skinDef;
        }

        /// <summary>
        /// Adds the blue skin twice: first to the body prefab's model, then to the survivor's lobby
        /// display model, each time as a separate SkinDef. The two stages have separate try blocks,
        /// so an exception in the body stage is logged and the lobby stage still runs. A return
        /// inside the first try exits the whole method, so a missing ModelLocator or
        /// ModelSkinController on the body also skips the lobby skin.
        /// </summary>
        private static void AddEnforcer2BodyDefDemomanEnforcerBlueSkin()
        {
            var bodyName = "Enforcer2Body";
            var skinName = "DefDemomanEnforcerBlue";

            // A missing body prefab skips both stages and leaves slots 0 and 1 null.
            var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            if (!bodyPrefab)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
                return;
            }
            
            try
            {
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                // modelTransform is read without a check; if it is null, the resulting exception
                // is caught by the general handler below.
                var mdl = modelLocator.modelTransform.gameObject;

                // The conditional uses Unity's overloaded truth test, so a destroyed model counts
                // as missing.
                var modelSkinController = mdl ? mdl.GetComponent<ModelSkinController>() : null;
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                
                // The skin is built before anything is appended, so a failed build leaves the
                // controller's skins array unchanged.
                var skinDef = CreateEnforcer2BodyDefDemomanEnforcerBlueSkin(mdl, modelSkinController);

                // Grows the array by one and stores the skin at the new last index. With 2
                // existing skins, the array becomes length 3 and the skin lands at index 2. The
                // index therefore depends on how many skins were already present.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skinDef;

                Enforcer2BodyDefDemomanEnforcerBlueSkinAdded(skinDef, bodyPrefab);
            }
            catch (FieldException e)
            {
                // The handler treats the FieldException's message as the failing section. When the
                // inner exception is an ElementException, its Index and message are logged as
                // well; otherwise only the section and the inner exception are logged.
                if (e.InnerException is ElementException ee)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {e.Message}, element: {ee.Index}");
                    InstanceLogger.LogWarning(ee.Message);
                    InstanceLogger.LogError(e.InnerException);
                }
                else
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                    InstanceLogger.LogError(e.InnerException);
                }
            }
            catch (Exception e)
            {
                // Any other exception, such as a null reference outside the labelled sections,
                // gets a generic warning plus the full exception.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }

            try
            {
                // Finds the survivor whose bodyPrefab is this body. If there is none, only the
                // lobby skin is skipped, because the body skin has already been added.
                var survivorDef = ContentManager.survivorDefs.FirstOrDefault(d => d.bodyPrefab == bodyPrefab);
                if (!survivorDef)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\" because SurvivorDef doesn't exist");
                    return;
                }

                var displayPrefab = survivorDef.displayPrefab;
                // The controller is searched for among the display prefab's children. The skin is
                // then built on the object that carries it, so renderer and bone-path lookups run
                // under that object.
                var modelSkinController = displayPrefab.GetComponentInChildren<ModelSkinController>();
                
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                
                var skinDef = CreateEnforcer2BodyDefDemomanEnforcerBlueSkin(modelSkinController.gameObject, modelSkinController);
    
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skinDef;
    
                Enforcer2BodyDefDemomanEnforcerBlueLobbySkinAdded(skinDef, displayPrefab);
            }
            catch (FieldException e)
            {
                if (e.InnerException is ElementException ee)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {e.Message}, element: {ee.Index}");
                    InstanceLogger.LogWarning(ee.Message);
                    InstanceLogger.LogError(e.InnerException);
                }
                else
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                    InstanceLogger.LogError(e.InnerException);
                }
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Stores the red body-model skin in slot 2.
        /// </summary>
        private static void Enforcer2BodyDefDemomanEnforcerRedSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
            skins[2] = skinDef;
        }
        
        /// <summary>
        /// Same layout as the blue builder; only the name, name token, icon and body material
        /// differ. A change to renderers, meshes or the visor has to be made in both builders.
        /// </summary>
        private static SkinDef CreateEnforcer2BodyDefDemomanEnforcerRedSkin(GameObject mdl, ModelSkinController skinController)
        {
            var renderers = mdl.GetComponentsInChildren<Renderer>(true);

            var skin = ScriptableObject.CreateInstance<SkinDef>();
    
            var skinParams = ScriptableObject.CreateInstance<SkinDefParams>();
            
            skin.skinDefParams = skinParams;
            skin.name = "DefDemomanEnforcerRed";
            skin.nameToken = "JALLANOR_SKIN_DEFDEMOMANENFORCERRED_NAME";

            skin.rootObject = mdl;

            Helpers.TryCatchThrow("Icon", () => 
            {
                skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\DemomanEnforcer\\Icons\\DefDemomanEnforcerRedIcon.png");
            });
            
            Helpers.TryCatchThrow("Unlockable Name", () => 
            {
                skin.unlockableDef = null;
            });

            Helpers.TryCatchThrow("Base Skins", () =>
            {
                skin.baseSkins = new[]
                {
                    Helpers.ThrowIfOutOfBounds(0, "Index 0 is out of bounds of skins array", skinController.skins, 0),
                };
            });

            Helpers.TryCatchThrow("Renderer Infos", () =>
            {
                skinParams.rendererInfos = new[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/DemomanEnforcer/matDemomanEnforcerRed.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = Helpers.ThrowIfNull(0, "There is no renderer with the name \"Enforcer_geo\"", renderers.FirstOrDefault(r => r.name == "Enforcer_geo")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/DemomanEnforcer/matGrenadeLauncher.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = Helpers.ThrowIfNull(1, "There is no renderer with the name \"Enforcer_Gun_low\"", renderers.FirstOrDefault(r => r.name == "Enforcer_Gun_low")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                };
            });

            Helpers.TryCatchThrow("MeshReplacements", () =>
            {
                skinParams.meshReplacements = new[]
                {
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\DemomanEnforcer\\Meshes\\DemomanBody.mesh"),
                        renderer = Helpers.ThrowIfNull(0, "There is no renderer with the name \"Enforcer_geo\"", renderers.FirstOrDefault(r => r.name == "Enforcer_geo"))
                    },
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\DemomanEnforcer\\Meshes\\DemomanGrenadeLauncher.mesh"),
                        renderer = Helpers.ThrowIfNull(1, "There is no renderer with the name \"Enforcer_Gun_low\"", renderers.FirstOrDefault(r => r.name == "Enforcer_Gun_low"))
                    },
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = null,
                        renderer = Helpers.ThrowIfNull(2, "There is no renderer with the name \"FootLights\"", renderers.FirstOrDefault(r => r.name == "FootLights"))
                    },
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = null,
                        renderer = Helpers.ThrowIfNull(3, "There is no renderer with the name \"FootLights\"", renderers.FirstOrDefault(r => r.name == "FootLights"))
                    },
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = null,
                        renderer = Helpers.ThrowIfNull(4, "There is no renderer with the name \"ShoulderLights\"", renderers.FirstOrDefault(r => r.name == "ShoulderLights"))
                    },
    
                    };
            });

            Helpers.TryCatchThrow("Game Object Activations", () =>
            {
                skinParams.gameObjectActivations = new[]
                {
                    new SkinDefParams.GameObjectActivation
                    {
                        gameObject = Helpers.ThrowIfNull(0, "There is no renderer at path \"Armature/ROOT/base/stomach/spine/chest/neck/head\"", mdl.transform.Find("Armature/ROOT/base/stomach/spine/chest/neck/head")).gameObject,
                        shouldActivate = false,
                        spawnPrefabOnModelObject = true,
                        localPosition =  new Vector3(1.846862f, -0.08305855f, 0f),
                        localRotation = new Vector3(272.2699f, 90f, 0f),
                        localScale = new Vector3(1.303144f, 1.303144f, 1.303144f),
                        prefab = Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/DemomanEnforcer/Prefabs/Visor.prefab")),
                    },
                };
            });

            Helpers.TryCatchThrow("Light Infos", () =>
            {
                skinParams.lightReplacements = [];
            });

            Helpers.TryCatchThrow("Minion Skin Replacements", () =>
            {
                skinParams.minionSkinReplacements = [];  
            });

            Helpers.TryCatchThrow("Projectile Ghost Replacements", () =>
            {
                skinParams.projectileGhostReplacements = [];
            });

            return skin;
        }

        /// <summary>
        /// Stores the red lobby skin in slot 3.
        /// </summary>
        private static void Enforcer2BodyDefDemomanEnforcerRedLobbySkinAdded(SkinDef skinDef, GameObject displayPrefab)
        {
            skins[3] = skinDef;
        }

        /// <summary>
        /// Mirrors the blue Add method, using the red builder and slots 2 and 3. It runs second,
        /// with the same early returns and separate try blocks.
        /// </summary>
        private static void AddEnforcer2BodyDefDemomanEnforcerRedSkin()
        {
            var bodyName = "Enforcer2Body";
            var skinName = "DefDemomanEnforcerRed";

            var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            if (!bodyPrefab)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
                return;
            }
            
            try
            {
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                var mdl = modelLocator.modelTransform.gameObject;

                var modelSkinController = mdl ? mdl.GetComponent<ModelSkinController>() : null;
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                
                var skinDef = CreateEnforcer2BodyDefDemomanEnforcerRedSkin(mdl, modelSkinController);

                // When both blue and red body stages succeed, the red skin lands at the index just
                // after the blue one.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skinDef;

                Enforcer2BodyDefDemomanEnforcerRedSkinAdded(skinDef, bodyPrefab);
            }
            catch (FieldException e)
            {
                if (e.InnerException is ElementException ee)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {e.Message}, element: {ee.Index}");
                    InstanceLogger.LogWarning(ee.Message);
                    InstanceLogger.LogError(e.InnerException);
                }
                else
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                    InstanceLogger.LogError(e.InnerException);
                }
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }

            try
            {
                var survivorDef = ContentManager.survivorDefs.FirstOrDefault(d => d.bodyPrefab == bodyPrefab);
                if (!survivorDef)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\" because SurvivorDef doesn't exist");
                    return;
                }

                var displayPrefab = survivorDef.displayPrefab;
                var modelSkinController = displayPrefab.GetComponentInChildren<ModelSkinController>();
                
                if (!modelSkinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                
                var skinDef = CreateEnforcer2BodyDefDemomanEnforcerRedSkin(modelSkinController.gameObject, modelSkinController);
    
                // The lobby controller grows the same way, so the red lobby skin follows the blue
                // lobby skin when both were added.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skinDef;
    
                Enforcer2BodyDefDemomanEnforcerRedLobbySkinAdded(skinDef, displayPrefab);
            }
            catch (FieldException e)
            {
                if (e.InnerException is ElementException ee)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {e.Message}, element: {ee.Index}");
                    InstanceLogger.LogWarning(ee.Message);
                    InstanceLogger.LogError(e.InnerException);
                }
                else
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                    InstanceLogger.LogError(e.InnerException);
                }
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Unity runs this before Start, so eventSub exists before any skin is created.
        /// BoneTransformations receives it here, before its skin array is filled in
        /// AfterBodyCatalogInit.
        /// </summary>
        private void Awake()
        {
            eventSub = new EventSub();
            BoneTransformations.Init(eventSub);
        }
    }
}
