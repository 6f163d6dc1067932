/*
 * Shows a texture on a flat quad in the object's local XY plane, reusing the object's MeshFilter
 * and MeshRenderer or adding them when missing.
 */
using UnityEngine;

namespace AssetsCore {

public static class MeshUtil
{
    /// <summary>
    /// Shows the texture on the object's renderer, on a quad reaching extents from its centre.
    /// </summary>
    public static void          SetTexture(GameObject obj, Texture texture, Vector3 extents)
    {
        var     filter = obj.GetComponent<MeshFilter>() ?? obj.AddComponent<MeshFilter>();
        var     renderer = obj.GetComponent<MeshRenderer>() ?? obj.AddComponent<MeshRenderer>();
        var     mesh = new Mesh();

        // Extents are half sizes: extents (1, 0.5, 0) give a 2 × 1 quad.
        mesh.vertices = new[] {
            new Vector3(-extents.x, -extents.y, 0), new Vector3(extents.x, -extents.y, 0),
            new Vector3(-extents.x, extents.y, 0), new Vector3(extents.x, extents.y, 0)
        };
        mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        // Clockwise triangles 0-2-1 and 2-3-1 make the quad face -z, toward a camera looking along
        // +z.
        mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        filter.mesh = mesh;
        renderer.material.mainTexture = texture;
    }
}

} // namespace AssetsCore
