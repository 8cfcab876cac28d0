using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship
{
    /// <summary>
    /// For each vertex of a mesh, the triangles (indices into the triangle list, i.e. the first
    /// corner is at tri * 3) that use it.
    /// </summary>
    public class VertTriList
    {
        private int[][] list;

        public int[] this[int index]
        {
            get { return list[index]; }
        }

        public VertTriList(Mesh mesh)
        {
            Init(mesh.triangles, mesh.vertices.Length);
        }

        public VertTriList(int[] tri, int numVerts)
        {
            Init(tri, numVerts);
        }

        private void Init(int[] tri, int numVerts)
        {
            if (tri == null)
            {
                tri = new int[0];
            }

            int[] counts = new int[numVerts];
            for (int i = 0; i < tri.Length; i++)
            {
                counts[tri[i]]++;
            }

            list = new int[numVerts][];
            for (int i = 0; i < counts.Length; i++)
            {
                list[i] = new int[counts[i]];
            }

            for (int i = 0; i < tri.Length; i++)
            {
                int vert = tri[i];
                list[vert][--counts[vert]] = i / 3;
            }
        }
    }
}
