/*
 * Builds and draws a horizontal slice through a 3D scene at height Zdef. PrepareCrossSection cuts
 * each visible object mesh down to its part below the plane. It then scans the plane row by row
 * with rays along -X to find where building and fault meshes are crossed, and draws those
 * crossings as coloured rectangles and red lines into a square offscreen target. The captured
 * image goes through ExtBitmap.KirschFilter and becomes renderTexture, which
 * RenderHorizontalCrossSection maps onto a quad at Zdef after drawing the cut meshes.
 * PrepareCrossSection fills the fields the other public methods read, so it must run before
 * ActualizeCrossSection, RenderHorizontalCrossSection or ClearCrossSection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Geo3D
{
    public class HorizontalCrossSection
    {
        /// <summary>
        /// Slice image after filtering, with the fault layer added when faults exist; it is the
        /// source of renderTexture and only PrepareCrossSection redraws it.
        /// </summary>
        public Bitmap bitmapHorizontalCrossSection;
        /// <summary>
        /// GPU texture made from bitmapHorizontalCrossSection and mapped onto sectionSurface; null
        /// until the first PrepareCrossSection.
        /// </summary>
        public Texture renderTexture;

        /// <summary>
        /// One entry per scene object, index-aligned with scene3D.objects3D; null for hidden
        /// objects and for objects with no triangle reaching below the plane.
        /// </summary>
        private Mesh[] meshCrossSection;
        /// <summary>
        /// Building spans: one coloured two-triangle rectangle per matched pair of crossings in a
        /// scan row, drawn by RenderToSurface with type 1.
        /// </summary>
        private List<CustomVertex.PositionColored[]> crossSectionForObjects;
        /// <summary>
        /// For each visible fault, its one-line segments joining crossings from row to row; not
        /// assigned when no visible fault is found.
        /// </summary>
        private List<List<CustomVertex.PositionColored[]>> crossSectionForFaults;
        /// <summary>
        /// Six vertices (two triangles) of the quad at the slice height covering the scene's X and
        /// Y range.
        /// </summary>
        private CustomVertex.PositionNormalTextured[] sectionSurface;

        /// <summary>
        /// The steps run in a fixed order: the building image must exist before the fault pass,
        /// because the fault lines are added onto bitmapHorizontalCrossSection, and the texture is
        /// made last from the finished bitmap. surfaceSize sets both sides of the offscreen target,
        /// so the image is square in pixels whatever the scene's X/Y aspect.
        /// </summary>
        public void PrepareCrossSection(Device device, Scene3D scene3D, float Zdef, int surfaceSize, BackgroundWorker bW)
        {
            int hauteurTab = surfaceSize;
            int largeurTab = surfaceSize;

            float min_Y = scene3D.nmin.Y;
            float max_Y = scene3D.nmax.Y;
            sectionSurface = new CustomVertex.PositionNormalTextured[6];
            // Tv = 0 at max_Y and Tu = 0 at nmin.X match the offscreen render, where Y points up
            // and X to the right, so the image lands on the quad unflipped.
            sectionSurface[0].Position = new Vector3(scene3D.nmin.X, max_Y, Zdef);
            sectionSurface[0].Tu = 0f;
            sectionSurface[0].Tv = 0f;
            Vector3 v00 = new Vector3(scene3D.nmin.X, max_Y, Zdef);
            Vector3 v01 = new Vector3(scene3D.nmax.X, min_Y, Zdef);
            Vector3 v02 = new Vector3(scene3D.nmin.X, min_Y, Zdef);
            // After subtracting, for a scene 2 wide and 3 deep, the edges are (0,3,0) and (2,0,0);
            // their cross product (0,0,-6) normalizes to (0,0,-1), so the normal points toward -Z
            // whenever nmax exceeds nmin.
            v00.Subtract(v02);
            v01.Subtract(v02);
            // The normal is the cross product of two edges of the slice quad, so it lies along Z,
            // and the same normal is given to all six vertices.
            Vector3 norm = Vector3.Cross(v00, v01);
            sectionSurface[0].Normal = Vector3.Normalize(norm);

            // Triangles (0,1,2) and (3,4,5) share the diagonal from (nmax.X, max_Y) to (nmin.X,
            // min_Y) and are drawn as a two-primitive triangle list.
            sectionSurface[1].Position = new Vector3(scene3D.nmax.X, max_Y, Zdef);
            sectionSurface[1].Tu = 1f;
            sectionSurface[1].Tv = 0f;
            sectionSurface[1].Normal = Vector3.Normalize(norm);

            sectionSurface[2].Position = new Vector3(scene3D.nmin.X, min_Y, Zdef);
            sectionSurface[2].Tu = 0f;
            sectionSurface[2].Tv = 1f;
            sectionSurface[2].Normal = Vector3.Normalize(norm);

            sectionSurface[3].Position = new Vector3(scene3D.nmax.X, max_Y, Zdef);
            sectionSurface[3].Tu = 1f;
            sectionSurface[3].Tv = 0f;
            sectionSurface[3].Normal = Vector3.Normalize(norm);

            sectionSurface[4].Position = new Vector3(scene3D.nmax.X, min_Y, Zdef);
            sectionSurface[4].Tu = 1f;
            sectionSurface[4].Tv = 1f;
            sectionSurface[4].Normal = Vector3.Normalize(norm);

            sectionSurface[5].Position = new Vector3(scene3D.nmin.X, min_Y, Zdef);
            sectionSurface[5].Tu = 0f;
            sectionSurface[5].Tv = 1f;
            sectionSurface[5].Normal = Vector3.Normalize(norm);

            /// prepare the progressive bar :

            int progress = 0;

            /// prepare the objects section : 

            CutVisibleObjects(device, scene3D, Zdef, bW, ref progress);

            /// render the section surface : 

            RenderToSurface renderTarget = new RenderToSurface(device, hauteurTab, largeurTab,
                                                 Format.A8R8G8B8, true,
                                                 DepthFormat.D24X8);

            // The texture has the same size and A8R8G8B8 format as the RenderToSurface helper, so
            // its top level can serve as the render target, and the alpha channel keeps the
            // transparent clear colour.
            Texture t = new Texture(device, hauteurTab, largeurTab,
                                            1, 0,
                                            Format.A8R8G8B8, Pool.Default);
            // Level 0 is the only level, since the texture was created with one mip level.
            Surface renderSurface = t.GetSurfaceLevel(0);

            // Fills crossSectionForObjects, which the type 1 render below draws.
            PrepareCrossSectionSurface(device, scene3D, Zdef, bW, ref progress);

            RenderToSurface(device, scene3D, renderTarget, renderSurface, 1);

            // The render target is read back by encoding it as PNG in memory and decoding that
            // stream into a GDI+ Bitmap.
            GraphicsStream image = SurfaceLoader.SaveToStream(ImageFileFormat.Png, renderSurface);
            Bitmap bitmap = (Bitmap)Image.FromStream(image);

            // The filtered copy becomes the stored image, so the unfiltered bitmap and its stream
            // can be disposed right away.
            bitmapHorizontalCrossSection = ExtBitmap.KirschFilter(bitmap, 0, false);
            bitmap.Dispose();
            image.Dispose();

            // Returns 1 when at least one visible fault was sampled and -1 otherwise; only with 1
            // is there fault geometry to draw.
            int result = PrepareCrossSectionSurfaceForFault(device, scene3D, Zdef, bW, ref progress);

            if (result == 1)
            {
                // Reuses the same target; RenderToSurface clears it first, which is why the
                // building layer was saved to bitmapHorizontalCrossSection beforehand.
                RenderToSurface(device, scene3D, renderTarget, renderSurface, 2);

                image = SurfaceLoader.SaveToStream(ImageFileFormat.Png, renderSurface);
                Bitmap bitmap2 = (Bitmap)Image.FromStream(image);
                // faultImage keeps the unfiltered bitmap so it can still be disposed after bitmap2
                // is replaced by the filtered copy.
                Bitmap faultImage = bitmap2;

                bitmap2 = ExtBitmap.KirschFilter(bitmap2, 1, false);
                faultImage.Dispose();
                image.Dispose();

                // Merges the fault layer into bitmapHorizontalCrossSection; progress keeps
                // counting from where the scan passes stopped.
                GeoUTIL.AddTwoBitmaps(bitmapHorizontalCrossSection, bitmap2, surfaceSize, bW, ref progress);
                bitmap2.Dispose();
            }
            renderTexture = GeoUTIL.PrepareTextureFromBitmap(device, bitmapHorizontalCrossSection, bW, ref progress);

            // The offscreen target was only needed to draw the slice image.
            renderSurface.Dispose();
            t.Dispose();
            renderTarget.Dispose();
        }

        /// <summary>
        /// Re-cuts the object meshes at Zdef and rebuilds renderTexture from the existing bitmap;
        /// the image and sectionSurface are not recomputed and keep the height of the last
        /// PrepareCrossSection. Requires meshCrossSection and renderTexture from an earlier
        /// PrepareCrossSection.
        /// </summary>
        public void ActualizeCrossSection(Device device, Scene3D scene3D, float Zdef, BackgroundWorker bW)
        {
            // The old meshes are disposed here because CutVisibleObjects replaces the array and
            // their references would be lost.
            for (int i = 0; i < meshCrossSection.Length; i++)
            {
                if (meshCrossSection[i] != null)
                {
                    meshCrossSection[i].Dispose();
                }
            }

            /// prepare the progressive bar : 

            int progress = 0;

            CutVisibleObjects(device, scene3D, Zdef, bW, ref progress);

            // The old texture is released before its replacement is assigned.
            renderTexture.Dispose();
            renderTexture = GeoUTIL.PrepareTextureFromBitmap(device, bitmapHorizontalCrossSection, bW, ref progress);
        }

        /// <summary>
        /// Draws the cut meshes with whatever device state is current, then the textured slice quad
        /// through pass 0 of effect with alpha blending. Lighting and blending are reset at the
        /// end, but the sampler states set here stay in place for later draws.
        /// </summary>
        public void RenderHorizontalCrossSection(Device device, Effect effect, Matrix projection, Matrix world, Matrix view, Matrix matrix)
        {
            // Null entries (hidden objects or objects wholly above the plane) are skipped.
            for (int i = 0; i < meshCrossSection.Length; i++)
            {
                if (meshCrossSection[i] != null)
                {
                    meshCrossSection[i].DrawSubset(0);
                }
            }

            device.RenderState.Lighting = false;
            // Source-alpha blending lets slice pixels with alpha below 255 show what lies behind
            // the quad.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.SamplerState[0].MaxAnisotropy = 16;
            device.SamplerState[0].MipMapLevelOfDetailBias = 100.0f;
            device.SamplerState[0].MinFilter = TextureFilter.Anisotropic;
            device.SamplerState[0].MagFilter = TextureFilter.Anisotropic;
            device.SamplerState[0].MipFilter = TextureFilter.Anisotropic;
            // Clamp keeps edge texels from wrapping to the opposite side of the quad.
            device.SamplerState[0].AddressU = TextureAddress.Clamp;
            device.SamplerState[0].AddressV = TextureAddress.Clamp;

            // Without a texture, only the meshes are drawn.
            if (renderTexture != null)
            {
                Material mat = new Material();
                mat.Diffuse = Color.White;

                effect.SetValue("Projection", projection);
                effect.SetValue("World", world);
                effect.SetValue("View", view);
                effect.SetValue("Matrix", matrix);

                // The vertex format must match the PositionNormalTextured layout of sectionSurface
                // for DrawUserPrimitives.
                device.VertexFormat = CustomVertex.PositionNormalTextured.Format;
                device.Material = mat;
                device.SetTexture(0, renderTexture);

                effect.Begin(FX.None);
                effect.BeginPass(0);
                device.DrawUserPrimitives(PrimitiveType.TriangleList, 2, sectionSurface);
                effect.EndPass();
                effect.End();
            }
            // Unbinding the texture keeps it from being applied to later draws.
            device.SetTexture(0, null);

            device.RenderState.Lighting = true;
            device.RenderState.AlphaBlendEnable = false;
        }

        /// <summary>
        /// Disposes the image, the texture and the meshes and empties the vertex lists. It expects
        /// meshCrossSection and crossSectionForObjects to exist, so PrepareCrossSection must have
        /// run. The fields still refer to the disposed objects afterwards, so PrepareCrossSection
        /// must run again before drawing.
        /// </summary>
        public void ClearCrossSection()
        {
            if (bitmapHorizontalCrossSection != null)
            {
                bitmapHorizontalCrossSection.Dispose();
            }
            if (renderTexture != null)
            {
                renderTexture.Dispose();
            }

            for (int i = 0; i < meshCrossSection.Length; i++)
            {
                if (meshCrossSection[i] != null)
                {
                    meshCrossSection[i].Dispose();
                }
            }

            crossSectionForObjects.Clear();
            // Fault lists exist only if an earlier PrepareCrossSection found a visible fault.
            if (crossSectionForFaults != null)
            {
                for (int i = 0; i < crossSectionForFaults.Count; i++)
                {
                    crossSectionForFaults[i].Clear();
                }
                crossSectionForFaults.Clear();
            }
        }

        /// <summary>
        /// Replaces meshCrossSection with a new array sized to the current object count, leaving
        /// null for hidden objects; progress rises by one per object, visible or not.
        /// </summary>
        private void CutVisibleObjects(Device device, Scene3D scene3D, float Zdef, BackgroundWorker bW, ref int progress)
        {
            meshCrossSection = new Mesh[scene3D.objects3D.Count];
            for (int i = 0; i < scene3D.objects3D.Count; i++)
            {
                if (scene3D.objects3D[i].visible)
                {
                    meshCrossSection[i] = CutObject(device, scene3D.objects3D[i], Zdef);
                }
                bW.ReportProgress(progress);
                progress++;
            }
        }

        /// <summary>
        /// Scans the plane in rows spaced 0.001 apart in Y, from nmin.Y up to just below nmax.Y, so
        /// a scene 0.5 deep gives about 500 rows. Each row casts one ray from (2, y, Zdef) along -X
        /// through every visible building mesh, so only geometry at X below 2 is reached. Each
        /// row's hits are collected into one list.
        /// </summary>
        private void PrepareCrossSectionSurface(Device device, Scene3D scene3D, float Zdef, BackgroundWorker bW, ref int progress)
        {
            Vector3 vector = new Vector3(-1f, 0f, 0f);
            IntersectInformation[] intersection;

            List<List<DistanceColor>> dico = new List<List<DistanceColor>>();

            for (float y = scene3D.nmin.Y; y < scene3D.nmax.Y; y += 0.001f)
            {
                List<DistanceColor> dicoAll = new List<DistanceColor>();

                for (int i = 0; i < scene3D.objects3D.Count; i++)
                {
                    Vector3 v = new Vector3(2f, y, Zdef);

                    if (scene3D.objects3D[i].visible && scene3D.objects3D[i].type == OBJ_TYPE.BUILDING)
                    {
                        if (scene3D.objects3D[i].mesh.Intersect(v, vector, out intersection))
                        {
                            prepareBorehole(scene3D, intersection, dicoAll, i);
                        }
                    }
                }
                dicoAll.Sort(); // sort from the closest to the farest

                dico.Add(dicoAll);

                /// update the progressive bar
                bW.ReportProgress(progress);
                progress++;
            }
            // Hands the rows over for pairing; PrepareObjectCrossSection empties each row list as
            // it goes.
            PrepareObjectCrossSection(scene3D, dico);
        }

        /// <summary>
        /// Each row becomes a band of height span / rowCount, so the bands tile nmin.Y to nmax.Y.
        /// In a row, the first remaining crossing is paired with the next one of the same ARGB
        /// colour, and the X range between them becomes a rectangle at z = 1 in that colour; a
        /// crossing with no partner is dropped. Example: A 0.2, B 0.3, B 0.5, A 0.8 gives A from
        /// 0.2 to 0.8, then B from 0.3 to 0.5.
        /// </summary>
        private void PrepareObjectCrossSection(Scene3D scene3D, List<List<DistanceColor>> distanceArray)
        {
            float min_Y = scene3D.nmin.Y;
            crossSectionForObjects = new List<CustomVertex.PositionColored[]>();
            float height = (scene3D.nmax.Y - scene3D.nmin.Y) / distanceArray.Count;

            for (int i = 0; i < distanceArray.Count; i++)
            {
                while (distanceArray[i].Count > 0)
                {
                    // distance holds the X coordinate of the crossing, as set by prepareBorehole.
                    float depth = distanceArray[i][0].distance, depth2;
                    int j = 1;
                    for (; j < distanceArray[i].Count; j++)
                    {
                        if (distanceArray[i][0].color.ToArgb() == distanceArray[i][j].color.ToArgb())
                        {
                            break;
                        }
                    }
                    if (j < distanceArray[i].Count)
                    {
                        depth2 = distanceArray[i][j].distance;
                        crossSectionForObjects.Add(GeoUTIL.MakePolygon2D(depth, min_Y, 1f, depth2, min_Y + height, 1f, distanceArray[i][0].color.ToArgb()));

                        // j is at least 1, so removing j first leaves index 0 on the same entry;
                        // removing 0 first would shift the partner to j - 1.
                        distanceArray[i].RemoveAt(j);
                        distanceArray[i].RemoveAt(0);
                    }
                    else
                    {
                        // Each pass removes one or two entries, so the while loop always ends.
                        distanceArray[i].RemoveAt(0);
                    }
                }

                /// Suivant
                min_Y += height;
            }
        }

        /// <summary>
        /// Runs the same row scan as PrepareCrossSectionSurface, but separately for each visible
        /// fault, so each fault gets its own list of rows. Every fault uses the same Y loop and
        /// therefore has the same row count, which PrepareObjectCrossSectionForFault relies on.
        /// progress rises once per row per fault.
        /// </summary>
        private int PrepareCrossSectionSurfaceForFault(Device device, Scene3D scene3D, float Zdef, BackgroundWorker bW, ref int progress)
        {
            Vector3 vector = new Vector3(-1f, 0f, 0f);
            IntersectInformation[] intersection;
            List<List<List<DistanceColor>>> dicoAll = new List<List<List<DistanceColor>>>();

            for (int i = 0; i < scene3D.objects3D.Count; i++)
            {
                Vector3 a;

                if (scene3D.objects3D[i].visible && scene3D.objects3D[i].type == OBJ_TYPE.FAULT)
                {
                    List<List<DistanceColor>> dico = new List<List<DistanceColor>>();

                    for (float y = scene3D.nmin.Y; y < scene3D.nmax.Y; y += 0.001f)
                    {
                        List<DistanceColor> dicoLigne = new List<DistanceColor>();

                        a = new Vector3(2f, y, Zdef);
                        if (scene3D.objects3D[i].mesh.Intersect(a, vector, out intersection))
                        {
                            prepareBorehole(scene3D, intersection, dicoLigne, i);
                        }
                        // Sorted so that the k-th crossing of one row meets the k-th of the next
                        dicoLigne.Sort();
                        dico.Add(dicoLigne);

                        /// update the progressive bar
                        bW.ReportProgress(progress);
                        progress++;
                    }
                    dicoAll.Add(dico);
                }
            }
            if (dicoAll.Count > 0)
            {
                // crossSectionForFaults is only rebuilt here; with -1 it keeps its previous
                // contents.
                PrepareObjectCrossSectionForFault(scene3D, dicoAll);
            }
            else
            {
                /// No faults found for that section : no data
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// The band height comes from the first fault's row count, which is valid because every
        /// fault was sampled over the same rows. Example: if row i has crossings at X 0.40 and 0.70
        /// and row i+1 has only 0.42, the segments run 0.40 to 0.42 and 0.70 to 0.70 across one
        /// band.
        /// </summary>
        private void PrepareObjectCrossSectionForFault(Scene3D scene3D, List<List<List<DistanceColor>>> crossSectionForAllFault)
        {
            float height = (scene3D.nmax.Y - scene3D.nmin.Y) / crossSectionForAllFault[0].Count;
            crossSectionForFaults = new List<List<CustomVertex.PositionColored[]>>();
            for (int j = 0; j < crossSectionForAllFault.Count; j++)
            {
                float min_Y = scene3D.nmin.Y;
                List<CustomVertex.PositionColored[]> currentCrossSectionForFault = new List<CustomVertex.PositionColored[]>();
                // Each crossing of a row is linked to the same crossing of the next row, so the last
                // row starts no segment; when the next row has no such hit the segment stays at
                // the same X.
                for (int i = 0; i < crossSectionForAllFault[j].Count - 1; i++)
                {
                    for (int k = 0; k < crossSectionForAllFault[j][i].Count; k++)
                    {
                        float depth1 = crossSectionForAllFault[j][i][k].distance;
                        float depth2 = crossSectionForAllFault[j][i][k].distance;
                        if (crossSectionForAllFault[j][i + 1].Count > k)
                        {
                            depth2 = crossSectionForAllFault[j][i + 1][k].distance;
                        }
                        currentCrossSectionForFault.Add(GeoUTIL.MakeLine(depth1, depth2, min_Y, min_Y + height, 1f, Color.Red.ToArgb()));
                    }
                    min_Y += height;
                }
                crossSectionForFaults.Add(currentCrossSectionForFault);
            }
        }

        /// <summary>
        /// Turns each ray hit into a DistanceColor holding the object index, the hit's X coordinate
        /// and the object's colour. The ray starts at x = 2 and runs along the unit -X direction,
        /// so 2 - Dist is the X of the hit; Dist 0.5 gives X 1.5. Entries are appended, so one list
        /// can gather hits from several objects.
        /// </summary>
        private void prepareBorehole(Scene3D scene3D, IntersectInformation[] allHits, List<DistanceColor> borehole, int i)
        {
            for (int j = 0; j < allHits.Length; j++)
            {
                borehole.Add(new DistanceColor(i, 2f - allHits[j].Dist, scene3D.objects3D[i].color));
            }
        }

        /// <summary>
        /// Draws one layer of the 2D section into renderSurface: type 1 draws the building
        /// rectangles, type 2 the fault lines, and any other value only clears the target. The
        /// projection maps nmin.X..nmax.X and nmin.Y..nmax.Y onto the whole square target, so one
        /// scene unit in X and one in Y can cover different pixel counts.
        /// </summary>
        private void RenderToSurface(Device device, Scene3D scene3D, RenderToSurface rts, Surface renderSurface, int type)
        {
            rts.BeginScene(renderSurface);

            // Cleared to transparent black, so pixels with no geometry get alpha 0.
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.FromArgb(0, 0, 0, 0), 1.0f, 0);
            // With culling off, each rectangle shows whatever its vertex order.
            device.RenderState.CullMode = Cull.None;

            device.RenderState.Lighting = false;

            device.Transform.Projection = Matrix.OrthoOffCenterRH(scene3D.nmin.X, scene3D.nmax.X, scene3D.nmin.Y, scene3D.nmax.Y, 1f, 1000f);

            // An eye at the origin looking along +Z with Y up gives an identity view, so world X
            // and Y go straight to the projection.
            device.Transform.View = Matrix.LookAtLH(new Vector3(0f, 0f, 0f),
                                                    new Vector3(0f, 0f, 1000f),
                                                    new Vector3(0f, 1f, 0f));

            // Moves the primitives built at z = 1 to z = -1, in front of the eye for the
            // right-handed projection and at its near distance of 1.
            device.Transform.World = Matrix.Translation(0f, 0f, -2f);

            device.VertexFormat = CustomVertex.PositionColored.Format;


            if (type == 1) // buildings
            {
                for (int i = 0; i < crossSectionForObjects.Count; i++)
                {
                    device.DrawUserPrimitives(PrimitiveType.TriangleList, 2, crossSectionForObjects[i]);
                }
            }
            if (type == 2) // faults
            {
                for (int k = 0; k < crossSectionForFaults.Count; k++)
                {
                    for (int j = 0; j < crossSectionForFaults[k].Count; j++)
                    {
                        // Each segment holds two vertices and is drawn as one line primitive.
                        device.DrawUserPrimitives(PrimitiveType.LineList, 1, crossSectionForFaults[k][j]);
                    }
                }
            }
            rts.EndScene(Filter.None);
        }

        /// <summary>
        /// Returns a new mesh with only the part of object3D below the plane z = surfaceZ, or null
        /// when no triangle has a vertex below it. It makes two passes over the source triangles.
        /// The first classifies each triangle and counts the output faces and vertices; the second
        /// allocates a mesh of exactly that size and fills it.
        /// </summary>
        private Mesh CutObject(Device device, Object3D object3D, float surfaceZ)
        { // cut the object with the plan z = surfaceZ and use the bottom part
            Mesh mesh_cut = null;
            int NumberVertex = 0;
            int NumberFace = 0;
            List<byte> tabInst = new List<byte>();
            int Argb = object3D.color.ToArgb();

            // The locks read the source as PositionNormalColored vertices and 32-bit indices; both
            // stay locked until CreateMesh has finished reading them.
            CustomVertex.PositionNormalColored[] vertices = (CustomVertex.PositionNormalColored[])object3D.mesh.LockVertexBuffer(typeof(CustomVertex.PositionNormalColored), LockFlags.ReadOnly, object3D.mesh.NumberVertices);
            uint[] indexes = (uint[])object3D.mesh.LockIndexBuffer(typeof(uint), LockFlags.ReadOnly, 3 * object3D.mesh.NumberFaces);
            ComputeNumberVertexesAndFaces(surfaceZ, ref NumberVertex, ref NumberFace, tabInst, vertices, indexes);

            if (NumberFace != 0)
            {
                mesh_cut = CreateMesh(device, surfaceZ, NumberVertex, NumberFace, Argb, tabInst, vertices, indexes);
            }
            object3D.mesh.UnlockIndexBuffer();
            object3D.mesh.UnlockVertexBuffer();

            return mesh_cut;
        }

        /// <summary>
        /// Fills a new 32-bit-index mesh from tabInst, which holds one code per source triangle in
        /// index order, so the triangle at i reads tabInst[i / 3]. Triangles wholly below are
        /// copied. A vertex on the plane is rebuilt with Z set to surfaceZ. One vertex above turns
        /// the triangle into a quadrilateral split into two triangles, and two at or above leave
        /// the small triangle below. New plane vertices take a neighbouring source vertex's normal.
        /// </summary>
        private Mesh CreateMesh(Device device, float surfaceZ, int vertexNumber, int faceNumber, int color, List<byte> tabInst, CustomVertex.PositionNormalColored[] vertexes, uint[] indexes)
        {
            byte inst;
            uint i1, i2, i3;
            Vector3 p1, p2, p3, n1, n2, n3;
            Vector3 p1p, p2p, p3p;
            Mesh mNew = new Mesh(faceNumber, vertexNumber, MeshFlags.Managed | MeshFlags.Use32Bit, CustomVertex.PositionNormalColored.Format, device);
            CustomVertex.PositionNormalColored[] vertices = (CustomVertex.PositionNormalColored[])mNew.LockVertexBuffer(typeof(CustomVertex.PositionNormalColored), 0, mNew.NumberVertices);
            uint[] indices = (uint[])mNew.LockIndexBuffer(typeof(uint), 0, faceNumber * 3);
            // newI counts the vertices written and is also the next index value, since each output
            // triangle gets three unshared vertices.
            uint newI = 0;
            for (int i = 0; i < indexes.Length; i += 3)
            {
                inst = tabInst[i / 3];

                if (inst != 0)
                {
                    i1 = indexes[i];
                    i2 = indexes[i + 1];
                    i3 = indexes[i + 2];

                    p1 = vertexes[i1].Position;
                    p2 = vertexes[i2].Position;
                    p3 = vertexes[i3].Position;
                    n1 = vertexes[i1].Normal;
                    n2 = vertexes[i2].Normal;
                    n3 = vertexes[i3].Normal;

                    // All three edge crossings are computed for every kept face. Each case reads
                    // only crossings on edges joining a vertex below the plane to one at or above
                    // it; their Z values differ, so the crossings it uses never divide by zero.
                    p1p = ComputeIntersection(p1, p2, surfaceZ);
                    p2p = ComputeIntersection(p2, p3, surfaceZ);
                    p3p = ComputeIntersection(p3, p1, surfaceZ);

                    if (inst == 1)
                    {
                        AddVertexesAndFaces(vertices, indices, ref newI, p1, p2, p3, n1, n2, n3, color);
                    }
                    if (inst == 2)
                    {
                        AddVertexesAndFaces(vertices, indices, ref newI, p1, p2, new Vector3(p3.X, p3.Y, surfaceZ), n1, n2, n3, color);
                    }
                    if (inst == 3)
                    {
                        // With p3 above, the quadrilateral p1, p2, p2p, p3p is split into two
                        // triangles.
                        AddVertexesAndFaces(vertices, indices, ref newI, p1, p2, p3p, n1, n2, n3, color);
                        AddVertexesAndFaces(vertices, indices, ref newI, p2, p3p, p2p, n2, n3, n3, color);
                    }

                    if (inst == 4)
                    {
                        AddVertexesAndFaces(vertices, indices, ref newI, p3, p1, new Vector3(p2.X, p2.Y, surfaceZ), n3, n1, n2, color);
                    }
                    if (inst == 5)
                    {
                        AddVertexesAndFaces(vertices, indices, ref newI, p3, p1p, p1, n3, n2, n1, color);
                        AddVertexesAndFaces(vertices, indices, ref newI, p3, p2p, p1p, n3, n2, n2, color);
                    }
                    if (inst == 6)
                    {
                        AddVertexesAndFaces(vertices, indices, ref newI, p2, p3, new Vector3(p1.X, p1.Y, surfaceZ), n2, n3, n1, color);
                    }
                    if (inst == 7)
                    {
                        AddVertexesAndFaces(vertices, indices, ref newI, p2, p3, p3p, n2, n3, n1, color);
                        AddVertexesAndFaces(vertices, indices, ref newI, p2, p3p, p1p, n2, n1, n1, color);
                    }
                    if (inst == 8)
                    {
                        // With only p1 below, the triangle shrinks to p1 and the crossings on its
                        // two edges.
                        AddVertexesAndFaces(vertices, indices, ref newI, p1, p1p, p3p, n1, n2, n3, color);
                    }
                    if (inst == 9)
                    {
                        AddVertexesAndFaces(vertices, indices, ref newI, p3, p2p, p3p, n3, n2, n1, color);
                    }
                    if (inst == 10)
                    {
                        AddVertexesAndFaces(vertices, indices, ref newI, p2, p2p, p1p, n2, n3, n1, color);
                    }
                }
            }
            
            mNew.UnlockIndexBuffer();
            mNew.UnlockVertexBuffer();
            return mNew;
        }

        /// <summary>
        /// Appends one triangle with three new vertices and writes each vertex's own slot as its
        /// index. The arrays were sized by the counting pass, so every call must match three
        /// counted vertices.
        /// </summary>
        private void AddVertexesAndFaces(CustomVertex.PositionNormalColored[] vertices, uint[] indices, ref uint j, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 n1, Vector3 n2, Vector3 n3, int color)
        {
            vertices[j].Position = p1;
            vertices[j].Normal = n1;
            vertices[j].Color = color;
            indices[j] = j;
            j++;
            vertices[j].Position = p2;
            vertices[j].Normal = n2;
            vertices[j].Color = color;
            indices[j] = j;
            j++;
            vertices[j].Position = p3;
            vertices[j].Normal = n3;
            vertices[j].Color = color;
            indices[j] = j;
            j++;
        }

        /// <summary>
        /// Compares each source triangle's vertices with the plane and records a code in tabInst
        /// for CreateMesh to decode. Code 0 is recorded exactly when no vertex is below, and
        /// nothing is counted. Codes 3, 5 and 7 count two faces and six vertices; every other
        /// nonzero code counts one face and three vertices, matching what CreateMesh writes.
        /// Example: Z values 0, 0, 2 with surfaceZ 1 give code 3.
        /// </summary>
        private void ComputeNumberVertexesAndFaces(float surfaceZ, ref int vertexNumber, ref int faceNumber, List<byte> tabInst, CustomVertex.PositionNormalColored[] vertexes, uint[] indexes)
        {
            uint i1, i2, i3;
            Vector3 p1;
            Vector3 p2;
            Vector3 p3;
            for (int i = 0; i < indexes.Length; i += 3)
            {
                i1 = indexes[i];
                i2 = indexes[i + 1];
                i3 = indexes[i + 2];

                p1 = vertexes[i1].Position;
                p2 = vertexes[i2].Position;
                p3 = vertexes[i3].Position;

                ComputeIntersection(p1, p2, surfaceZ);
                ComputeIntersection(p2, p3, surfaceZ);
                ComputeIntersection(p3, p1, surfaceZ);


                // Codes 1 to 7 cover triangles with at least two vertices strictly below the
                // plane.
                if (p1.Z < surfaceZ && p2.Z < surfaceZ && p3.Z < surfaceZ)//0
                {
                    tabInst.Add(1);
                    faceNumber++;
                    vertexNumber += 3;
                }
                else if (p1.Z < surfaceZ && p2.Z < surfaceZ && p3.Z == surfaceZ)//1
                {
                    tabInst.Add(2);
                    faceNumber++;
                    vertexNumber += 3;
                }
                else if (p1.Z < surfaceZ && p2.Z < surfaceZ && p3.Z > surfaceZ)//01
                {
                    tabInst.Add(3);
                    faceNumber += 2;
                    vertexNumber += 6;
                }

                /// 3
                else if (p1.Z < surfaceZ && p2.Z == surfaceZ && p3.Z < surfaceZ)//10
                {
                    tabInst.Add(4);
                    faceNumber++;
                    vertexNumber += 3;
                }
                else if (p1.Z < surfaceZ && p2.Z > surfaceZ && p3.Z < surfaceZ)//11
                {
                    tabInst.Add(5);
                    faceNumber += 2;
                    vertexNumber += 6;
                }
                else if (p1.Z == surfaceZ && p2.Z < surfaceZ && p3.Z < surfaceZ)//12
                {
                    tabInst.Add(6);
                    faceNumber++;
                    vertexNumber += 3;
                }
                else if (p1.Z > surfaceZ && p2.Z < surfaceZ && p3.Z < surfaceZ)//13
                {
                    tabInst.Add(7);
                    faceNumber += 2;
                    vertexNumber += 6;
                }

                /// 7
                else if (p1.Z < surfaceZ && p2.Z >= surfaceZ && p3.Z >= surfaceZ)//02
                {
                    tabInst.Add(8);
                    faceNumber++;
                    vertexNumber += 3;
                }
                else if (p1.Z >= surfaceZ && p2.Z >= surfaceZ && p3.Z < surfaceZ)//03
                {
                    tabInst.Add(9);
                    faceNumber++;
                    vertexNumber += 3;
                }
                else if (p1.Z >= surfaceZ && p2.Z < surfaceZ && p3.Z >= surfaceZ)//04
                {
                    tabInst.Add(10);
                    faceNumber++;
                    vertexNumber += 3;
                }
                else
                {
                    tabInst.Add(0);
                }
            }
        }

        /// <summary>
        /// Returns the point where the line through v1 and v2 reaches height z, found as v1 + t(v1
        /// - v2) with t = (z - v1.Z) / (v1.Z - v2.Z). Example: v1 (0,0,0), v2 (2,4,2) and z = 1
        /// give t = -0.5 and the point (1,2,1). With equal Z values the float division gives
        /// infinite or NaN coordinates instead of throwing.
        /// </summary>
        private Vector3 ComputeIntersection(Vector3 v1,Vector3 v2, float z)
        {
            Vector3 v = new Vector3(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
            return new Vector3((z - v1.Z) * v.X / v.Z + v1.X, (z - v1.Z) * v.Y / v.Z + v1.Y, z);
        }
    }
}
