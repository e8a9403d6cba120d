using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using G = SharpGLTF.Schema2;

namespace WoodKit;

/// <summary>
/// Builds GameObjects from a binary glTF model shipped inside the mod's own assembly, so a mod needs no loose
/// asset files next to it.
/// <para>
/// glTF is right-handed and Unity left-handed: X is mirrored on the way in (positions, normals, node
/// translations and rotations), and since a mirror turns every triangle inside out, the winding is reversed too.
/// </para>
/// </summary>
public static class GltfLoader
{
    // Never inlined: inlined into its caller, GetCallingAssembly would name the caller's caller instead.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static GameObject LoadEmbedded(string name, Transform parent)
    {
        var asm = Assembly.GetCallingAssembly();
        // Resources are usually named "<namespace>.<file>" unless the project sets a logical name.
        var res = asm.GetManifestResourceNames().FirstOrDefault(r => r == name || r.EndsWith("." + name, StringComparison.Ordinal))
                  ?? throw new FileNotFoundException($"No embedded resource {name} in {asm.GetName().Name}.", name);
        G.ModelRoot model;
        try
        {
            using var stream = asm.GetManifestResourceStream(res);
            model = G.ModelRoot.ReadGLB(stream);
        }
        catch (Exception e) { throw new InvalidDataException($"{name} is not a readable glTF binary: {e.Message}", e); }
        var scene = model.DefaultScene ?? model.LogicalScenes.FirstOrDefault()
                    ?? throw new InvalidDataException($"{name} has no scene.");

        var root = new GameObject(Path.GetFileNameWithoutExtension(name));
        root.transform.SetParent(parent, false);
        var mats = new Dictionary<int, Material>();
        foreach (var n in scene.VisualChildren) Build(n, root.transform, mats);
        return root;
    }

    private static void Build(G.Node node, Transform parent, Dictionary<int, Material> mats)
    {
        var go = new GameObject(string.IsNullOrEmpty(node.Name) ? "Node" + node.LogicalIndex : node.Name);
        var t = go.transform;
        t.SetParent(parent, false);
        // A node given as a matrix is split into translation, rotation and scale.
        var x = node.LocalTransform.GetDecomposed();
        t.localPosition = new Vector3(-x.Translation.X, x.Translation.Y, x.Translation.Z);
        t.localRotation = new Quaternion(x.Rotation.X, -x.Rotation.Y, -x.Rotation.Z, x.Rotation.W);
        t.localScale = new Vector3(x.Scale.X, x.Scale.Y, x.Scale.Z);

        if (node.Mesh != null)
        {
            // Unity's mesh here holds one material, so a second primitive goes on a child of its own.
            var prims = node.Mesh.Primitives;
            for (int i = 0; i < prims.Count; i++)
            {
                var host = go;
                if (i > 0) { host = new GameObject(go.name + "_" + i); host.transform.SetParent(t, false); }
                host.AddComponent<MeshFilter>().sharedMesh = ToMesh(prims[i], node.Mesh.Name ?? go.name);
                host.AddComponent<MeshRenderer>().sharedMaterial = ToMaterial(prims[i].Material, mats);
            }
        }
        foreach (var c in node.VisualChildren) Build(c, t, mats);
    }

    private static Mesh ToMesh(G.MeshPrimitive p, string name)
    {
        var pos = p.GetVertexAccessor("POSITION") ?? throw new InvalidDataException($"Mesh {name} has no positions.");
        var m = new Mesh { name = name };
        m.vertices = pos.AsVector3Array().Select(v => new Vector3(-v.X, v.Y, v.Z)).ToArray();
        // glTF's texture origin is the top left, Unity's the bottom left.
        if (p.GetVertexAccessor("TEXCOORD_0") is { } uv) m.uv = uv.AsVector2Array().Select(v => new Vector2(v.X, 1f - v.Y)).ToArray();
        // Triangle strips and fans, and primitives without indices, all come out as plain triangles here.
        m.triangles = p.GetTriangleIndices().SelectMany(f => new[] { f.Item1, f.Item3, f.Item2 }).ToArray();
        if (p.GetVertexAccessor("NORMAL") is { } nrm) m.normals = nrm.AsVector3Array().Select(v => new Vector3(-v.X, v.Y, v.Z)).ToArray();
        else m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }

    // One Unity material per glTF material, shared by every primitive that uses it.
    private static Material ToMaterial(G.Material src, Dictionary<int, Material> mats)
    {
        int key = src?.LogicalIndex ?? -1;
        if (mats.TryGetValue(key, out var done)) return done;
        // glTF's default material is plain white, fully rough and not metallic.
        var m = new Material(Shader.Find("Standard")) { name = src?.Name ?? "Default", color = Color.white };
        if (src?.FindChannel("BaseColor") is { } bc)
        {
            var c = bc.Color;
            m.color = new Color(c.X, c.Y, c.Z, c.W);
        }
        if (src?.FindChannel("MetallicRoughness") is { } mr)
        {
            m.SetFloat("_Metallic", mr.GetFactor("MetallicFactor"));
            m.SetFloat("_Glossiness", 1f - mr.GetFactor("RoughnessFactor"));
        }
        return mats[key] = m;
    }
}
