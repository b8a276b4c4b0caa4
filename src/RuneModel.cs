/*
 * Builds the runestone building piece from embedded resources by reading a custom binary mesh
 * file, loading its textures and cloning materials from a template taken off the prefab. Apply is
 * the entry point. It picks the template and collider layer from the prefab's existing parts,
 * calls Load, and only then strips those parts and rebuilds renderer, colliders, snap point and
 * piece settings. Load fills the shared static Mesh, Materials, box lists, Lights and Icon on its
 * first success, and every later Apply reuses them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Chronicles;

/// <summary>
/// The runestone model. Granite body, two carved panels (<c>panel_front.png</c>/
/// <c>panel_back.png</c>) rendering the inscribed tablet, and an emissive glow layer.
/// </summary>
internal static class RuneModel
{
    /// <summary>
    /// Also serves as the loaded flag: Load returns true at once when this is non-null.
    /// </summary>
    public static Mesh Mesh;
    public static Material[] Materials;
    public static Sprite Icon;

    /// <summary>
    /// Multiplier applied to Runestone.Glow for the emission colour of the glowing materials.
    /// </summary>
    private const float Emission = 1.5f;
    /// <summary>
    /// BoxCenters and BoxSizes are parallel lists, so entry i of each describes one box; Load
    /// appends to them and Apply turns each pair into a BoxCollider.
    /// </summary>
    public static readonly List<Vector3> BoxCenters = new();
    public static readonly List<Vector3> BoxSizes = new();
    /// <summary>Light positions read from the mesh file (mesh space).</summary>
    public static readonly List<Vector3> Lights = new();

    /// <summary>
    /// Lazily created by White() and then reused as the fallback texture for every material.
    /// </summary>
    private static Texture2D _white;

    // ---------------------------------------------------------------- assets

    internal static byte[] Resource(string name)
    {
        // Resource names are looked up with a "Chronicles." prefix; a missing resource yields null
        // rather than an exception.
        Assembly asm = typeof(RuneModel).Assembly;
        using Stream s = asm.GetManifestResourceStream("Chronicles." + name);
        if (s == null) return null;
        byte[] data = new byte[s.Length];
        // Stream.Read may return fewer bytes than requested, so reading repeats from the current
        // offset until the buffer is full.
        for (int at = 0; at < data.Length;) at += s.Read(data, at, data.Length - at);
        return data;
    }

    public static Texture2D LoadTexture(string name, bool mips, bool linear)
    {
        byte[] data = Resource(name);
        if (data == null) return null;
        // The 2x2 size is a placeholder that LoadImage replaces with the image's real size;
        // passing false to LoadImage leaves the pixel data readable on the CPU side.
        Texture2D tex = new(2, 2, TextureFormat.RGBA32, mips, linear);
        tex.LoadImage(data, false);
        tex.name = "Chronicles_" + name;
        return tex;
    }

    public static Sprite LoadSprite(string name)
    {
        Texture2D tex = LoadTexture(name, mips: false, linear: false);
        if (tex == null) return null;
        tex.wrapMode = TextureWrapMode.Clamp;
        // The rect covers the whole texture, the pivot is the centre and the scale is 100 pixels
        // per unit.
        Sprite s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
        s.name = "Chronicles_" + name;
        return s;
    }

    // --------------------------------------------------------------- mesh

    private static bool Load(Material template)
    {
        if (Mesh != null) return true;
        byte[] raw = Resource("runestone.mesh");
        // With no mesh resource or no template, Load returns false and Apply leaves the prefab
        // untouched.
        if (raw == null || template == null) return false;
        using (BinaryReader r = new(new MemoryStream(raw)))
        {
            // File layout: an ignored leading int, the vertex count n, then n positions, n normals
            // and n UVs, each stored as consecutive floats.
            r.ReadInt32();
            int n = r.ReadInt32();
            Vector3[] v = new Vector3[n], nm = new Vector3[n];
            Vector2[] uv = new Vector2[n];
            for (int i = 0; i < n; i++) v[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            for (int i = 0; i < n; i++) nm[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            for (int i = 0; i < n; i++) uv[i] = new Vector2(r.ReadSingle(), r.ReadSingle());
            // Each submesh is stored as an index count followed by that many vertex indices.
            int subs = r.ReadInt32();
            int[][] tris = new int[subs][];
            for (int s = 0; s < subs; s++)
            {
                tris[s] = new int[r.ReadInt32()];
                for (int i = 0; i < tris[s].Length; i++) tris[s][i] = r.ReadInt32();
            }
            // Each box record is a centre (3 floats) directly followed by its size (3 floats).
            int nb = r.ReadInt32();
            for (int i = 0; i < nb; i++)
            {
                BoxCenters.Add(new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
                BoxSizes.Add(new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
            }
            int nl = r.ReadInt32();
            for (int i = 0; i < nl; i++)
            {
                // Each light record starts with an int that is read and discarded, followed by its
                // position.
                r.ReadInt32();
                Lights.Add(new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
            }

            Mesh mesh = new() { name = "ChroniclesRunestone" };
            // Above 65000 vertices the indices would exceed the default 16-bit index range (max
            // 65535), so 32-bit indices are used.
            if (n > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.vertices = v;
            mesh.normals = nm;
            mesh.uv = uv;
            // Every vertex gets opaque white, so any vertex-colour tint the shader applies leaves
            // the textures unchanged.
            Color32[] white = new Color32[n];
            for (int i = 0; i < n; i++) white[i] = new Color32(255, 255, 255, 255);
            mesh.colors32 = white;
            mesh.subMeshCount = subs;
            for (int s = 0; s < subs; s++) mesh.SetTriangles(tris[s], s);
            // Tangents are derived from the normals and UVs set above and are what the normal maps
            // assigned later rely on.
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            Mesh = mesh;
        }

        // Granite tiles across the body; the panels are clamped.
        Texture2D stone = LoadTexture("stone.png", mips: true, linear: false);
        if (stone != null)
        {
            // Repeat wrapping lets the granite tile across body UVs outside 0..1; compression runs
            // after the wrap mode and aniso settings are applied.
            stone.wrapMode = TextureWrapMode.Repeat;
            stone.anisoLevel = 4;
            stone.Compress(true);
        }

        // Array order matches submesh index: 0 stone body, 1 front panel, 2 glow layer with no
        // texture (white plus emission), 3 back panel.
        Materials = new[]
        {
            MakeMaterial(template, stone, "ChroniclesRunestone_Stone", glows: false, emissionMap: null, bump: Normal("stone_n.png", true)),
            MakeMaterial(template, Panel("panel_front.png"), "ChroniclesRunestone_Front", glows: true, emissionMap: Mask("glow_front.png"), bump: Normal("panel_front_n.png", false)),
            MakeMaterial(template, null, "ChroniclesRunestone_Glow", glows: true, emissionMap: null, bump: null),
            MakeMaterial(template, Panel("panel_back.png"), "ChroniclesRunestone_Back", glows: true, emissionMap: Mask("glow_back.png"), bump: Normal("panel_back_n.png", false))
        };

        // Never bind more materials than the mesh has submeshes.
        if (Materials.Length > Mesh.subMeshCount) Array.Resize(ref Materials, Mesh.subMeshCount);

        // A missing icon leaves Icon null, and Apply then keeps the piece's existing icon.
        Icon = LoadSprite("icon_runestone.png");
        Plugin.Log.LogInfo($"Runestone: {Mesh.vertexCount} vertices, {BoxCenters.Count} colliders, shader {template.shader.name}");
        return true;
    }

    /// <summary>
    /// Panel textures are sRGB, clamped rather than tiled, and compressed like the stone texture.
    /// </summary>
    private static Texture2D Panel(string name)
    {
        Texture2D t = LoadTexture(name, mips: true, linear: false);
        if (t == null) return null;
        t.wrapMode = TextureWrapMode.Clamp;
        t.anisoLevel = 4;
        t.Compress(true);
        return t;
    }

    /// <summary>
    /// Glow masks are loaded as linear data and left uncompressed.
    /// </summary>
    private static Texture2D Mask(string name)
    {
        Texture2D t = LoadTexture(name, mips: true, linear: true);
        if (t != null) t.wrapMode = TextureWrapMode.Clamp;
        return t;
    }

    /// <summary>Linear-space normal map.</summary>
    private static Texture2D Normal(string name, bool repeat)
    {
        // Normal data is loaded linear rather than sRGB; Apply(true, true) rebuilds the mipmaps
        // and then makes the texture non-readable.
        Texture2D t = LoadTexture(name, mips: true, linear: true);
        if (t == null) return null;
        t.wrapMode = repeat ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
        t.anisoLevel = 4;
        t.Apply(true, true);
        return t;
    }

    /// <summary>
    /// Returns the same 4x4 opaque white texture on every call, creating it only the first time.
    /// </summary>
    private static Texture2D White()
    {
        if (_white != null) return _white;
        _white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        Color32[] px = new Color32[16];
        for (int i = 0; i < 16; i++) px[i] = new Color32(255, 255, 255, 255);
        _white.SetPixels32(px);
        _white.Apply();
        _white.name = "ChroniclesWhite";
        return _white;
    }

    private static Material MakeMaterial(Material template, Texture2D tex, string name,
        bool glows, Texture2D emissionMap, Texture2D bump)
    {
        // Copying the template keeps its shader and every property value; the steps below then
        // override only what this piece needs.
        Material m = new(template);
        m.name = name;

        // Reset every texture transform the template carries so the mesh UVs map as authored.
        Shader shader = m.shader;
        if (shader != null)
        {
            // Only texture-typed shader properties are reset, to a scale of one and an offset of
            // zero.
            for (int i = 0; i < shader.GetPropertyCount(); i++)
            {
                if (shader.GetPropertyType(i) != UnityEngine.Rendering.ShaderPropertyType.Texture) continue;
                string prop = shader.GetPropertyName(i);
                m.SetTextureScale(prop, Vector2.one);
                m.SetTextureOffset(prop, Vector2.zero);
            }
        }

        // With no texture given, the shared white texture replaces whatever albedo the template
        // carried.
        m.mainTexture = tex ?? White();
        if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex ?? White());
        if (m.HasProperty("_Color")) m.color = Color.white;

        // Clear the metallic, occlusion and detail slots the template may carry.
        string[] ignored = { "_MetallicGlossMap", "_MetallicTex", "_OcclusionMap", "_DetailAlbedoMap", "_DetailNormalMap" };
        foreach (string slot in ignored)
            if (m.HasProperty(slot)) m.SetTexture(slot, null);

        // When no bump map is given, any normal map from the template is cleared so it cannot show
        // through on the new mesh.
        if (bump != null && m.HasProperty("_BumpMap"))
        {
            m.SetTexture("_BumpMap", bump);
            if (m.HasProperty("_BumpScale")) m.SetFloat("_BumpScale", 1f);
            m.EnableKeyword("_NORMALMAP");
        }
        else if (m.HasProperty("_BumpMap"))
            m.SetTexture("_BumpMap", null);

        // Triplanar mapping and alpha cutoff stay off.
        if (m.HasProperty("_TriplanarMap")) m.SetFloat("_TriplanarMap", 0f);
        if (m.HasProperty("_Cutoff")) m.SetFloat("_Cutoff", 0f);

        // Glow is applied only when the shader exposes _EmissionColor; without an emission map the
        // white texture makes the whole surface emit.
        if (glows && m.HasProperty("_EmissionColor"))
        {
            if (m.HasProperty("_EmissionMap")) m.SetTexture("_EmissionMap", emissionMap ?? White());
            m.SetColor("_EmissionColor", Runestone.Glow * Emission);
            m.EnableKeyword("_EMISSION");
            m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
        }

        return m;
    }

    // ----------------------------------------------------------- prefab

    public static bool Apply(GameObject prefab)
    {
        // Must run before the renderers are destroyed below, since it reads their materials; a
        // null result makes Load fail.
        Material template = PickTemplate(prefab);
        // Defaults to the prefab's own layer and is replaced by the layer of the first collider
        // found, if any exists.
        int layer = prefab.layer;
        foreach (Collider c in prefab.GetComponentsInChildren<Collider>(true))
        {
            layer = c.gameObject.layer; // borrow the clone's own collider layer
            break;
        }

        // Strip the clone's own LODs, renderers, mesh filters and colliders.
        if (!Load(template)) return false;

        // Stripping happens only after Load succeeded, so a failed load leaves the clone's
        // original model intact.
        foreach (LODGroup group in prefab.GetComponentsInChildren<LODGroup>(true))
            UnityEngine.Object.DestroyImmediate(group);
        foreach (Renderer r in prefab.GetComponentsInChildren<Renderer>(true))
            UnityEngine.Object.DestroyImmediate(r);
        foreach (MeshFilter f in prefab.GetComponentsInChildren<MeshFilter>(true))
            UnityEngine.Object.DestroyImmediate(f);
        foreach (Collider c in prefab.GetComponentsInChildren<Collider>(true))
            UnityEngine.Object.DestroyImmediate(c);

        // The single replacement model is a child of the prefab, using the shared mesh and the
        // shared material array.
        GameObject go = new("ChroniclesRunestoneModel", typeof(MeshFilter), typeof(MeshRenderer));
        go.layer = layer;
        go.transform.SetParent(prefab.transform, false);
        go.GetComponent<MeshFilter>().sharedMesh = Mesh;
        MeshRenderer mr = go.GetComponent<MeshRenderer>();
        mr.sharedMaterials = Materials;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

        // One box collider per part read from the mesh file.
        for (int i = 0; i < BoxCenters.Count; i++)
        {
            // One collider is added for each box entry; with no boxes in the file the model has no
            // collider.
            BoxCollider bc = go.AddComponent<BoxCollider>();
            bc.center = BoxCenters[i];
            bc.size = BoxSizes[i];
        }

        // Every existing snap point below the root is removed and replaced by one inactive snap
        // point at the local origin.
        foreach (Transform t in prefab.GetComponentsInChildren<Transform>(true))
            if (t != prefab.transform && t.CompareTag("snappoint")) UnityEngine.Object.DestroyImmediate(t.gameObject);
        GameObject snap = new("_snappoint");
        snap.tag = "snappoint";
        snap.layer = layer;
        snap.transform.SetParent(prefab.transform, false);
        snap.transform.localPosition = Vector3.zero;
        snap.SetActive(false);

        // Placement rules are fixed here: placeable on floors, wood and tilted surfaces, not in
        // water or dungeons, clipping into the ground.
        Piece piece = prefab.GetComponent<Piece>();
        if (piece != null)
        {
            piece.m_notOnFloor = false;
            piece.m_inCeilingOnly = false;
            piece.m_groundPiece = false;
            piece.m_groundOnly = false;
            piece.m_cultivatedGroundOnly = false;
            piece.m_waterPiece = false;
            piece.m_noInWater = true;
            piece.m_notOnWood = false;
            piece.m_notOnTiltingSurface = false;
            piece.m_clipGround = true;
            piece.m_clipEverything = false;
            piece.m_noClipping = false;
            piece.m_onlyInTeleportArea = false;
            piece.m_allowedInDungeons = false;
            piece.m_comfort = 0;
            if (Icon != null) piece.m_icon = Icon;
        }

        // Structural settings: stone material, 2500 health, no burning, no wear from missing roof
        // or support, and acts as a support for other pieces.
        WearNTear wnt = prefab.GetComponent<WearNTear>();
        if (wnt != null)
        {
            wnt.m_health = 2500f;
            wnt.m_noRoofWear = true;
            wnt.m_noSupportWear = true;
            wnt.m_supports = true;
            wnt.m_materialType = WearNTear.MaterialType.Stone;
            wnt.m_burnable = false;
        }

        return true;
    }

    /// <summary>
    /// Of every material the clone's mesh renderers use, pick the best stone template:
    /// snow materials are skipped; piece shaders, stone names and a main texture score higher.
    /// </summary>
    private static Material PickTemplate(GameObject prefab)
    {
        // Ties keep the first material seen; for example a piece shader named "stone" with a main
        // texture scores 1+4+2+2 = 9.
        Material best = null;
        int bestScore = -1;
        foreach (Renderer r in prefab.GetComponentsInChildren<Renderer>(true))
        {
            if (r is not MeshRenderer) continue;
            foreach (Material m in r.sharedMaterials)
            {
                if (m == null || m.shader == null) continue;
                string shader = m.shader.name.ToLowerInvariant(), name = m.name.ToLowerInvariant();
                if (shader.Contains("snow") || name.Contains("snow")) continue;
                int score = 1;
                if (shader.Contains("piece")) score += 4;
                if (name.Contains("stone")) score += 2;
                if (m.HasProperty("_MainTex") && m.GetTexture("_MainTex") != null) score += 2;
                if (score > bestScore) { bestScore = score; best = m; }
            }
        }
        return best;
    }
}
