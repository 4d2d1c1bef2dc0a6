/*
 * Builds a SkinDef from a root object, name token, icon and renderer list, with an optional
 * unlockable. The shorter overload passes null for the unlockable, leaving the skin without one.
 */
using RoR2;
using RoR2.Networking;
using RoR2.ContentManagement;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Ultron.Modules
{
    public static class Skins
    {
        public static SkinDef NewSkinDef(GameObject rootObject, string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos)
        {
            return NewSkinDef(rootObject, skinName, skinIcon, rendererInfos, null);
        }

        public static SkinDef NewSkinDef(GameObject rootObject, string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos, UnlockableDef unlockableDef)
        {
            SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();
            newSkin.nameToken = skinName;
            newSkin.icon = skinIcon;
            newSkin.rootObject = rootObject;
            newSkin.unlockableDef = unlockableDef;

            // The renderer infos are copied into a new array, so replacing entries in the caller's
            // array later does not change the skin.
            CharacterModel.RendererInfo[] newRendererInfos = new CharacterModel.RendererInfo[rendererInfos.Length];
            rendererInfos.CopyTo(newRendererInfos, 0);

            SkinDefParams newDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
            newDefParams.rendererInfos = newRendererInfos;
            // The replacement and activation lists are set to empty arrays, so the skin makes no
            // mesh, minion, projectile ghost or object-activation changes.
            newDefParams.minionSkinReplacements = new SkinDefParams.MinionSkinReplacement[0];
            newDefParams.projectileGhostReplacements = new SkinDefParams.ProjectileGhostReplacement[0];
            newDefParams.meshReplacements = new SkinDefParams.MeshReplacement[0];
            newDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[0];

            newSkin.skinDefParams = newDefParams;
            return newSkin;
        }
    }
}
