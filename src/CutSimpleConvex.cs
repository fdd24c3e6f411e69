using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Cuts the convex mesh of a piece in two along the vertical plane through this object whose
/// normal is its forward. The piece keeps the part in front of the plane; a new child of the
/// piece holds the part behind it. A plane that misses the mesh leaves it whole.
/// </summary>
public class CutSimpleConvex : MonoBehaviour {

    public void Taglia(GameObject piece)
    {
        MeshFilter filter = piece.GetComponent<MeshFilter>();
        Vector3[] vertices = filter.mesh.vertices;
        int[] triangles = filter.mesh.triangles;

        // The plane in the piece's own space, where its vertices are.
        Vector3 point = piece.transform.InverseTransformPoint(transform.position);
        Vector3 normal = piece.transform.InverseTransformDirection(transform.forward);

        if (vertices.All(v => Vector3.Dot(v - point, normal) >= 0) || vertices.All(v => Vector3.Dot(v - point, normal) <= 0))
        {
            return;
        }

        List<Vector3> front = new List<Vector3>();
        List<Vector3> back = new List<Vector3>();
        List<Vector3> section = new List<Vector3>();

        for (int i = 0; i < triangles.Length; i += 3)
        {
            Vector3[] triangle = { vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]] };
            Clip(triangle, point, normal, front, section);
            Clip(triangle, point, normal * -1, back, null);
        }

        // The section of a convex mesh is one convex polygon: its points are sorted round their
        // centre, and each part gets a fan over it facing out of that part.
        Vector3 centre = section.Aggregate(Vector3.zero, (sum, p) => sum + p) * (1f / section.Count);
        Vector3 u = Vector3.Cross(normal, Vector3.up);
        Vector3 w = Vector3.Cross(normal, u);
        section = section.OrderBy(p => Math.Atan2(Vector3.Dot(p - centre, w), Vector3.Dot(p - centre, u))).ToList();
        for (int i = 0; i < section.Count; i++)
        {
            Vector3 a = section[i];
            Vector3 b = section[(i + 1) % section.Count];
            front.AddRange(new[] { centre, b, a });
            back.AddRange(new[] { centre, a, b });
        }

        filter.mesh = MakeMesh(front);

        // Same place and turn as the piece, so the back part's vertices stay where they were.
        GameObject other = new GameObject(piece.name + " cut");
        other.transform.position = piece.transform.position;
        other.transform.eulerAngles = piece.transform.eulerAngles;
        other.transform.parent = piece.transform;
        other.AddComponent<MeshFilter>().mesh = MakeMesh(back);
        other.AddComponent<MeshRenderer>().material = piece.GetComponent<Renderer>().material;
    }

    /// <summary>
    /// Adds the part of a triangle on the normal's side of the plane as a fan of triangles, and
    /// the points where it meets the plane to the section.
    /// </summary>
    private static void Clip(Vector3[] triangle, Vector3 point, Vector3 normal, List<Vector3> part, List<Vector3> section)
    {
        List<Vector3> polygon = new List<Vector3>();
        for (int i = 0; i < 3; i++)
        {
            Vector3 a = triangle[i];
            Vector3 b = triangle[(i + 1) % 3];
            float da = Vector3.Dot(a - point, normal);
            float db = Vector3.Dot(b - point, normal);

            if (da >= 0)
            {
                polygon.Add(a);
            }
            if (da == 0)
            {
                section?.Add(a);
            }
            if (da * db < 0)
            {
                Vector3 c = a + (b - a) * (da / (da - db));
                polygon.Add(c);
                section?.Add(c);
            }
        }

        for (int i = 2; i < polygon.Count; i++)
        {
            part.AddRange(new[] { polygon[0], polygon[i - 1], polygon[i] });
        }
    }

    private static Mesh MakeMesh(List<Vector3> vertices)
    {
        Mesh mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.triangles = Enumerable.Range(0, vertices.Count).ToArray();
        return mesh;
    }
}
