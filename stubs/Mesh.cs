// Stands in for Managed DirectX (Microsoft.DirectX.Direct3D meshes and vertices), which cannot be
// had here. The buffers keep what is written through a lock, and Intersect and TextFromFont do
// their real work; DrawSubset draws nothing.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
    public static class CustomVertex
    {
        public struct PositionColored
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
            public float X, Y, Z;
            public int Color;

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }
        }

        public struct PositionTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;
            public float X, Y, Z;
            public float Tu, Tv;

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }
        }

        public struct PositionNormalColored
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;
            public float X, Y, Z;
            public float Nx, Ny, Nz;
            public int Color;

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }

            public Vector3 Normal
            {
                get { return new Vector3(Nx, Ny, Nz); }
                set { Nx = value.X; Ny = value.Y; Nz = value.Z; }
            }
        }

        public struct PositionNormalTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
            public float X, Y, Z;
            public float Nx, Ny, Nz;
            public float Tu, Tv;

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }

            public Vector3 Normal
            {
                get { return new Vector3(Nx, Ny, Nz); }
                set { Nx = value.X; Ny = value.Y; Nz = value.Z; }
            }
        }
    }

    public struct IntersectInformation
    {
        public float Dist;
    }

    public struct GlyphMetricsFloat
    {
        public float BlackBoxY;
        public float CellIncX;
        public float CellIncY;
    }

    /// <summary>
    /// The vertex buffer of a mesh: a lock hands out the mesh's own vertex array.
    /// </summary>
    public class VertexBuffer
    {
        private readonly Mesh mesh;

        internal VertexBuffer(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public Array Lock(int offsetToLock, Type typeVertex, LockFlags flags, params int[] ranks)
        {
            return mesh.LockVertexBuffer(typeVertex, flags, ranks);
        }

        public void Unlock()
        {
        }
    }

    public class Mesh : IDisposable
    {
        private readonly int numberFaces;
        private readonly int numberVertices;
        private Array vertices;
        private readonly uint[] indices;

        public Mesh(int numFaces, int numVertices, MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            numberFaces = numFaces;
            numberVertices = numVertices;
            indices = new uint[numFaces * 3];
        }

        public int NumberFaces
        {
            get { return numberFaces; }
        }

        public int NumberVertices
        {
            get { return numberVertices; }
        }

        public VertexBuffer VertexBuffer
        {
            get { return new VertexBuffer(this); }
        }

        public Array LockVertexBuffer(Type typeVertex, LockFlags flags, params int[] ranks)
        {
            // The ranks are ignored: the array always has NumberVertices elements, where the
            // library sizes it from them. Locking with another vertex type replaces the array,
            // dropping what was written before.
            if (vertices == null || vertices.GetType().GetElementType() != typeVertex)
                vertices = Array.CreateInstance(typeVertex, numberVertices);
            return vertices;
        }

        public void UnlockVertexBuffer()
        {
        }

        /// <summary>
        /// The index type is ignored, so a uint array comes back even when 16-bit indices are asked
        /// for, unlike the library, which returns an array of the requested type.
        /// </summary>
        public Array LockIndexBuffer(Type typeIndex, LockFlags flags, params int[] ranks)
        {
            return indices;
        }

        public void UnlockIndexBuffer()
        {
        }

        public void SetIndexBufferData(object data, LockFlags flags)
        {
            Array source = (Array)data;
            for (int i = 0; i < source.Length; i++)
                indices[i] = Convert.ToUInt32(source.GetValue(i));
        }

        /// <summary>
        /// Every crossing of the ray with the mesh's triangles, front or back face.
        /// </summary>
        public bool Intersect(Vector3 rayPos, Vector3 rayDir, out IntersectInformation[] allHits)
        {
            List<IntersectInformation> hits = new List<IntersectInformation>();
            // Only a vertex array locked as PositionNormalColored is searched; after any other
            // vertex type, or before any lock, no hit is found, whereas the library tests any mesh
            // with positions.
            CustomVertex.PositionNormalColored[] v = vertices as CustomVertex.PositionNormalColored[];

            for (int f = 0; v != null && f < numberFaces; f++)
            {
                Vector3 p0 = v[indices[3 * f]].Position;
                Vector3 edge1 = v[indices[3 * f + 1]].Position - p0;
                Vector3 edge2 = v[indices[3 * f + 2]].Position - p0;
                Vector3 p = Vector3.Cross(rayDir, edge2);
                float det = Vector3.Dot(edge1, p);
                if (det == 0)
                    continue;

                Vector3 t = rayPos - p0;
                float u = Vector3.Dot(t, p) / det;
                Vector3 q = Vector3.Cross(t, edge1);
                float w = Vector3.Dot(rayDir, q) / det;
                float dist = Vector3.Dot(edge2, q) / det;
                if (u < 0 || w < 0 || u + w > 1 || dist < 0)
                    continue;

                IntersectInformation hit = new IntersectInformation();
                hit.Dist = dist;
                hits.Add(hit);
            }

            allHits = hits.ToArray();
            return allHits.Length > 0;
        }

        public void DrawSubset(int attributeId)
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The text's mesh is left empty; the glyph metrics are measured from the font, one em
        /// being one unit.
        /// </summary>
        public static Mesh TextFromFont(Device device, System.Drawing.Font font, string text, float deviation, float extrusion, out GlyphMetricsFloat[] glyphMetrics)
        {
            // Of the metrics only CellIncX and BlackBoxY are set, CellIncY staying 0, where the
            // library fills every field.
            glyphMetrics = new GlyphMetricsFloat[text.Length];
            float em = font.FontFamily.GetEmHeight(font.Style);
            float ascent = font.FontFamily.GetCellAscent(font.Style) / em;

            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.PageUnit = GraphicsUnit.Point;
                for (int i = 0; i < text.Length; i++)
                {
                    SizeF size = graphics.MeasureString(text[i].ToString(), font, PointF.Empty, StringFormat.GenericTypographic);
                    glyphMetrics[i].CellIncX = size.Width / font.SizeInPoints;
                    glyphMetrics[i].BlackBoxY = ascent;
                }
            }

            return new Mesh(0, 0, MeshFlags.Managed, VertexFormats.Position | VertexFormats.Normal, device);
        }

        public static Mesh TextFromFont(Device device, System.Drawing.Font font, string text, float deviation, float extrusion)
        {
            GlyphMetricsFloat[] glyphMetrics;
            return TextFromFont(device, font, text, deviation, extrusion, out glyphMetrics);
        }
    }
}
