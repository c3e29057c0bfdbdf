using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Geo3D
{
    /// <summary>
    /// Object types kept in Object3D.type.
    /// </summary>
    public static class OBJ_TYPE
    {
        public const int BUILDING = 1; // 3D block
        public const int FAULT = 2; // fault surface
    }

    /// <summary>
    /// One imported surface. vertexes3D stay in model units; the mesh holds the same vertices
    /// normalized into the scene, one mesh vertex for each of vertexes3D.
    /// </summary>
    public class Object3D
    {
        public string name;
        public int type;
        public Color color;
        public bool visible = true;
        public Vector3[] vertexes3D;
        public Mesh mesh;

        /// <summary>
        /// Builds a 32-bit index mesh in the object's colour, three indices a face. Each vertex
        /// normal is the sum of the normals of the faces around it.
        /// </summary>
        public void PrepareMesh(Device device, Vector3[] vertexes, Face[] faces)
        {
            vertexes3D = vertexes;
            mesh = new Mesh(faces.Length, vertexes.Length, MeshFlags.Managed | MeshFlags.Use32Bit, CustomVertex.PositionNormalColored.Format, device);

            Vector3[] normals = new Vector3[vertexes.Length];
            uint[] indices = (uint[])mesh.LockIndexBuffer(typeof(uint), LockFlags.None, 3 * faces.Length);
            for (int i = 0; i < faces.Length; i++)
            {
                Vector3 normal = Vector3.Cross(vertexes[faces[i].a] - vertexes[faces[i].c], vertexes[faces[i].b] - vertexes[faces[i].c]);
                normals[faces[i].a] += normal;
                normals[faces[i].b] += normal;
                normals[faces[i].c] += normal;

                indices[i * 3] = (uint)faces[i].a;
                indices[i * 3 + 1] = (uint)faces[i].b;
                indices[i * 3 + 2] = (uint)faces[i].c;
            }
            mesh.UnlockIndexBuffer();

            CustomVertex.PositionNormalColored[] vertices = (CustomVertex.PositionNormalColored[])mesh.LockVertexBuffer(typeof(CustomVertex.PositionNormalColored), LockFlags.None, vertexes.Length);
            for (int v = 0; v < vertices.Length; v++)
            {
                vertices[v].Position = vertexes[v];
                vertices[v].Normal = Vector3.Normalize(normals[v]);
                vertices[v].Color = color.ToArgb();
            }
            mesh.UnlockVertexBuffer();
        }

        /// <summary>
        /// Writes vertexes3D into the mesh, mapped as Scene3D maps a cross-section point: max goes
        /// to nmax and max - 2 * center to nmin.
        /// </summary>
        public void NormalizeMeshCoordinates(Vector3 center, Vector3 max, Vector3 nmax, Vector3 nmin)
        {
            CustomVertex.PositionNormalColored[] vertices = (CustomVertex.PositionNormalColored[])mesh.LockVertexBuffer(typeof(CustomVertex.PositionNormalColored), LockFlags.None, mesh.NumberVertices);
            for (int v = 0; v < vertices.Length; v++)
            {
                Vector3 p = vertexes3D[v];
                vertices[v].Position = new Vector3(nmin.X + ((p.X - max.X) / (2.0f * center.X) + 1) * (nmax.X - nmin.X),
                                                   nmin.Y + ((p.Y - max.Y) / (2.0f * center.Y) + 1) * (nmax.Y - nmin.Y),
                                                   nmin.Z + ((p.Z - max.Z) / (2.0f * center.Z) + 1) * (nmax.Z - nmin.Z));
            }
            mesh.UnlockVertexBuffer();
        }
    }
}
