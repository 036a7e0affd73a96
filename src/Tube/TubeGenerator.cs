/*
 * Builds an open tube mesh along +Z whose cross-section is a regular polygon, with each polygon
 * side as its own submesh so each lane of faces can take its own material. Every ring-and-side
 * quad is split into two triangles, and each triangle owns its three vertices, none shared. This
 * lets each triangle carry per-corner barycentric weights in uv2 and uv3 and gives flat face
 * normals. GenerateTube creates and names a new mesh; PopulateMesh refills a given mesh in place.
 */
using UnityEngine;

namespace _Project.Code.Gameplay.Tube
{
    public static class TubeGenerator
    {
        /// <summary>
        /// Corner weights, one per triangle vertex. They are split across uv2 (x, y) and uv3 (x)
        /// because these UV channels are set here as two-component vectors.
        /// </summary>
        private static readonly Vector3 BarycentricA = new Vector3(1, 0, 0);
        private static readonly Vector3 BarycentricB = new Vector3(0, 1, 0);
        private static readonly Vector3 BarycentricC = new Vector3(0, 0, 1);

        private const int VerticesPerTriangle = 3;
        private const int TrianglesPerQuad = 2;

        public static Mesh GenerateTube(int sides, float radius, float length, int rings)
        {
            var mesh = new Mesh();
            // The name records the side count, e.g. 8 sides gives "Tube8".
            mesh.name = $"Tube{sides}";
            PopulateMesh(mesh, sides, radius, length, rings);
            return mesh;
        }

        public static void PopulateMesh(Mesh mesh, int sides, float radius, float length, int rings)
        {
            // Clearing first drops the old vertex and submesh data, so a reused mesh can be
            // refilled with a different side or ring count.
            mesh.Clear();

            // Six vertices per quad with no sharing: 8 sides and 5 rings give 8 * 5 * 2 * 3 = 240
            // vertices.
            int vertexCount = sides * rings * TrianglesPerQuad * VerticesPerTriangle;
            var vertices = new Vector3[vertexCount];
            var uvs = new Vector2[vertexCount];
            var uv2s = new Vector2[vertexCount];
            var uv3s = new Vector2[vertexCount];

            // Each side's submesh gets 6 indices per ring, e.g. 30 for 5 rings. faceCounts tracks
            // how far each side's array is filled.
            int indicesPerSide = rings * TrianglesPerQuad * VerticesPerTriangle;
            var faceIndices = new int[sides][];
            for (int side = 0; side < sides; side++)
            {
                faceIndices[side] = new int[indicesPerSide];
            }

            var faceCounts = new int[sides];
            var angles = new float[sides];

            for (int i = 0; i < sides; i++)
            {
                // Angles start on +X and step evenly around the XY plane; 8 sides give steps of
                // PI/4.
                angles[i] = i * Mathf.PI * 2f / sides;
            }

            var uv0 = new Vector2(0, 0);
            var uv1 = new Vector2(1, 0);
            var uv2 = new Vector2(0, 1);
            var uv3 = new Vector2(1, 1);

            // rings must be positive. With length 10 and 5 rings, each ring spans 2 units and z
            // runs from 0 to length.
            float ringHeight = length / rings;

            int vertexIndex = 0;
            for (int ring = 0; ring < rings; ring++)
            {
                float z1 = ring * ringHeight;
                float z2 = (ring + 1) * ringHeight;

                for (int side = 0; side < sides; side++)
                {
                    // Wraps the last side back to angle 0 so the tube closes, e.g. side 7 of 8
                    // pairs with side 0.
                    int nextSide = (side + 1) % sides;
                    float angle1 = angles[side];
                    float angle2 = angles[nextSide];

                    float x1 = Mathf.Cos(angle1) * radius;
                    float y1 = Mathf.Sin(angle1) * radius;
                    float x2 = Mathf.Cos(angle2) * radius;
                    float y2 = Mathf.Sin(angle2) * radius;

                    // vert1 and vert2 lie on the near ring, vert3 and vert4 on the far ring, at
                    // the same two angles.
                    var vert1 = new Vector3(x1, y1, z1);
                    var vert2 = new Vector3(x2, y2, z1);
                    var vert3 = new Vector3(x1, y1, z2);
                    var vert4 = new Vector3(x2, y2, z2);

                    // The triangles are emitted in the orders 1-3-2 and 2-3-4 so both share one
                    // winding. Reversing either order flips that triangle's facing and its
                    // recalculated normal.
                    vertices[vertexIndex] = vert1;
                    vertices[vertexIndex + 1] = vert3;
                    vertices[vertexIndex + 2] = vert2;
                    uvs[vertexIndex] = uv0;
                    uvs[vertexIndex + 1] = uv2;
                    uvs[vertexIndex + 2] = uv1;

                    // A, B and C go to the corners in emission order, so across the triangle's
                    // interior the three weights blend between distinct unit vectors.
                    SetBarycentric(uv2s, uv3s, vertexIndex, BarycentricA);
                    SetBarycentric(uv2s, uv3s, vertexIndex + 1, BarycentricB);
                    SetBarycentric(uv2s, uv3s, vertexIndex + 2, BarycentricC);

                    // Ring r's two triangles land in slots 6r to 6r+5 of their side's index array.
                    int baseIndex = faceCounts[side];
                    faceIndices[side][baseIndex] = vertexIndex;
                    faceIndices[side][baseIndex + 1] = vertexIndex + 1;
                    faceIndices[side][baseIndex + 2] = vertexIndex + 2;
                    faceCounts[side] += VerticesPerTriangle;
                    vertexIndex += VerticesPerTriangle;

                    vertices[vertexIndex] = vert2;
                    vertices[vertexIndex + 1] = vert3;
                    vertices[vertexIndex + 2] = vert4;
                    uvs[vertexIndex] = uv1;
                    uvs[vertexIndex + 1] = uv2;
                    uvs[vertexIndex + 2] = uv3;

                    SetBarycentric(uv2s, uv3s, vertexIndex, BarycentricA);
                    SetBarycentric(uv2s, uv3s, vertexIndex + 1, BarycentricB);
                    SetBarycentric(uv2s, uv3s, vertexIndex + 2, BarycentricC);

                    baseIndex = faceCounts[side];
                    faceIndices[side][baseIndex] = vertexIndex;
                    faceIndices[side][baseIndex + 1] = vertexIndex + 1;
                    faceIndices[side][baseIndex + 2] = vertexIndex + 2;
                    faceCounts[side] += VerticesPerTriangle;
                    vertexIndex += VerticesPerTriangle;
                }
            }

            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.uv2 = uv2s;
            mesh.uv3 = uv3s;
            // subMeshCount must be set before SetTriangles writes to submeshes 0 to sides-1.
            mesh.subMeshCount = sides;

            for (int subMesh = 0; subMesh < sides; subMesh++)
            {
                mesh.SetTriangles(faceIndices[subMesh], subMesh);
            }

            // Because no vertex is shared, each triangle's normal comes out flat. Bounds are
            // recalculated after the vertices change so culling uses the new extent.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }

        private static void SetBarycentric(Vector2[] uv2, Vector2[] uv3, int index, Vector3 barycentric)
        {
            uv2[index] = new Vector2(barycentric.x, barycentric.y);
            // The third weight goes into uv3.x; uv3.y is always 0.
            uv3[index] = new Vector2(barycentric.z, 0);
        }
    }
}
