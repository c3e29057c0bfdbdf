/*
 * Holds the contents of a 3D scene: object meshes, boreholes, cross sections, saved views, a grid
 * and a textured top surface. Every add or remove rebuilds the geometry through
 * NormalizeObjectCoordinate. That call scans object vertices and cross-section surfaces for the
 * raw box max/min and takes half-extents from it. It then derives a proportional normalized box
 * nmax/nmin and maps meshes and cross sections into that box. PrepareGrid and
 * PrepareTexturedSurface read these four shared vectors, so they must run after normalization.
 * ClearScene disposes meshes and textures and zeroes the boxes.
 */
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Microsoft.DirectX.Direct3DX;

namespace Geo3D
{
    public class Scene3D
    {
        public Quaternion orientation = Quaternion.Identity;
        /// <summary>
        /// Raw bounding box of object vertices and cross-section surfaces, set by
        /// SetMaxMinSceneCoordinate and zeroed by ClearScene.
        /// </summary>
        public Vector3 max;
        public Vector3 min;
        /// <summary>
        /// Normalized box that max/min map onto; its largest axis spans the _MIN.._MAX given to
        /// NormalizeObjectCoordinate, which every caller in this class passes as -1..1.
        /// </summary>
        public Vector3 nmax;
        public Vector3 nmin;
        public bool visibleTexture = true;
        public string nonEditableInfo = "";
        public string editableInfo = "";
        public float distanceZ;
        /// <summary>
        /// Saved camera states; ClearScene leaves this list alone, only RemoveView and
        /// RemoveAllViews change it.
        /// </summary>
        public List<View> views;
        public List<Object3D> objects3D; //list of drawed objects
        public List<Borehole> boreholes;
        public List<CrossSection> crossSections;
        public Grid grid = null;
        public Bitmap bitmapTexture;
        public Microsoft.DirectX.Direct3D.Texture texture;
        /// <summary>
        /// Six vertices forming two triangles, rebuilt by PrepareTexturedSurface from the current
        /// normalized box.
        /// </summary>
        public CustomVertex.PositionTextured[] textureSurface;

        public float superiorityMin = 0; //minimum coeficient of superiority in scene (constant)
        public float superiorityMax = 10; //maximum coeficient of superiority in scene (constant)
        /// <summary>
        /// With the defaults, the range 0 to 10 in jumps of 0.1 gives 100 steps.
        /// </summary>
        public float superiorityJump = 0.1f; //jump between each superiority value of tracbar

        public Scene3D()
        {
            objects3D = new List<Object3D>();
            boreholes = new List<Borehole>();
            crossSections = new List<CrossSection>();
            views = new List<View>();
        }

        /// <summary>
        /// Both steps read max/min/nmax/nmin, so a normalization must have run first.
        /// </summary>
        public void PrepareOthersObjects(Microsoft.DirectX.Direct3D.Device device, float superiority, System.Drawing.Color fontColor)
        {
            PrepareGrid(device, superiority, fontColor);
            PrepareTexturedSurface();
        }

        public void PrepareGrid(Microsoft.DirectX.Direct3D.Device device, float superiority, System.Drawing.Color fontColor)
        {
            // A new Grid is built from the current raw and normalized boxes on each call, so it
            // only matches the scene once NormalizeObjectCoordinate has run.
            grid = new Grid(max, min, nmax, nmin);
            grid.InitializeGrid();
            grid.PrepareGrid(device, superiority, fontColor);
        }

        private void PrepareTexturedSurface()
        {
            // The surface lies flat on the top face of the normalized box.
            float posZ = nmax.Z;

            // Vertices 0-2 and 3-5 form two triangles that share the (nmax.X, nmin.Y) and (nmin.X,
            // nmax.Y) corners and together cover the rectangle from nmin.XY to nmax.XY.
            textureSurface = new CustomVertex.PositionTextured[6];

            textureSurface[0].Position = new Vector3(nmin.X, nmin.Y, posZ);
            // Tv is 1 at nmin.Y and 0 at nmax.Y, so the top row of the image lands on the max-Y
            // edge, while Tu runs 0 to 1 along X.
            textureSurface[0].Tu = 0;
            textureSurface[0].Tv = 1;

            textureSurface[1].Position = new Vector3(nmax.X, nmin.Y, posZ);
            textureSurface[1].Tu = 1;
            textureSurface[1].Tv = 1;

            textureSurface[2].Position = new Vector3(nmin.X, nmax.Y, posZ);
            textureSurface[2].Tu = 0;
            textureSurface[2].Tv = 0;

            textureSurface[3].Position = new Vector3(nmax.X, nmin.Y, posZ);
            textureSurface[3].Tu = 1;
            textureSurface[3].Tv = 1;

            textureSurface[4].Position = new Vector3(nmax.X, nmax.Y, posZ);
            textureSurface[4].Tu = 1;
            textureSurface[4].Tv = 0;

            textureSurface[5].Position = new Vector3(nmin.X, nmax.Y, posZ);
            textureSurface[5].Tu = 0;
            textureSurface[5].Tv = 0;
        }

        /// <summary>
        /// Takes per-axis extremes over every object vertex and the surface vertices of every
        /// cross-section sub-section, and stores them in max and min.
        /// </summary>
        private void SetMaxMinSceneCoordinate()
        {
            // Seeds use opposite extremes so the first point seen sets both bounds; with no
            // objects and no cross sections the values stay at these seeds.
            float MAXX = float.MinValue;
            float MAXY = float.MinValue;
            float MAXZ = float.MinValue;
            float MINX = float.MaxValue;
            float MINY = float.MaxValue;
            float MINZ = float.MaxValue;

            for (int t = 0; t < objects3D.Count; t++)
            {
                for (int i = 0; i < objects3D[t].vertexes3D.Length; i++)
                {
                    if (objects3D[t].vertexes3D[i].X > MAXX)
                        MAXX = objects3D[t].vertexes3D[i].X;
                    if (objects3D[t].vertexes3D[i].Y > MAXY)
                        MAXY = objects3D[t].vertexes3D[i].Y;
                    if (objects3D[t].vertexes3D[i].Z > MAXZ)
                        MAXZ = objects3D[t].vertexes3D[i].Z;
                    if (objects3D[t].vertexes3D[i].X < MINX)
                        MINX = objects3D[t].vertexes3D[i].X;
                    if (objects3D[t].vertexes3D[i].Y < MINY)
                        MINY = objects3D[t].vertexes3D[i].Y;
                    if (objects3D[t].vertexes3D[i].Z < MINZ)
                        MINZ = objects3D[t].vertexes3D[i].Z;
                }
            }

            for (int i = 0; i < crossSections.Count; i++)
            {
                for (int j = 0; j < crossSections[i].subCrossSections.Count; j++)
                {
                    // Only the first six vertex positions of each sub-section surface are read,
                    // matching the two-triangle surfaces handled elsewhere here.
                    for (int k = 0; k < 6; k++)
                    {
                        Vector3 tmp = crossSections[i].subCrossSections[j].subCrossSectionSurface[k].Position;

                        if (tmp.X > MAXX)
                            MAXX = tmp.X;
                        if (tmp.Y > MAXY)
                            MAXY = tmp.Y;
                        if (tmp.Z > MAXZ)
                            MAXZ = tmp.Z;
                        if (tmp.X < MINX)
                            MINX = tmp.X;
                        if (tmp.Y < MINY)
                            MINY = tmp.Y;
                        if (tmp.Z < MINZ)
                            MINZ = tmp.Z;
                    }
                }
            }

            // A flat axis gets a width of 0.002, so its half-extent becomes 0.001 and not zero,
            // which the normalization formulas divide by.
            if (MAXX == MINX)
            {
                MAXX = MAXX + 0.001f;
                MINX = MINX - 0.001f;
            }
            if (MAXY == MINY)
            {
                MAXY = MAXY + 0.001f;
                MINY = MINY - 0.001f;
            }
            if (MAXZ == MINZ)
            {
                MAXZ = MAXZ + 0.001f;
                MINZ = MINZ - 0.001f;
            }

            max = new Vector3(MAXX, MAXY, MAXZ);
            min = new Vector3(MINX, MINY, MINZ);
        }

        /// <summary>
        /// center holds half-extents, not a midpoint. The axis with the largest half-extent gets
        /// [_MIN,_MAX] and the others are scaled by their ratio to it, which keeps proportions. For
        /// example, half-extents (100,50,10) with ±1 give X ±1, Y ±0.5 and Z ±0.1. X is the default
        /// and wins ties with it; Y wins a tie with Z. The (-a)/(-b) forms equal a/b.
        /// </summary>
        private void SetNormalizeMaxMinSceneCoordinate(float _MAX, float _MIN, Vector3 center)
        {
            float NORMALIZE_MAXX = _MAX;
            float NORMALIZE_MINX = _MIN;
            float NORMALIZE_MAXY = _MAX * center.Y / center.X;
            float NORMALIZE_MINY = _MIN * (-center.Y) / (-center.X);
            float NORMALIZE_MAXZ = _MAX * center.Z / center.X;
            float NORMALIZE_MINZ = _MIN * (-center.Z) / (-center.X);

            // When Y and Z tie as largest and both exceed X, the Y branch runs and both get the
            // full range.
            if (center.Y > center.X && center.Y >= center.Z)
            {
                NORMALIZE_MAXX = _MAX * center.X / center.Y;
                NORMALIZE_MINX = _MIN * (-center.X) / (-center.Y);
                NORMALIZE_MAXY = _MAX;
                NORMALIZE_MINY = _MIN;
                NORMALIZE_MAXZ = _MAX * center.Z / center.Y;
                NORMALIZE_MINZ = _MIN * (-center.Z) / (-center.Y);
            }

            if (center.Z > center.X && center.Z > center.Y)
            {
                NORMALIZE_MAXX = _MAX * center.X / center.Z;
                NORMALIZE_MINX = _MIN * (-center.X) / (-center.Z);
                NORMALIZE_MAXY = _MAX * center.Y / center.Z;
                NORMALIZE_MINY = _MIN * (-center.Y) / (-center.Z);
                NORMALIZE_MAXZ = _MAX;
                NORMALIZE_MINZ = _MIN;
            }

            nmax = new Vector3(NORMALIZE_MAXX, NORMALIZE_MAXY, NORMALIZE_MAXZ);
            nmin = new Vector3(NORMALIZE_MINX, NORMALIZE_MINY, NORMALIZE_MINZ);
        }

        /// <summary>
        /// Maps raw values linearly so raw max lands on nmax and raw min on nmin. (v -
        /// max)/(2·half-extent) runs -1..0, adding 1 gives 0..1, which is scaled into nmin..nmax.
        /// Example: raw X 0..200 (half-extent 100) into -1..1 with x = 50 gives -0.75, then 0.25,
        /// then -1 + 0.25·2 = -0.5.
        /// </summary>
        private void NormalizeCrossSectionCoordinate(Vector3 center)
        {
            for (int i = 0; i < crossSections.Count; i++)
            {
                // The normalized list is rebuilt from scratch, so repeated normalization never
                // accumulates points and its entries stay one-for-one with
                // crossSectionCoordinates.
                crossSections[i].crossSectionNormalizedCoordinates.Clear();

                for (int j = 0; j < crossSections[i].crossSectionCoordinates.Count; j++)
                {
                    // The 2D outline only has X and Y, so only those two axes are mapped.
                    PointF tmp = crossSections[i].crossSectionCoordinates[j];

                    //normalization
                    tmp.X = nmin.X + ((tmp.X - max.X) / (2.0f * center.X) + 1) * (nmax.X - nmin.X);
                    tmp.Y = nmin.Y + ((tmp.Y - max.Y) / (2.0f * center.Y) + 1) * (nmax.Y - nmin.Y);

                    //adding it to list of normalized coordinates
                    crossSections[i].crossSectionNormalizedCoordinates.Add(tmp);
                }

                for (int j = 0; j < crossSections[i].subCrossSections.Count; j++)
                {
                    for (int k = 0; k < 6; k++)
                    {
                        Vector3 tmp = crossSections[i].subCrossSections[j].subCrossSectionSurface[k].Position;

                        //normalization
                        tmp.X = nmin.X + ((tmp.X - max.X) / (2.0f * center.X) + 1) * (nmax.X - nmin.X);
                        tmp.Y = nmin.Y + ((tmp.Y - max.Y) / (2.0f * center.Y) + 1) * (nmax.Y - nmin.Y);
                        tmp.Z = nmin.Z + ((tmp.Z - max.Z) / (2.0f * center.Z) + 1) * (nmax.Z - nmin.Z);

                        // Results go to the separate normalized surface array while the raw
                        // surface is only read, so the next bounds scan still sees raw positions.
                        crossSections[i].subCrossSections[j].subCrossSectionNormalizeSurface[k].Position = tmp;
                    }

                    // Start and end points and the vertical limits of each sub-section get the
                    // same mapping, each using its own axis.
                    crossSections[i].subCrossSections[j].xNormalizedStart = nmin.X + ((crossSections[i].subCrossSections[j].xStart - max.X) / (2.0f * center.X) + 1) * (nmax.X - nmin.X);
                    crossSections[i].subCrossSections[j].yNormalizedStart = nmin.Y + ((crossSections[i].subCrossSections[j].yStart - max.Y) / (2.0f * center.Y) + 1) * (nmax.Y - nmin.Y);
                    crossSections[i].subCrossSections[j].xNormalizedEnd = nmin.X + ((crossSections[i].subCrossSections[j].xEnd - max.X) / (2.0f * center.X) + 1) * (nmax.X - nmin.X);
                    crossSections[i].subCrossSections[j].yNormalizedEnd = nmin.Y + ((crossSections[i].subCrossSections[j].yEnd - max.Y) / (2.0f * center.Y) + 1) * (nmax.Y - nmin.Y);
                    crossSections[i].subCrossSections[j].zNormalizedMax = nmin.Z + ((crossSections[i].subCrossSections[j].zMax - max.Z) / (2.0f * center.Z) + 1) * (nmax.Z - nmin.Z);
                    crossSections[i].subCrossSections[j].zNormalizedMin = nmin.Z + ((crossSections[i].subCrossSections[j].zMin - max.Z) / (2.0f * center.Z) + 1) * (nmax.Z - nmin.Z);
                }
            }
        }

        /// <summary>
        /// Order matters: raw bounds first, then half-extents, then the normalized box, and only
        /// then objects and cross sections, which all read max, nmax and nmin.
        /// </summary>
        public void NormalizeObjectCoordinate(float _MAX, float _MIN)
        {
            SetMaxMinSceneCoordinate();
            // Half-extents per axis; for example raw X from -50 to 150 gives 100.
            Vector3 center = new Vector3((max.X - min.X) / 2.0f, (max.Y - min.Y) / 2.0f, (max.Z - min.Z) / 2.0f);
            SetNormalizeMaxMinSceneCoordinate(_MAX, _MIN, center);

            // Every object gets the same center, max and normalized box, so all meshes share one
            // mapping.
            for (int object3d = 0; object3d < objects3D.Count; object3d++)
                objects3D[object3d].NormalizeMeshCoordinates(center, max, nmax, nmin);

            NormalizeCrossSectionCoordinate(center);
        }

        /// <summary>
        /// A BUILDING is inserted just before the first FAULT, keeping buildings ahead of faults; a
        /// FAULT is appended. For example [building, building, fault] inserts at index 2. Any other
        /// type adds nothing, yet the scene is still renormalized and the grid rebuilt.
        /// </summary>
        public void AddObjectToScene(Microsoft.DirectX.Direct3D.Device device, Object3D object3D, float superiority, int type, System.Drawing.Color fontColor)
        {
            if (type == OBJ_TYPE.BUILDING)
            {
                int index = 0;

                //boreholes are at the end of the objects3D list
                for (int i = 0; i < objects3D.Count; i++)
                {
                    if (objects3D[i].type == OBJ_TYPE.FAULT)
                        break;
                    else
                        index++;
                }

                objects3D.Insert(index, object3D); //squares are inserted before boreholes
            }
            if (type == OBJ_TYPE.FAULT)
                objects3D.Add(object3D);

            // The new object can widen the bounds, so everything is remapped into -1..1 before the
            // grid is rebuilt from the new boxes.
            NormalizeObjectCoordinate(1.0f, -1.0f);
            PrepareGrid(device, superiority, fontColor);
        }

        public void RemoveObjectFromScene(Microsoft.DirectX.Direct3D.Device device, float superiority, int index, System.Drawing.Color fontColor)
        {
            // An out-of-range index throws here before anything is disposed or removed.
            objects3D[index].mesh.Dispose();    
            objects3D.RemoveAt(index);

            // Removing the last object clears the whole scene, boreholes, cross sections and
            // texture included, and returns without renormalizing or rebuilding the grid.
            if (objects3D.Count == 0)
            {
                ClearScene();
                return;
            }

            NormalizeObjectCoordinate(1.0f, -1.0f);
            PrepareGrid(device, superiority, fontColor);
        }

        public void RemoveSection(Microsoft.DirectX.Direct3D.Device device, float superiority, int index, System.Drawing.Color fontColor)
        {
            // The section releases its own resources before it leaves the list; bounds are then
            // recomputed without it.
            crossSections[index].ClearCrossSection();
            crossSections.RemoveAt(index);

            NormalizeObjectCoordinate(1.0f, -1.0f);
            PrepareGrid(device, superiority, fontColor);
        }

        public void RemoveAllSections(Microsoft.DirectX.Direct3D.Device device, float superiority, System.Drawing.Color fontColor)
        {
            // Walking backward means each RemoveAt takes the last item and never shifts one not
            // yet visited.
            for (int i = crossSections.Count - 1; i > -1; i--)
            {
                crossSections[i].ClearCrossSection();
                crossSections.RemoveAt(i);
            }

            crossSections.Clear();

            NormalizeObjectCoordinate(1.0f, -1.0f);
            PrepareGrid(device, superiority, fontColor);
        }

        public void RemoveBorehole(Microsoft.DirectX.Direct3D.Device device, float superiority, int index, System.Drawing.Color fontColor)
        {
            // Removing a borehole still renormalizes and rebuilds the grid, like the other
            // removals.
            boreholes[index].ClearBorehole();
            boreholes.RemoveAt(index);

            NormalizeObjectCoordinate(1.0f, -1.0f);
            PrepareGrid(device, superiority, fontColor);
        }

        public void RemoveAllBoreholes(Microsoft.DirectX.Direct3D.Device device, float superiority, System.Drawing.Color fontColor)
        {
            for (int i = boreholes.Count - 1; i > -1; i--)
            {
                boreholes[i].ClearBorehole();
                boreholes.RemoveAt(i);
            }

            boreholes.Clear();

            NormalizeObjectCoordinate(1.0f, -1.0f);
            PrepareGrid(device, superiority, fontColor);
        }

        /// <summary>
        /// Views are stored camera states, so removing one needs no renormalization or grid
        /// rebuild.
        /// </summary>
        public void RemoveView(int index)
        {
            views.RemoveAt(index);
        }

        public void RemoveAllViews()
        {
            views.Clear();
        }

        /// <summary>
        /// Disposes meshes and textures, empties every list except views, zeroes the four box
        /// vectors and clears the grid's contents.
        /// </summary>
        public void ClearScene()
        {
            ClearBorehole();
            ClearCrossSection();
            ClearObjects();
            ClearTexture();
            ClearVariable();
            ClearGrid();
        }

        /// <summary>
        /// Disposes meshes only; ClearObjects empties the list right after.
        /// </summary>
        private void ClearMeshes()
        {
            for (int i = 0; i < objects3D.Count; i++ )
                objects3D[i].mesh.Dispose();
        }

        private void ClearBorehole()
        {
            for (int i = 0; i < boreholes.Count; i++)
                boreholes[i].ClearBorehole();

            boreholes.Clear();
        }

        private void ClearCrossSection()
        {
            for (int i = 0; i < crossSections.Count; i++)
                crossSections[i].ClearCrossSection();

            crossSections.Clear();
        }

        private void ClearObjects()
        {
            ClearMeshes();
            objects3D.Clear();
        }

        /// <summary>
        /// texture is disposed under the bitmap's null check, so the two are expected to be set
        /// together; nulling both makes a second call do nothing.
        /// </summary>
        private void ClearTexture()
        {
            if (bitmapTexture != null)
            {
                texture.Dispose();
                texture = null;
                bitmapTexture.Dispose();
                bitmapTexture = null;
            }
        }

        /// <summary>
        /// The boxes stay zero until the next normalization.
        /// </summary>
        private void ClearVariable()
        {
            max.X = 0.0f;
            max.Y = 0.0f;
            max.Z = 0.0f;
            min.X = 0.0f;
            min.Y = 0.0f;
            min.Z = 0.0f;
            nmax.X = 0.0f;
            nmax.Y = 0.0f;
            nmax.Z = 0.0f;
            nmin.X = 0.0f;
            nmin.Y = 0.0f;
            nmin.Z = 0.0f;
        }

        /// <summary>
        /// Releases the grid's contents but keeps the Grid reference; the next PrepareGrid replaces
        /// it with a new one.
        /// </summary>
        private void ClearGrid()
        {
            if (grid != null)
                grid.ClearGrid();
        }
    }
}
