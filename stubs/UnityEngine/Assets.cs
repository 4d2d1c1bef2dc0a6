// Stand-in for the host engine's assets and built-in components: blank materials, textures,
// sprites and meshes, renderers, lights, animators, rigidbodies, and the ways to load assets
// (AssetBundle, Addressables), all served from Host.AssetText data.
using System;
using System.Collections.Generic;
using System.IO;
using Host;

namespace UnityEngine
{
    public class AnimationCurve { }
    public class Material : Object
    {
        public Dictionary<string, object> properties = new Dictionary<string, object>();
        public void SetTexture(string n, Texture t) => properties[n] = t;
        public Texture GetTexture(string n) => properties.TryGetValue(n, out var v) ? v as Texture : null;
        public void SetColor(string n, Color c) => properties[n] = c;
        public Color GetColor(string n) => properties.TryGetValue(n, out var v) && v is Color c ? c : Color.white;
        public void SetFloat(string n, float f) => properties[n] = f;
        public float GetFloat(string n) => properties.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    }
    public class Texture : Object { }
    public class Sprite : Object { }
    public class Mesh : Object { }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// A plain field, so all readers share one material. Unity's Renderer.material getter gives
        /// each renderer its own copy.
        /// </summary>
        public Material material;
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class ParticleSystemRenderer : Renderer { public Material trailMaterial; }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
    public class LineRenderer : Renderer { public float widthMultiplier = 1f; }
    public class Light : Behaviour { public float range = 10f; }

    public class Animator : Behaviour
    {
        public Dictionary<string, float> floats = new Dictionary<string, float>();
        /// <summary>
        /// Sets the value at once and ignores damp and dt. Unity eases the parameter towards the
        /// value over time.
        /// </summary>
        public void SetFloat(int id, float v, float damp, float dt) => floats[id.ToString()] = v;
        public int GetLayerIndex(string layer) => layer == "Body" ? 0 : -1;
        public void Play(string state, int layer) => World.Log($"animation {name}: {state}");
    }

    public class Collider : Component { }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public class AssetBundle : Object
    {
        private AssetText assets;
        public static AssetBundle LoadFromStream(Stream stream)
        {
            using (var reader = new StreamReader(stream)) return new AssetBundle { assets = new AssetText(reader.ReadToEnd()) };
        }
        public T LoadAsset<T>(string name) where T : Object => assets.Load<T>(name);
    }

    namespace AddressableAssets
    {
        public static class Addressables
        {
            /// <summary>
            /// Loads at once, and the key must be a string. Unity's Addressables load in the
            /// background.
            /// </summary>
            public static ResourceManagement.AsyncOperations.AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
                => new ResourceManagement.AsyncOperations.AsyncOperationHandle<T>(AssetText.Game.Load<T>((string)key));
        }
    }

    namespace ResourceManagement.AsyncOperations
    {
        public struct AsyncOperationHandle<T>
        {
            private readonly T result;
            public AsyncOperationHandle(T result) { this.result = result; }
            public T WaitForCompletion() => result;
        }
    }

    namespace Rendering
    {
        public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    }
}
