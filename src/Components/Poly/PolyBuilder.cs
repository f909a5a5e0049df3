using System.Collections.Generic;
using Galbetro.Components.Pooling;
using UnityEngine;

namespace Galbetro.Components.Poly
{
    /// <summary>
    /// Builds a double pyramid mesh over an outline. The outline (BaseVertices) lies in the XZ
    /// plane with one vertex per side; the mesh joins it to an apex above and one below.
    /// </summary>
    public class PolyBuilder : Poolable
    {
        public MeshFilter MeshFilter { get; protected set; }
        public Mesh Mesh { get; protected set; }
        public List<Vector3> Vertices { get; protected set; }
        public List<int> Triangles { get; protected set; }
        public List<Vector3> BaseVertices { get; protected set; }

        private static Vector3 OutlinePoint(int index, int sides, float radius)
        {
            var angle = 2 * Mathf.PI * index / sides;
            return new Vector3(radius * Mathf.Sin(angle), 0, radius * Mathf.Cos(angle));
        }

        public void BuildPolygonPyramid(int sides, float radius, float top, float bottom)
        {
            BaseVertices.Clear();
            for (var i = 0; i < sides; i++)
                BaseVertices.Add(OutlinePoint(i, sides, radius));

            BuildPyramidFromBase(top, bottom);
        }

        /// <summary>
        /// Even vertices sit on the radius and odd ones on radius × ratio.
        /// </summary>
        public void BuildPolygramPyramid(int sides, float radius, float ratio, float top, float bottom)
        {
            BaseVertices.Clear();
            for (var i = 0; i < sides; i++)
                BaseVertices.Add(OutlinePoint(i, sides, i % 2 == 0 ? radius : radius * ratio));

            BuildPyramidFromBase(top, bottom);
        }

        /// <summary>
        /// The ratios repeat around the outline, so a profile of n points appears sides / n times.
        /// </summary>
        public void BuildSteppedPolygramPyramid(int sides, float radius, List<float> ratios, float top, float bottom)
        {
            BaseVertices.Clear();
            for (var i = 0; i < sides; i++)
                BaseVertices.Add(OutlinePoint(i, sides, radius * ratios[i % ratios.Count]));

            BuildPyramidFromBase(top, bottom);
        }

        public void BuildPyramidFromBase(float top, float bottom)
        {
            var count = BaseVertices.Count;

            Vertices.Clear();
            Triangles.Clear();
            Vertices.AddRange(BaseVertices);
            Vertices.Add(top * Vector3.up);
            Vertices.Add(bottom * Vector3.down);

            for (var i = 0; i < count; i++)
            {
                var next = (i + 1) % count;
                Triangles.Add(count);
                Triangles.Add(i);
                Triangles.Add(next);
                Triangles.Add(count + 1);
                Triangles.Add(next);
                Triangles.Add(i);
            }

            Mesh.Clear();
            Mesh.SetVertices(Vertices);
            Mesh.SetTriangles(Triangles, 0);
            Mesh.RecalculateNormals();
            MeshFilter.mesh = Mesh;
        }
    }
}
