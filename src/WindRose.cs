/*
 * Builds a red, lit Direct3D mesh from a hard-coded triangle list. The constructor first rescales
 * vertexes3D in place so the shape is centered on the origin and its longest axis spans -1 to 1,
 * then UpDate creates the mesh. Mesh creation computes per-face normals, turns them into
 * per-vertex normals, and may append duplicate vertices and rewrite faces where neighbouring faces
 * meet at a sharp angle. Only after that does it size the mesh, fill the vertex buffer from
 * vertexes3D and the normals, and write faces into the index buffer, so vertexes3D, faces and the
 * normal array must stay index-aligned throughout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Geo3D
{
    public class WindRose
    {
        /// <summary>
        /// Replaced with a new Mesh on every UpDate call.
        /// </summary>
        public Mesh mesh;

        /// <summary>
        /// Triangle soup: each face uses three consecutive entries, so a shared corner is stored
        /// once per face. Rescaled in place by NormalizeCoordinate, and replaced by a longer array
        /// when ComputeNormalsToVertexes adds split vertices.
        /// </summary>
        public Vector3[] vertexes3D = new Vector3[] 
        {
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(-24.99758f, -30.00097f, 0.00000f),
            new Vector3(-79.99855f, -19.99903f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(-9.99952f, -44.99903f, 0.00000f),
            new Vector3(-39.99565f, -59.99710f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(9.99952f, 5.00097f, 0.00000f),
            new Vector3(40.00048f, 19.99903f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(-39.99565f, -59.99710f, 0.00000f),
            new Vector3(-24.99758f, -30.00097f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(9.99952f, -44.99903f, 0.00000f),
            new Vector3(0.00242f, -100.00000f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(0.00242f, -100.00000f, 0.00000f),
            new Vector3(-9.99952f, -44.99903f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(25.00242f, -10.00194f, 0.00000f),
            new Vector3(79.99855f, -19.99903f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(-79.99855f, -19.99903f, 0.00000f),
            new Vector3(-24.99758f, -10.00194f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(-39.99565f, 19.99903f, 0.00000f),
            new Vector3(-9.99952f, 5.00097f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(-24.99758f, -10.00194f, 0.00000f),
            new Vector3(-39.99565f, 19.99903f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(25.00242f, -30.00097f, 0.00000f),
            new Vector3(40.00048f, -59.99710f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(40.00048f, -59.99710f, 0.00000f),
            new Vector3(9.99952f, -44.99903f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(40.00048f, 19.99903f, 0.00000f),
            new Vector3(25.00242f, -10.00194f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(79.99855f, -19.99903f, 0.00000f),
            new Vector3(25.00242f, -30.00097f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(79.99855f, -19.99903f, 0.00000f),
            new Vector3(25.00242f, -30.00097f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(-9.99952f, -44.99903f, 0.00000f),
            new Vector3(-39.99565f, -59.99710f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(25.00242f, -30.00097f, 0.00000f),
            new Vector3(40.00048f, -59.99710f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(40.00048f, -59.99710f, 0.00000f),
            new Vector3(9.99952f, -44.99903f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(-79.99855f, -19.99903f, 0.00000f),
            new Vector3(-24.99758f, -10.00194f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(-39.99565f, -59.99710f, 0.00000f),
            new Vector3(-24.99758f, -30.00097f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(-39.99565f, 19.99903f, 0.00000f),
            new Vector3(-9.99952f, 5.00097f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(9.99952f, 5.00097f, 0.00000f),
            new Vector3(40.00048f, 19.99903f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(25.00242f, -10.00194f, 0.00000f),
            new Vector3(79.99855f, -19.99903f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(40.00048f, 19.99903f, 0.00000f),
            new Vector3(25.00242f, -10.00194f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(-24.99758f, -10.00194f, 0.00000f),
            new Vector3(-39.99565f, 19.99903f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(9.99952f, -44.99903f, 0.00000f),
            new Vector3(0.00242f, -100.00000f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(0.00242f, -100.00000f, 0.00000f),
            new Vector3(-9.99952f, -44.99903f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(-24.99758f, -30.00097f, 0.00000f),
            new Vector3(-79.99855f, -19.99903f, 0.00000f),
            new Vector3(0.00242f, 100.00000f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(9.99952f, 5.00097f, 0.00000f),
            new Vector3(0.00242f, 100.00000f, 0.00000f),
            new Vector3(-9.99952f, 5.00097f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, -3.99981f),
            new Vector3(0.00242f, 100.00000f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f),
            new Vector3(9.99952f, 5.00097f, 0.00000f),
            new Vector3(0.00242f, 100.00000f, 0.00000f),
            new Vector3(-9.99952f, 5.00097f, 0.00000f),
            new Vector3(0.00242f, -19.99903f, 3.99981f)
        };

        /// <summary>
        /// Each face indexes three consecutive vertexes3D entries, 0 through 95, and no index is
        /// used twice; ComputeNormalsToVertexes may rewrite these indices and SetFacesData replaces
        /// the array with a copy.
        /// </summary>
        public Face[] faces = new Face[] 
        {
            new Face(0, 1, 2),
            new Face(3, 4, 5), 
            new Face(6, 7, 8),
            new Face(9, 10, 11),
            new Face(12, 13, 14),
            new Face(15, 16, 17),
            new Face(18, 19, 20),
            new Face(21, 22, 23),
            new Face(24, 25, 26),
            new Face(27, 28, 29),
            
            new Face(30, 31, 32),
            new Face(33, 34, 35), 
            new Face(36, 37, 38),
            new Face(39, 40, 41),
            new Face(42, 43, 44),
            new Face(45, 46, 47),
            new Face(48, 49, 50),
            new Face(51, 52, 53),
            new Face(54, 55, 56),
            new Face(57, 58, 59),
            
            new Face(60, 61, 62),
            new Face(63, 64, 65), 
            new Face(66, 67, 68),
            new Face(69, 70, 71),
            new Face(72, 73, 74),
            new Face(75, 76, 77),
            new Face(78, 79, 80),
            new Face(81, 82, 83),
            new Face(84, 85, 86),
            new Face(87, 88, 89),
            
            new Face(90, 91, 92),
            new Face(93, 94, 95)
        };

        /// <summary>
        /// Normalization must run before UpDate because mesh positions are copied from vertexes3D
        /// while the mesh is prepared.
        /// </summary>
        public WindRose(Microsoft.DirectX.Direct3D.Device device)
        {
            NormalizeCoordinate(1.0f, -1.0f);
            UpDate(device);
        }

        /// <summary>
        /// Reuses the current vertexes3D and faces, including any vertices appended and indices
        /// rewritten by an earlier call.
        /// </summary>
        public void UpDate(Microsoft.DirectX.Direct3D.Device device)
        {
            PrepareMesh(device);
        }

        /// <summary>
        /// Maps the shape into a box centered on the origin whose largest half-extent is scaled to
        /// the _MIN.._MAX range, keeping proportions. With this data the bounding box is X
        /// ±79.99855, Y ±100, Z ±3.99981, so Y wins and every coordinate ends up divided by 100: Y
        /// spans -1 to 1, X about ±0.8 and Z about ±0.04.
        /// </summary>
        private void NormalizeCoordinate(float _MAX, float _MIN)
        {
            // Starting each max at float.MinValue and each min at float.MaxValue lets the first
            // vertex set all six bounds.
            float _XMax = float.MinValue;
            float _XMin = float.MaxValue;
            float _YMax = float.MinValue;
            float _YMin = float.MaxValue;
            float _ZMax = float.MinValue;
            float _ZMin = float.MaxValue;

            for (int i = 0; i < vertexes3D.Length; i++)
            {
                if (vertexes3D[i].X > _XMax)
                {
                    _XMax = vertexes3D[i].X;
                }
                if (vertexes3D[i].Y > _YMax)
                {
                    _YMax = vertexes3D[i].Y;
                }
                if (vertexes3D[i].Z > _ZMax)
                {
                    _ZMax = vertexes3D[i].Z;
                }

                if (vertexes3D[i].X < _XMin)
                {
                    _XMin = vertexes3D[i].X;
                }
                if (vertexes3D[i].Y < _YMin)
                {
                    _YMin = vertexes3D[i].Y;
                }
                if (vertexes3D[i].Z < _ZMin)
                {
                    _ZMin = vertexes3D[i].Z;
                }
            }

            // A flat axis would give a zero range and a division by zero in the final mapping, so
            // it is widened by 0.001 on each side.
            if (_XMax == _XMin)
            {
                _XMax += 0.001f;
                _XMin -= 0.001f;
            }
            if (_YMax == _YMin)
            {
                _YMax += 0.001f;
                _YMin -= 0.001f;
            }
            if (_ZMax == _ZMin)
            {
                _ZMax += 0.001f;
                _ZMin -= 0.001f;
            }

            // Despite the name, these are half-extents of the bounding box, not centroid
            // coordinates.
            float _XCentroid = (_XMax - _XMin) / 2;
            float _YCentroid = (_YMax - _YMin) / 2;
            float _ZCentroid = (_ZMax - _ZMin) / 2;

            //centroide em 0
            for (int i = 0; i < vertexes3D.Length; i++)
            {
                // Adding half-extent minus max equals subtracting (max+min)/2, which moves the box
                // center to the origin; for X from -20 to 60 the shift is 40 - 60 = -20, giving
                // -40 to 40.
                vertexes3D[i] = new Vector3(vertexes3D[i].X + (_XCentroid - (_XMax)),
                                            vertexes3D[i].Y + (_YCentroid - (_YMax)),
                                            vertexes3D[i].Z + (_ZCentroid - (_ZMax)));
            }
            // After centering, the bounds are exactly plus and minus the half-extent.
            _XMin = -_XCentroid;
            _XMax = _XCentroid;
            _YMin = -_YCentroid;
            _YMax = _YCentroid;
            _ZMin = -_ZCentroid;
            _ZMax = _ZCentroid;

            // By default X takes the full _MIN.._MAX range and Y and Z get the same scale factor,
            // so their target ranges shrink in proportion to their half-extents relative to X.
            float _XCentroid_Ext = _MAX;
            float _XCentroid_Int = _MIN;
            float _YCentroid_Ext = _MAX * _YMax / _XMax;
            // Both bounds are negative after centering, so the sign of _MIN is kept; with _YMin
            // -40 and _XMin -80 this gives -1 * -40 / -80 = -0.5.
            float _YCentroid_Int = _MIN * _YMin / _XMin;
            float _ZCentroid_Ext = _MAX * _ZMax / _XMax;
            float _ZCentroid_Int = _MIN * _ZMin / _XMin;

            // Only a strictly largest Y or Z half-extent takes the full range; on a tie X keeps
            // it, and the Z test cannot also pass when the Y test did.
            if (_YCentroid > _XCentroid && _YCentroid > _ZCentroid)
            {
                _XCentroid_Ext = (_MAX * _XMax) / _YMax;
                _XCentroid_Int = (_MIN * _XMin) / _YMin;
                _YCentroid_Ext = _MAX;
                _YCentroid_Int = _MIN;
                _ZCentroid_Ext = (_MAX * _ZMax) / _YMax;
                _ZCentroid_Int = (_MIN * _ZMin) / _YMin;
            }
            if (_ZCentroid > _XCentroid && _ZCentroid > _YCentroid)
            {
                _XCentroid_Ext = (_MAX * _XMax) / _ZMax;
                _XCentroid_Int = (_MIN * _XMin) / _ZMin;
                _YCentroid_Ext = (_MAX * _YMax) / _ZMax;
                _YCentroid_Int = (_MIN * _YMin) / _ZMin;
                _ZCentroid_Ext = _MAX;
                _ZCentroid_Int = _MIN;
            }

            // Linear remap of each axis from its centered bounds onto the chosen target range; a
            // vertex at an axis minimum lands on the _Int value and one at the maximum on _Ext.
            for (int i = 0; i < vertexes3D.Length; i++)
            {
                vertexes3D[i] = new Vector3(((vertexes3D[i].X - (_XMin)) / (_XMax - _XMin)) * (_XCentroid_Ext - _XCentroid_Int) + _XCentroid_Int,
                                            ((vertexes3D[i].Y - (_YMin)) / (_YMax - _YMin)) * (_YCentroid_Ext - _YCentroid_Int) + _YCentroid_Int,
                                            ((vertexes3D[i].Z - (_ZMin)) / (_ZMax - _ZMin)) * (_ZCentroid_Ext - _ZCentroid_Int) + _ZCentroid_Int);
            }
        }

        /// <summary>
        /// The order is required: ComputeNormals can append vertices to vertexes3D and rewrite
        /// faces, and the mesh is sized only afterwards from their new lengths.
        /// </summary>
        private void PrepareMesh(Device device)
        {
            // The 30.0 threshold is compared directly with GeoUTIL.ComputeAngle results, so it
            // must be in that method's angle unit.
            Vector3[] normalsToVertexes = ComputeNormals(vertexes3D, faces, 30.0);

            // Use32Bit gives 32-bit indices, matching the int array written in SetFacesData;
            // vertex count comes from vertexes3D after any splitting.
            mesh = new Mesh(faces.Length, vertexes3D.Length, MeshFlags.Managed |
                                                             MeshFlags.Use32Bit,
                                                             CustomVertex.PositionNormalColored.Format, device);

            // Fills the vertex buffer; the normal array must hold one entry per vertex in the same
            // order as vertexes3D.
            PrepareMesh(device, normalsToVertexes);

            // Writes the possibly rewritten faces into the index buffer.
            SetFacesData(faces);
        }

        /// <summary>
        /// Two passes: unnormalized face normals first, then per-vertex normals, which also rewrite
        /// indices and grow vertexes3D as side effects.
        /// </summary>
        private Vector3[] ComputeNormals(Vector3[] vertices3D, Face[] indices, double creaseAngle)
        {
            Vector3[] normalsToFaces;
            Vector3[] normalsToVertexes;

            normalsToFaces = ComputeNormalsToFace(vertices3D, indices);
            normalsToVertexes = ComputeNormalsToVertexes(vertices3D, indices, normalsToFaces, creaseAngle);
            return normalsToVertexes;
        }

        /// <summary>
        /// Returns one normal per face in face order, computed as (A - C) x (B - C); it is not
        /// normalized, so its length is twice the triangle area and larger faces weigh more when
        /// summed later.
        /// </summary>
        private Vector3[] ComputeNormalsToFace(Vector3[] vertices3D, Face[] indices)
        {
            List<Vector3> normalsToFaces = new List<Vector3>();

            for (int n = 0; n < indices.Length; ++n)
            {
                Vector3 A = new Vector3
                (
                    vertices3D[indices[n].a].X,
                    vertices3D[indices[n].a].Y,
                    vertices3D[indices[n].a].Z
                );

                Vector3 B = new Vector3
                (
                    vertices3D[indices[n].b].X,
                    vertices3D[indices[n].b].Y,
                    vertices3D[indices[n].b].Z
                );
                Vector3 C = new Vector3
                (
                    vertices3D[indices[n].c].X,
                    vertices3D[indices[n].c].Y,
                    vertices3D[indices[n].c].Z
                );
                // The instance Subtract changes A and B in place, so both become edge vectors from
                // corner C.
                A.Subtract(C);
                B.Subtract(C);

                // A triangle with collinear corners gives a zero vector here.
                normalsToFaces.Add(Vector3.Cross(A, B));
            }

            return normalsToFaces.ToArray();
        }

        /// <summary>
        /// Builds one normal per vertex by summing the face normals around it, but a face whose
        /// normal is at or above creaseAngle from the running sum gets its own copy of the vertex
        /// and keeps its own normal, giving a hard edge. The returned array holds one normal per
        /// original vertex, then one per appended copy, matching the new vertexes3D order.
        /// </summary>
        private Vector3[] ComputeNormalsToVertexes(Vector3[] vertices3D, Face[] indices, Vector3[] normalsToFaces, double creaseAngle)
        {
            List<Vector3> normalsToVertexes = new List<Vector3>();

            // For each vertex, the faces that reference it, in face order.
            List<int>[] facesPerVertices = new List<int>[vertices3D.Length];

            for (int i = 0; i < vertices3D.Length; i++)
            {
                facesPerVertices[i] = new List<int>();
            }

            for (int i = 0; i < indices.Length; i++)
            {
                facesPerVertices[indices[i].a].Add(i);
                facesPerVertices[indices[i].b].Add(i);
                facesPerVertices[indices[i].c].Add(i);
            }

            //Adição de Pontos para associar diferentes normais com um vértice
            List<Vector3> newVertices = new List<Vector3>();
            // newVertices and newNormals grow together, and numberOfVertices is the index the next
            // copy will get, starting right after the original vertices.
            List<Vector3> newNormals = new List<Vector3>();
            int numberOfVertices = vertices3D.Length;

            for (int i = 0; i < vertices3D.Length; i++)
            {
                // A vertex no face uses still gets a normal, zero, so the normal array stays
                // aligned with vertexes3D.
                if (facesPerVertices[i].Count == 0)
                {
                    //CUIDADO: caso não ajustado corretamente, normal nula causará sombreamento incorreto
                    normalsToVertexes.Add(new Vector3(0, 0, 0));
                }
                else
                {
                    Vector3 normal = new Vector3();
                    // The first face in the list seeds the sum and is never split off.
                    int index = facesPerVertices[i][0];
                    normal = normalsToFaces[index];
                    Vector3 averageNormal = new Vector3(normal.X, normal.Y, normal.Z);

                    for (int n = 1; n < facesPerVertices[i].Count; n++)
                    {
                        index = facesPerVertices[i][n];
                        // The angle is measured against the running sum, not the first face alone,
                        // so which later faces split depends on face order.
                        double angle = GeoUTIL.ComputeAngle(averageNormal, normalsToFaces[index]);

                        // A NaN angle counts as zero, so that face is merged rather than split.
                        if (Double.IsNaN(angle))
                        {
                            angle = 0.00;
                        }

                        if (angle < creaseAngle)
                        {
                            // Summing unnormalized face normals weights each face by its area
                            // before the single Normalize below.
                            averageNormal = averageNormal + normalsToFaces[index];
                        }
                        else
                        {
                            // Every corner of this face that points at vertex i is redirected to
                            // the new copy; this changes the caller's faces array.
                            if (indices[index].a == i)
                            {
                                indices[index].a = numberOfVertices;
                            }
                            if (indices[index].b == i)
                            {
                                indices[index].b = numberOfVertices;

                            }
                            if (indices[index].c == i)
                            {
                                indices[index].c = numberOfVertices;

                            }

                            // The copy keeps this face's own normal, so the edge stays sharp on
                            // this face; each split face gets its own copy even when several split
                            // faces are coplanar.
                            newNormals.Add(new Vector3(normalsToFaces[index].X,
                                                    normalsToFaces[index].Y,
                                                    normalsToFaces[index].Z));
                            newVertices.Add(new Vector3(vertices3D[i].X, vertices3D[i].Y, vertices3D[i].Z));
                            numberOfVertices++;
                        }
                    }
                    // With this data every vertex belongs to exactly one face, so nothing splits
                    // and each vertex simply takes its face's normal, giving flat shading.
                    averageNormal.Normalize();
                    normalsToVertexes.Add(new Vector3(averageNormal.X, averageNormal.Y, averageNormal.Z));
                }
            }

            //Novos pontos foram adicionados ao array
            vertexes3D = new Vector3[vertices3D.Length + newVertices.Count];
            // vertices3D still refers to the old array, so the originals are copied first and the
            // copies appended after them, at the indices the faces were redirected to.
            for (int i = 0; i < vertices3D.Length; i++)
            {
                vertexes3D[i] = vertices3D[i];
            }
            for (int i = 0; i < newVertices.Count; i++)
            {
                vertexes3D[vertices3D.Length + i] = newVertices[i];
                Vector3 newNormal = newNormals[i];
                newNormal.Normalize();
                normalsToVertexes.Add(newNormal);
            }
            return normalsToVertexes.ToArray();
        }

        /// <summary>
        /// Copies positions, normals and a single color into the mesh vertex buffer, one entry per
        /// vertex the mesh was created with.
        /// </summary>
        private void PrepareMesh(Device device, Vector3[] normalsToVertexes)
        {
            VertexBuffer vertexBuffer = mesh.VertexBuffer;
            // The whole buffer, mesh.NumberVertices elements from offset 0, is locked; the writes
            // below are committed by the Unlock call.
            CustomVertex.PositionNormalColored[] vertices = (CustomVertex.PositionNormalColored[])vertexBuffer.Lock(0, typeof(CustomVertex.PositionNormalColored), 0,
                                                                                                                    mesh.NumberVertices);

            // Three-argument FromArgb gives opaque pure red; every vertex gets the same color, so
            // shading differences come only from the normals.
            Color color = Color.FromArgb(255, 0, 0);

            for (int v = 0; v < vertices.Length; v++)
            {
                vertices[v].Position = new Vector3(vertexes3D[v].X,
                                                vertexes3D[v].Y,
                                                vertexes3D[v].Z);
                vertices[v].Normal = new Vector3(normalsToVertexes[v].X,
                                                normalsToVertexes[v].Y,
                                                normalsToVertexes[v].Z);
                vertices[v].Color = color.ToArgb();
            }

            vertexBuffer.Unlock();
        }

        /// <summary>
        /// Flattens faces into three indices per face in a, b, c order and replaces faces with a
        /// copy of the given array.
        /// </summary>
        private void SetFacesData(Face[] indices)
        {
            faces = new Face[indices.Length];
            // For 32 faces this is 96 ints; face i occupies slots 3i to 3i+2.
            int[] inds = new int[indices.Length * 3];
            for (int i = 0; i < indices.Length; i++)
            {
                inds[i * 3] = indices[i].a;
                inds[i * 3 + 1] = indices[i].b;
                inds[i * 3 + 2] = indices[i].c;

                faces[i] = indices[i];
            }

            // The int array matches the 32-bit index format chosen when the mesh was created.
            mesh.SetIndexBufferData(inds, Microsoft.DirectX.Direct3D.LockFlags.None);
        }
    }
}
