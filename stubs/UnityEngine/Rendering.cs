// Stand-in for Unity's rendering types: they hold what is set on them and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private readonly List<int[]> _triangles = new List<int[]>();
        public IndexFormat indexFormat;
        public Vector3[] vertices = new Vector3[0], normals;
        public Vector2[] uv;
        public Color32[] colors32;

        public int vertexCount => vertices.Length;
        public int subMeshCount
        {
            get => _triangles.Count;
            set { while (_triangles.Count < value) _triangles.Add(new int[0]); _triangles.RemoveRange(value, _triangles.Count - value); }
        }
        /// <summary>
        /// Stores the array as given, with no check of its indices against the vertices; Unity
        /// checks them and refuses triangles that point past the last vertex.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) => _triangles[submesh] = triangles;
        /// <summary>
        /// Both recalculations are empty here, so tangents and bounds are never computed, while
        /// Unity computes them from the vertices.
        /// </summary>
        public void RecalculateTangents() { }
        public void RecalculateBounds() { }
    }

    public class Shader : Object
    {
        private readonly List<(string Name, ShaderPropertyType Type)> _properties;
        public Shader(string name, params (string, ShaderPropertyType)[] properties)
        {
            this.name = name;
            _properties = new List<(string, ShaderPropertyType)>(properties);
        }
        public int GetPropertyCount() => _properties.Count;
        public string GetPropertyName(int index) => _properties[index].Name;
        public ShaderPropertyType GetPropertyType(int index) => _properties[index].Type;
        internal bool Has(string property) => _properties.Exists(p => p.Name == property);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _values;
        public readonly HashSet<string> shaderKeywords;
        public Shader shader;
        public Texture mainTexture;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags;

        public Material(Shader shader)
        {
            this.shader = shader;
            _values = new Dictionary<string, object>();
            shaderKeywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            _values = new Dictionary<string, object>(source._values);
            shaderKeywords = new HashSet<string>(source.shaderKeywords);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public bool HasProperty(string property) => shader != null && shader.Has(property);
        public void SetTexture(string property, Texture texture) => _values[property] = texture;
        public Texture GetTexture(string property) => _values.TryGetValue(property, out object v) ? v as Texture : null;
        public void SetFloat(string property, float value) => _values[property] = value;
        public void SetColor(string property, Color value) => _values[property] = value;
        public Color GetColor(string property) => _values.TryGetValue(property, out object v) ? (Color)v : Color.white;
        public void SetTextureScale(string property, Vector2 scale) => _values[property + "_ST.scale"] = scale;
        public void SetTextureOffset(string property, Vector2 offset) => _values[property + "_ST.offset"] = offset;
        public void EnableKeyword(string keyword) => shaderKeywords.Add(keyword);
    }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
        public int anisoLevel;
    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;

        /// <summary>
        /// The format, mip chain and linear arguments are ignored and no pixels are allocated,
        /// unlike Unity, which creates the texture in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear = false)
        {
            this.width = width;
            this.height = height;
        }

        // Only the size is read from a PNG: its IHDR chunk holds width and height, big-endian.
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // Anything but PNG returns false here, though Unity's LoadImage also decodes JPG; no
            // pixels are decoded, and markNonReadable is ignored.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        public void SetPixels32(Color32[] pixels) => _pixels = pixels;
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) _pixels = null; }
        public void Compress(bool highQuality) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect };
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        public ShadowCastingMode shadowCastingMode;
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center, size;
    }

    public class LODGroup : Component { }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float intensity, range;
        public LightShadows shadows;
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    [Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1 }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture }
    public enum ShadowCastingMode { Off, On }
}
