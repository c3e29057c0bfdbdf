/*
 * Builds a vertical cross-section picture along a line drawn across a normalized 3D geological
 * scene, and saves and loads it in a binary stream. The constructor samples the line into closely
 * spaced points. CreateSubCrossSection then casts a downward ray at each point through the scene's
 * BUILDING and FAULT meshes and turns the hit heights into coloured quads and red fault lines. It
 * renders each set offscreen into a 1024-pixel bitmap, merges the two into one texture, and builds
 * a textured vertical quad. The point list, the per-column hit lists and the picture lists stay
 * index-aligned through every step, and the trimming step keeps that alignment on both ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.ComponentModel;
using System.Drawing.Imaging;


namespace Geo3D
{
    public class SubCrossSection
    {
        /// <summary>
        /// Endpoints in real scene coordinates. They are derived from the normalized endpoints
        /// through GeoUTIL.NormalizeValue with the scene's bounds, and CreateSurface uses them for
        /// subCrossSectionSurface.
        /// </summary>
        public float xStart;
        public float yStart;
        public float xEnd;
        public float yEnd;

        /// <summary>
        /// Endpoints in the scene's normalized space. The rays, the sampled points and the section
        /// length all use this space, and these are the only endpoint values written to a saved
        /// stream.
        /// </summary>
        public float xNormalizedStart;
        public float yNormalizedStart;
        public float xNormalizedEnd;
        public float yNormalizedEnd;

        /// <summary>
        /// Vertical extent of the section. The normalized pair is the highest and lowest hit
        /// height, and the pair without the prefix is that pair converted with the scene's Z
        /// bounds.
        /// </summary>
        public float zMax;
        public float zMin;
        public float zNormalizedMax;
        public float zNormalizedMin;

        /// <summary>
        /// Straight-line distance between the normalized endpoints after trimming, so it is in
        /// normalized units.
        /// </summary>
        public float lengthSubCrossSection;

        /// <summary>
        /// The bitmap holds the filtered formation render with the fault render merged in. Both
        /// textures are built from that one bitmap.
        /// </summary>
        public Bitmap subCrossSectionBitmap;
        public Texture subCrossSectionTexture2D;
        public Texture subCrossSectionTexture3D;

        /// <summary>
        /// Sample points along the line, one for each picture column. Trimming in
        /// RemoveEmptySectionData removes entries here in step with sectionData.
        /// </summary>
        public List<PointF> subCrossSectionNormalizedPoints;
        /// <summary>
        /// One inner list per kept column. Each array is a six-vertex polygon, drawn as two
        /// triangles, whose vertex Y holds a normalized height.
        /// </summary>
        private List<List<CustomVertex.PositionColored[]>> subCrossSectionPicture;
        /// <summary>
        /// One inner list per FAULT object. Each array is a two-vertex line joining neighbouring
        /// columns.
        /// </summary>
        private List<List<CustomVertex.PositionColored[]>> subCrossSectionPictureForFault;
        /// <summary>
        /// Two triangles of six vertices each, for the vertical quad: one set in real coordinates
        /// and one in normalized coordinates, which carries texture coordinates and a normal.
        /// </summary>
        public CustomVertex.PositionNormalTextured[] subCrossSectionSurface;
        public CustomVertex.PositionNormalTextured[] subCrossSectionNormalizeSurface;
        
        /// <summary>
        /// Leaves every list unallocated. LoadSubCrossSection allocates all the lists, surfaces,
        /// the bitmap and the textures itself, so this constructor is enough before loading.
        /// </summary>
        public SubCrossSection()
        {

        }

        /// <summary>
        /// The normalized endpoints come first in the parameter list and the real ones second,
        /// which is the reverse of the field order.
        /// </summary>
        public SubCrossSection(float xNormalizedStart, float yNormalizedStart, float xNormalizedEnd, float yNormalizedEnd, float xStart, float yStart, float xEnd, float yEnd)
        {
            this.xStart = xStart;
            this.yStart = yStart;
            this.xEnd = xEnd;
            this.yEnd = yEnd;

            this.xNormalizedStart = xNormalizedStart;
            this.yNormalizedStart = yNormalizedStart;
            this.xNormalizedEnd = xNormalizedEnd;
            this.yNormalizedEnd = yNormalizedEnd;

            
            // Both picture lists must exist before CreateSubCrossSection, because
            // MakeSubCrossSection and PrepareObjectCrossSectionForFault only append to them.
            subCrossSectionPicture = new List<List<CustomVertex.PositionColored[]>>();
            subCrossSectionPictureForFault = new List<List<CustomVertex.PositionColored[]>>();

            // Runs after the normalized fields are set, because the sampling reads them.
            ComputeLineList();
        }

        /// <summary>
        /// Fills subCrossSectionNormalizedPoints with points spaced 0.001 apart along whichever
        /// axis changes more, so a steep line does not leave large gaps. For example, (0,0) to
        /// (0.5,0.2) gives an angle of about 21.8°, so x steps from 0 to 0.5 with y = 0.4·x, which
        /// is about 501 points. If both endpoints are equal, the angle is 90, the y slope is 0, and
        /// the descending loop adds a single point.
        /// </summary>
        private void ComputeLineList()
        {
            float slope = System.Single.NaN;
            subCrossSectionNormalizedPoints = new List<PointF>();
            float xNormalizedStart = this.xNormalizedStart;
            float xNormalizedEnd = this.xNormalizedEnd;
            float yNormalizedStart = this.yNormalizedStart;
            float yNormalizedEnd = this.yNormalizedEnd;


            // CalculateAngle returns 0 to 90 degrees, and an angle of exactly 45 takes the
            // inverted branch.
            double angle = CalculateAngle(xNormalizedStart, yNormalizedStart, xNormalizedEnd, yNormalizedEnd);
            if (angle < 45) //guarantees that slope is valid
            {
                if (xNormalizedEnd - xNormalizedStart != 0)
                {
                    // The slope here is dy/dx. For angles below 45 it lies between -1 and 1.
                    slope = (yNormalizedEnd - yNormalizedStart) / (xNormalizedEnd - xNormalizedStart);
                }
                else
                {
                    slope = 0;
                }

                    if (this.xNormalizedStart < this.xNormalizedEnd)
                {
                        // Each point comes from the start plus slope times the offset, not from
                        // the previous point, so slope error does not build up. The float step can
                        // still leave out the exact end point.
                        for (float j = xNormalizedStart; j <= xNormalizedEnd; j += 0.001f)
                        {
                            subCrossSectionNormalizedPoints.Add(new PointF(j, slope * (j - xNormalizedStart) + yNormalizedStart));
                        }
                }
                else
                {
                        // A line drawn right to left is sampled from its start, so the points keep
                        // the direction of the drawn line.
                        for (float j = xNormalizedStart; j >= xNormalizedEnd; j = j - 0.001f)
                        {
                            subCrossSectionNormalizedPoints.Add(new PointF(j, slope * (j - xNormalizedStart) + yNormalizedStart));
                        }
                    }
                }
            else //if angle > 45 we invert x by y
            {
                if (this.yNormalizedEnd - this.yNormalizedStart != 0)
                {
                    // In this branch the roles are swapped: the slope is dx/dy and y is the
                    // stepping axis. For angles of 45 or more, |dx/dy| is at most 1.
                    slope = (xNormalizedEnd - xNormalizedStart) / (yNormalizedEnd - yNormalizedStart);
                }
                else
                {
                    slope = 0;
                }

                    if (this.yNormalizedStart < this.yNormalizedEnd)
                {
                        for (float j = yNormalizedStart; j <= yNormalizedEnd; j = j + 0.001f)
                        {
                        // Points are still stored as (x, y). Only the axis that is stepped
                        // changes.
                        subCrossSectionNormalizedPoints.Add(new PointF(slope * (j - yNormalizedStart) + xNormalizedStart, j));
                        }
                    }
                else
                {
                        for (float j = yNormalizedStart; j >= yNormalizedEnd; j = j - 0.001f)
                        {
                         subCrossSectionNormalizedPoints.Add(new PointF(slope * (j - yNormalizedStart) + xNormalizedStart, j));
                     }
                }
            }
        }
        


        /// <summary>
        /// Returns the angle of the line against the x axis in degrees, from 0 to 90, whatever the
        /// direction. Both legs are absolute values, from the square root of their squares. For
        /// example, dx = 0.3 and dy = 0.3 gives atan(1) = π/4, which becomes 45. Equal x returns 90
        /// before y is tested, so a zero-length line counts as vertical.
        /// </summary>
        private double CalculateAngle(float x1, float y1, float x2, float y2)
        {
            if (x1 - x2 == 0) //vertical 
            {
                return 90;
            }
            //horizontal
            if (y1 - y2 == 0)
            {
                return 0;
            }
            // Taking the square root of a square gives the absolute difference, so the atan
            // argument is never negative.
            double cathX = Math.Sqrt((x1 - x2) * (x1 - x2));
            double cathY = Math.Sqrt((y1 - y2) * (y1 - y2));
            double tan;
            if (cathX != 0)
            {
                tan = Math.Atan(cathY / cathX);
            }
            else
            {
                tan = 90;
            }
            // Converts radians to degrees.
            return (180 * tan / Math.PI);
        }
          
        /// <summary>
        /// Returns 1 when a section was built and -1 when trimming leaves no column with a hit or
        /// fewer than three columns. The steps must run in this order. Sampling fills sectionData.
        /// The z range must be known before rendering, because it sets the projection. Trimming
        /// must come before both the polygon pass and the fault pass, so every column lines up with
        /// the same point. MakeSubCrossSection empties sectionData as it goes.
        /// </summary>
        public int CreateSubCrossSection(Device device, Scene3D scene3D, BackgroundWorker bW)
        {

            List<List<DistanceColor>> sectionData = new List<List<DistanceColor>>();
            int progress = 0;
            // Taken before trimming, so the progress steps in MakeSubCrossSection still add up to
            // the original point count.
            int totalPoints = subCrossSectionNormalizedPoints.Count;

            // Advances progress by one for each sample point.
            PrepareSubCrossSectionData(scene3D, sectionData, bW, ref progress);
            // Empty columns add nothing to the range, so it comes out the same before or after
            // trimming.
            ComputeZMaxMin(scene3D, sectionData);

            // Trimming also resets the start and end fields to the first and last columns with a
            // hit.
            if (RemoveEmptySectionData(scene3D, sectionData) == 1)
            {

            // Consumes sectionData, so the hit lists can't be used after this call.
            MakeSubCrossSection(scene3D, sectionData, totalPoints, bW, ref progress);

            // Mode 1 draws the formation polygons.
            subCrossSectionBitmap = RenderToTexture(device, scene3D, 1);
            // Holds the bitmap that was rendered first, so it can be disposed once KirschFilter
            // has returned its result.
            Bitmap unfiltered = subCrossSectionBitmap;
            subCrossSectionBitmap = ExtBitmap.KirschFilter(subCrossSectionBitmap, 0, false);
            unfiltered.Dispose();
            
           
                // Returns 1 whenever the scene has at least one FAULT object, even if no ray hit
                // it, and then fault lines are rendered and merged. With no fault objects the
                // formation bitmap is used on its own.
                if (PrepareSubCrossSectionDataForFault(scene3D, bW, ref progress) == 1)
            {
                Bitmap faultBitmap = RenderToTexture(device, scene3D, 2);
                Bitmap faultLines = faultBitmap;
                faultBitmap = ExtBitmap.KirschFilter(faultBitmap, 1, false);
                faultLines.Dispose();
                // Draws the fault bitmap onto subCrossSectionBitmap in place, so the fault bitmap
                // can be disposed right after.
                GeoUTIL.AddTwoBitmaps(subCrossSectionBitmap, faultBitmap, 1024, bW, ref progress);
                faultBitmap.Dispose();
            }

                // The textures are built from the merged bitmap, so faults appear in the 3D and 2D views.
                subCrossSectionTexture3D = GeoUTIL.PrepareTextureFromBitmap(device,subCrossSectionBitmap);
                // Two separate texture objects come from the same bitmap, so each view can dispose
                // its own.
                subCrossSectionTexture2D = GeoUTIL.PrepareTextureFromBitmap(device, subCrossSectionBitmap);
            // The surface needs the trimmed endpoints and the z range set above.
            CreateSurface(scene3D);
            return 1;
            }

            // Reached when no column has a hit or fewer than three columns are left. No bitmap,
            // texture or surface is built in that case.
            return -1; //not intersect a borehole

        }



        /// <summary>
        /// For every sample point, casts a ray straight down from z = 2 and gathers the hits on
        /// every BUILDING mesh into one list for that column. Each list also records the object
        /// index and colour. A list is added even when it is empty, so sectionData[p] always
        /// matches subCrossSectionNormalizedPoints[p].
        /// </summary>
        private void PrepareSubCrossSectionData(Scene3D scene3D, List<List<DistanceColor>> sectionData, BackgroundWorker bW, ref int progress)
        {
            Vector3 direction = new Vector3(0, 0, -1); // from z = 2 until 0
            IntersectInformation[] allHits;

            for (int p = 0; p < this.subCrossSectionNormalizedPoints.Count; p++)
            {
                // Starting at z = 2 keeps the ray above the normalized scene, and
                // PrepareBoreholeData turns hit distances into heights from this same origin.
                Vector3 raySection = new Vector3(this.subCrossSectionNormalizedPoints[p].X, this.subCrossSectionNormalizedPoints[p].Y,2);
                List<DistanceColor> boreholeSection = new List<DistanceColor>();

                for (int i = 0; i < scene3D.objects3D.Count; i++)
                {
                    // Only BUILDING objects add to the formation polygons. FAULT objects are
                    // handled in their own pass.
                    if (scene3D.objects3D[i].type == OBJ_TYPE.BUILDING) //borehole
                    {
                        // Intersect reports every crossing of the mesh along the ray, so a closed
                        // body gives an entry hit and an exit hit.
                        if (scene3D.objects3D[i].mesh.Intersect(raySection, direction, out allHits)) //data with normalized numbers
                        {
                            PrepareBoreholeData(allHits, boreholeSection, scene3D.objects3D[i].color, i);
                        }
                    }
                }

                if (boreholeSection.Count > 0)
                {
                    // Sorted with DistanceColor's own ordering. MakeSubCrossSection depends on
                    // this order when it pairs each hit with the next one of the same colour.
                    boreholeSection.Sort();
                }

                // Empty lists are kept on purpose. RemoveEmptySectionData trims them only from the
                // two ends.
                sectionData.Add(boreholeSection);
                // Reports the current value first and then increments it, so the first report is
                // the value passed in.
                bW.ReportProgress(progress);
                progress++;

                
            }
        }

        /// <summary>
        /// Scans every hit height to find the highest and lowest, then converts both with the
        /// scene's Z bounds. With no hits at all the fields keep Single.MinValue and
        /// Single.MaxValue. CreateSubCrossSection then returns -1 before anything uses them.
        /// </summary>
        private void ComputeZMaxMin(Scene3D scene3D, List<List<DistanceColor>> sectionData)
        {
            // These start values make the first hit become both the maximum and the minimum.
            this.zNormalizedMax = Single.MinValue;
            this.zNormalizedMin = Single.MaxValue;

            for (int i = 0; i < sectionData.Count; i++)
            {
                for (int k = 0; k < sectionData[i].Count; k++)
                {
                    if (sectionData[i][k].distance > this.zNormalizedMax)
                    {
                        this.zNormalizedMax = sectionData[i][k].distance;
                    }

                    if (sectionData[i][k].distance < this.zNormalizedMin)
                    {
                        this.zNormalizedMin = sectionData[i][k].distance;
                    }
                }
            }

            // The value is followed by the scene's max and min, then its nmax and nmin.
            // LoadSubCrossSection and RemoveEmptySectionData pass the same argument order.
            this.zMax = GeoUTIL.NormalizeValue(this.zNormalizedMax, scene3D.max.Z, scene3D.min.Z, scene3D.nmax.Z, scene3D.nmin.Z);
            this.zMin = GeoUTIL.NormalizeValue(this.zNormalizedMin, scene3D.max.Z, scene3D.min.Z, scene3D.nmax.Z, scene3D.nmin.Z);

        }

        //for faults
        private int PrepareSubCrossSectionDataForFault(Scene3D scene3D, BackgroundWorker bW, ref int progress)
        {
            // Casts the same downward rays against each FAULT mesh, building one column list per
            // fault over the trimmed sample points, so fault columns line up with formation
            // columns. Returns -1 only when the scene has no FAULT object at all.
            Vector3 direction = new Vector3(0, 0, -1); // from z = 2 until 0
            IntersectInformation[] allHits;
            // Indexed by fault, then by column, then by crossing.
            List<List<List<DistanceColor>>> subCrossSectionForAllFault = new List<List<List<DistanceColor>>>();

            for (int i = 0; i < scene3D.objects3D.Count; i++)
            {
                // Progress is reported for every scene object, not only for faults, so the counter
                // grows by objects3D.Count here.
                if (scene3D.objects3D[i].type == OBJ_TYPE.FAULT) //fault
                {
                   List<List<DistanceColor>> subCrossSectionForFault = new List<List<DistanceColor>>();
                    for (int p = 0; p < this.subCrossSectionNormalizedPoints.Count; p++)
                    {
                        List<DistanceColor> sectionPoints = new List<DistanceColor>();
                        Vector3 raySection = new Vector3(this.subCrossSectionNormalizedPoints[p].X, this.subCrossSectionNormalizedPoints[p].Y,2);

                        if (scene3D.objects3D[i].mesh.Intersect(raySection, direction, out allHits)) //data with normalized numbers
                        {
                            PrepareBoreholeData(allHits, sectionPoints, scene3D.objects3D[i].color, i);
                        }

                        // Sorted so that the k-th crossing of one column meets the k-th of the next
                        sectionPoints.Sort();
                        subCrossSectionForFault.Add(sectionPoints);
                    }
                    // Every fault has the same column count, because each is built from the same
                    // point list. PrepareObjectCrossSectionForFault depends on that when it reads
                    // the width from entry 0.
                    subCrossSectionForAllFault.Add(subCrossSectionForFault);

                }
                bW.ReportProgress(progress);
                progress++;

            }

            // The -1 tells CreateSubCrossSection to skip the fault render and the bitmap merge.
            if (subCrossSectionForAllFault.Count > 0)
            {
                PrepareObjectCrossSectionForFault(scene3D, subCrossSectionForAllFault);
            }
            else
            {
                return -1;
            }

            return 1;

        }
       
        /// <summary>
        /// Turns each fault's per-column crossings into red line segments. Each segment spans one
        /// column width in x, from -1 to 1 across the picture, and goes from a crossing's height to
        /// the same-numbered crossing in the next column. The last column is never a segment start,
        /// so n columns give at most n - 1 segments for each crossing index.
        /// </summary>
        private void PrepareObjectCrossSectionForFault(Scene3D scene3D, List<List<List<DistanceColor>>> subCrossSectionForAllFault)
        {
            float xStart, slice, zStart, zFinish;
          
            // The picture spans x from -1 to 1, so each column is 2/n wide. For example, 500
            // columns gives a width of 0.004.
            slice = 2f / subCrossSectionForAllFault[0].Count;

            for (int i = 0; i < subCrossSectionForAllFault.Count; i++)
            {
                // Every fault starts again at the left edge, x = -1.
                xStart = -1;
                List<CustomVertex.PositionColored[]> subCrossSection = new List<CustomVertex.PositionColored[]>();
                for (int j = 0; j < subCrossSectionForAllFault[i].Count - 1; j++)
                {
                    for (int k = 0; k < subCrossSectionForAllFault[i][j].Count; k++)
                    {
                        // Each crossing joins the same crossing of the next column. When the next
                        // column has no such hit, zFinish stays at zStart and the segment is drawn
                        // flat.
                        zStart = subCrossSectionForAllFault[i][j][k].distance;
                        zFinish = subCrossSectionForAllFault[i][j][k].distance;

                        if (subCrossSectionForAllFault[i][j + 1].Count > k)
                        {
                            zFinish = subCrossSectionForAllFault[i][j + 1][k].distance;
                        }
                        
                        // One entry here is one two-vertex line, which RenderToTexture draws as a
                        // one-primitive LineList.
                        subCrossSection.Add(GeoUTIL.MakeLine(xStart, xStart + slice, zStart, zFinish, 1,Color.Red.ToArgb()));
                    }

                    // Advances once per column, even when the column had no crossings, so x stays
                    // tied to the column index.
                    xStart += slice;
                }

                subCrossSectionPictureForFault.Add(subCrossSection);
            }

        }

        //Used for both formation and structure files
        private void PrepareBoreholeData(IntersectInformation[] allHits, List<DistanceColor> borehole, Color color, int i)
        {
            // Turns ray distances into heights. The ray starts at z = 2 and points down along -z
            // with unit length, so a hit at distance 0.5 is at height 1.5. Every hit gets the
            // object index i and the object colour, whether it comes from a formation or a fault
            // mesh.
            for (int k = 0; k < allHits.Length; k++)
            {
                borehole.Add(new DistanceColor(i, 2 - allHits[k].Dist, color));
            }
        }

        /// <summary>
        /// Builds the coloured polygons column by column. It takes the first remaining hit, finds
        /// the next hit with the same ARGB colour, and fills the height range between them. For
        /// example, a column [red 0.2, blue 0.5, red 0.7, blue 0.9] gives a red band from 0.2 to
        /// 0.7, then a blue band from 0.5 to 0.9. A hit with no partner of its own colour is
        /// dropped.
        /// </summary>
        private void MakeSubCrossSection(Scene3D scene3D, List<List<DistanceColor>> sectionData, int totalPoints, BackgroundWorker bW, ref int progress)
        {
            int correct_z;
            float leftData, rightData;
            // Same x layout as the fault lines: columns 2/n wide from -1 to 1, with Y carrying the
            // height, so both renders line up under one projection.
            float xStart = -1, slice = 2f / sectionData.Count;
            float temp_progress = progress;
            // Spreads the original point count over the kept columns. For example, 1000 points
            // with 800 kept columns gives steps of 1.25, so progress ends where it would have
            // without trimming.
            float step_progress = (float)totalPoints / sectionData.Count;

            for (int i = 0; i < sectionData.Count; i++)
            {
                List<CustomVertex.PositionColored[]> sett = new List<CustomVertex.PositionColored[]>();
                // Removes entries until the column is empty. Each pass removes one or two hits, so
                // the loop always ends.
                while (sectionData[i].Count > 0)
                {
                    leftData = sectionData[i][0].distance;
                    // Starts at index 1, so the first hit is never matched with itself. If no
                    // match is found, correct_z ends equal to Count.
                    for (correct_z = 1; correct_z < sectionData[i].Count; correct_z++)
                    {
                        if (sectionData[i][0].color.ToArgb() == sectionData[i][correct_z].color.ToArgb())
                        {
                            break;
                        }
                    }

                    if (correct_z < sectionData[i].Count) //found color in on the side
                    {
                        rightData = sectionData[i][correct_z].distance;
                        // Index 0 is always the lower-ordered hit of the pair, so leftData and
                        // rightData follow the column's sort order.
                        sett.Add(GeoUTIL.MakePolygon2D(xStart, leftData, 1, xStart + slice, rightData, 1, sectionData[i][0].color.ToArgb()));

                        // The matching index is removed first. It is higher than 0, so removing
                        // index 0 first would shift it down by one and the wrong entry would be
                        // removed.
                        sectionData[i].RemoveAt(correct_z);
                        sectionData[i].RemoveAt(0);

                    }
                    else
                    {
                        // An unpaired hit, such as a single surface crossing, makes no polygon.
                        sectionData[i].RemoveAt(0);
                    }
                }
                xStart += slice;

                subCrossSectionPicture.Add(sett);
                bW.ReportProgress(progress);
                temp_progress += step_progress;
                // Keeps the fractional progress in a float, so the rounding done by the int cast
                // does not build up.
                progress = (int)temp_progress;
            }

        }

        /// <summary>
        /// Trims columns with no hits from both ends, keeping subCrossSectionNormalizedPoints in
        /// step. It resets the endpoint fields to the first and last kept points and returns 1, or
        /// -1 when nothing has a hit or fewer than three columns are left. The length is computed
        /// either way, from whatever endpoints the fields then hold.
        /// </summary>
        private int RemoveEmptySectionData(Scene3D scene3D, List<List<DistanceColor>> sectionData)
        {
            int check = 1;
            //Remove the data from the subcross section file
            while (sectionData[0].Count == 0)
            {
                // Removes the point before the column so that both lists keep the same length and
                // stay aligned.
                this.subCrossSectionNormalizedPoints.RemoveAt(0);

                sectionData.RemoveAt(0);

                if (sectionData.Count == 0)
                {
                    check = -1;
                    break; //The section does not overlap any layer.
                }

            }

            // Only reached with at least one non-empty column left, so element 0 exists here.
            if (check == 1)
            {
                this.xStart = GeoUTIL.NormalizeValue(subCrossSectionNormalizedPoints[0].X, scene3D.max.X, scene3D.min.X, scene3D.nmax.X, scene3D.nmin.X);
                this.yStart = GeoUTIL.NormalizeValue(subCrossSectionNormalizedPoints[0].Y, scene3D.max.Y, scene3D.min.Y, scene3D.nmax.Y, scene3D.nmin.Y);

                //Save normalized values too
                this.xNormalizedStart = subCrossSectionNormalizedPoints[0].X;
                this.yNormalizedStart = subCrossSectionNormalizedPoints[0].Y;

                // This loop always stops: the first column is known to have a hit, so trimming
                // can't empty the list.
                while (sectionData[sectionData.Count - 1].Count == 0)//remove the data that doest have the color of the boreholes
                {
                    this.subCrossSectionNormalizedPoints.RemoveAt(sectionData.Count - 1);
                    sectionData.RemoveAt(sectionData.Count - 1);
                }

                // The two lists have the same length, so Count - 1 is the last point in both.
                this.xEnd = GeoUTIL.NormalizeValue(subCrossSectionNormalizedPoints[sectionData.Count - 1].X, scene3D.max.X, scene3D.min.X,
                    scene3D.nmax.X, scene3D.nmin.X);
                this.yEnd = GeoUTIL.NormalizeValue(subCrossSectionNormalizedPoints[sectionData.Count - 1].Y, scene3D.max.Y, scene3D.min.Y, scene3D.nmax.Y, scene3D.nmin.Y);

                this.xNormalizedEnd = subCrossSectionNormalizedPoints[sectionData.Count - 1].X;
                this.yNormalizedEnd = subCrossSectionNormalizedPoints[sectionData.Count - 1].Y;
                               
                // Three columns is the minimum this code accepts before it builds a section.
                if (sectionData.Count < 3)
                {
                    check = -1; //not enough points for the subcrosssection
                }
            }

            // For example, a start at (0,0) and an end at (0.3,0.4) give a length of 0.5.
            this.lengthSubCrossSection = (float)Math.Sqrt(((this.xNormalizedStart - this.xNormalizedEnd) * (this.xNormalizedStart - this.xNormalizedEnd)) +
                ((this.yNormalizedStart - this.yNormalizedEnd) * (this.yNormalizedStart - this.yNormalizedEnd)));

            return check;
        }

        /// <summary>
        /// Draws the formation polygons (type 1) or the fault lines (type 2) into a 1024×1024
        /// offscreen target with a transparent clear. It reads the result back as a BMP stream,
        /// converts it with GeoUTIL.FastPrepareBitmapWithAlphaChannel, and returns that bitmap. All
        /// the Direct3D objects made here are disposed before it returns. Other type values give an
        /// empty picture.
        /// </summary>
        private Bitmap RenderToTexture(Device device, Scene3D scene3D, int type)
        {
            //create render offscreen
            int widthAndHeight = 1024;
            // The last two arguments give the render target a depth buffer of format D24X8.
            RenderToSurface rendersurface = new RenderToSurface(device, widthAndHeight, widthAndHeight, Format.A8R8G8B8, true, DepthFormat.D24X8);

            // we are rendering to this surface  
            Texture renderTexture = new Texture(device, widthAndHeight, widthAndHeight, 1, Usage.None, Format.A8R8G8B8, Pool.Default);

            //declare a new surface that is equal of the level of the surface that we want
            Surface surface = renderTexture.GetSurfaceLevel(0); //0 is the standard surface level
            

            //prepares the renderer texture for rendering
            rendersurface.BeginScene(surface);
          
            //clear the texture
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, System.Drawing.Color.FromArgb(0,0,0,0),1, 0);

            // These device states and transforms are not restored, so they stay set on the shared
            // device after this returns.
            device.RenderState.Lighting = false;
            device.RenderState.CullMode = Cull.None;
            // The orthographic view maps x from -1 to 1 and the height range zNormalizedMin to
            // zNormalizedMax onto the whole image. The column layout and the hit heights therefore
            // fill it exactly, and the image's top edge is zNormalizedMax.
            device.Transform.Projection = Matrix.OrthoOffCenterRH(-1, 1, this.zNormalizedMin, this.zNormalizedMax, 1, 1000);

            device.VertexFormat = VertexFormats.Position | VertexFormats.Diffuse;
            // The vertices are built with z = 1, so moving them to z = -3 keeps them between the
            // near plane of 1 and the far plane of 1000.
            device.Transform.World = Matrix.Translation(0, 0, -3);



            // The type checks are separate ifs, so only the selected picture list is drawn.
            if (type == 1)
            {
                for (int i = 0; i < this.subCrossSectionPicture.Count; i++)
                {
                    for (int k = 0; k < this.subCrossSectionPicture[i].Count; k++)
                    {                        
                        // Two triangles, which is the six-vertex polygon made by MakePolygon2D.
                        device.DrawUserPrimitives(PrimitiveType.TriangleList, 2, this.subCrossSectionPicture[i][k]);
                    }
                }
            }
                                  
            if (type == 2)
            {
                for (int i = 0; i < this.subCrossSectionPictureForFault.Count; i++)
                {

                    for (int k = 0; k < this.subCrossSectionPictureForFault[i].Count; k++) //rendering the surface
                    {
                        // One line primitive, which is the two vertices of a fault segment.
                        device.DrawUserPrimitives(PrimitiveType.LineList, 1, this.subCrossSectionPictureForFault[i][k]);
                    }
                }
            }
           
            
            //  Once we are done with everything that we want to render on the surface: 
            rendersurface.EndScene(Filter.None); 

            //We save the projection of the surface as bitmap and get it back as bitmap
            GraphicsStream gStream = SurfaceLoader.SaveToStream(ImageFileFormat.Bmp, surface);
            // The Bitmap loaded from the stream is held in read, so it can be disposed once the
            // alpha-prepared bitmap has been made from it.
            Bitmap bit = (Bitmap)Bitmap.FromStream(gStream);
            Bitmap read = bit;

            // The bitmap this returns is the one handed to the caller, and the loaded original is
            // disposed below.
            bit = GeoUTIL.FastPrepareBitmapWithAlphaChannel(bit);

            // The picture is copied out, so the offscreen target and the stream are freed
            read.Dispose();
            gStream.Dispose();
            surface.Dispose();
            renderTexture.Dispose();
            rendersurface.Dispose();

            return bit;

        }


        /// <summary>
        /// Builds the vertical quad the texture goes on. The quad is two triangles running from the
        /// start to the end point, with zMax at the top edge and zMin at the bottom. It is built
        /// twice: once in real coordinates and once in normalized coordinates with UVs and a
        /// normal.
        /// </summary>
        private void CreateSurface(Scene3D scene3D)
        {
            // Only positions are set for the real-coordinate surface. Its normals and UVs keep
            // their default values.
            this.subCrossSectionSurface = new CustomVertex.PositionNormalTextured[6];

            //we can not use the normalied values because they might have big imprecision if we do the opengl normalized (from nxmaxnxmin to nyman nymin we need to do ... there are too many things that we have to change on all the algorithms like the surface
            //if we use normalized value they are in fact diferrent and when we apply the projected cross section on the surface it wont fit  because the normalized part affects it)
            this.subCrossSectionSurface[0].Position = new Vector3(this.xStart, this.yStart, this.zMax);
            this.subCrossSectionSurface[1].Position = new Vector3(this.xEnd, this.yEnd, this.zMin);
            this.subCrossSectionSurface[2].Position = new Vector3(this.xStart, this.yStart, this.zMin);

            this.subCrossSectionSurface[3].Position = new Vector3(this.xStart, this.yStart, this.zMax);
            this.subCrossSectionSurface[4].Position = new Vector3(this.xEnd, this.yEnd, this.zMax);
            this.subCrossSectionSurface[5].Position = new Vector3(this.xEnd, this.yEnd, this.zMin);

            //now the normalized surface
            this.subCrossSectionNormalizeSurface = new CustomVertex.PositionNormalTextured[6];

            // These three vertices are the top and bottom at the start and the bottom at the end.
            // Their edge vectors span the quad's plane.
            Vector3 v1 = new Vector3(this.xNormalizedStart, this.yNormalizedStart, this.zNormalizedMax);
            Vector3 v2 = new Vector3(this.xNormalizedEnd, this.yNormalizedEnd, this.zNormalizedMin);
            Vector3 v3 = new Vector3(this.xNormalizedStart, this.yNormalizedStart, this.zNormalizedMin);
            
            // Both edges are measured from the bottom-start corner. Crossing the vertical edge
            // with the edge along the line gives a horizontal normal at right angles to the
            // section line.
            v1.Subtract(v3);
            v2.Subtract(v3);
            // One normal is shared by all six vertices, which is enough because the quad is flat.
            Vector3 normal = Vector3.Cross(v1, v2);


            this.subCrossSectionNormalizeSurface[0].Position = new Vector3(this.xNormalizedStart, this.yNormalizedStart, this.zNormalizedMax);
            // UVs put the texture's left edge at the start point and its top edge at
            // zNormalizedMax. This matches the rendered image, whose top is the height maximum.
            this.subCrossSectionNormalizeSurface[0].Tu = 0;
            this.subCrossSectionNormalizeSurface[0].Tv = 0;
            this.subCrossSectionNormalizeSurface[0].Normal = Vector3.Normalize(normal);
            this.subCrossSectionNormalizeSurface[1].Position = new Vector3(this.xNormalizedEnd, this.yNormalizedEnd, this.zNormalizedMin);
            this.subCrossSectionNormalizeSurface[1].Tu = 1;
            this.subCrossSectionNormalizeSurface[1].Tv = 1;
            this.subCrossSectionNormalizeSurface[1].Normal = Vector3.Normalize(normal); 
            this.subCrossSectionNormalizeSurface[2].Position = new Vector3(this.xNormalizedStart, this.yNormalizedStart, this.zNormalizedMin);
            this.subCrossSectionNormalizeSurface[2].Tu = 0;
            this.subCrossSectionNormalizeSurface[2].Tv = 1;
            this.subCrossSectionNormalizeSurface[2].Normal = Vector3.Normalize(normal);

            this.subCrossSectionNormalizeSurface[3].Position = new Vector3(this.xNormalizedStart, this.yNormalizedStart, this.zNormalizedMax);
            this.subCrossSectionNormalizeSurface[3].Tu = 0;
            this.subCrossSectionNormalizeSurface[3].Tv = 0;
            this.subCrossSectionNormalizeSurface[3].Normal = Vector3.Normalize(normal);
            // The second triangle adds the top-end corner at UV (1,0), which finishes the quad.
            this.subCrossSectionNormalizeSurface[4].Position = new Vector3(this.xNormalizedEnd, this.yNormalizedEnd, this.zNormalizedMax);
            this.subCrossSectionNormalizeSurface[4].Tu = 1;
            this.subCrossSectionNormalizeSurface[4].Tv = 0;
            this.subCrossSectionNormalizeSurface[4].Normal = Vector3.Normalize(normal);
            this.subCrossSectionNormalizeSurface[5].Position = new Vector3(this.xNormalizedEnd, this.yNormalizedEnd, this.zNormalizedMin);
            this.subCrossSectionNormalizeSurface[5].Tu = 1;
            this.subCrossSectionNormalizeSurface[5].Tv = 1;
            this.subCrossSectionNormalizeSurface[5].Normal = Vector3.Normalize(normal);          

        }

        /// <summary>
        /// Empties the point and picture lists and disposes the bitmap and both textures. The
        /// fields still hold references to the disposed objects afterward.
        /// </summary>
        public void ClearSubCrossSection()
        {
            this.subCrossSectionNormalizedPoints.Clear();
                        
            for (int i = 0; i < this.subCrossSectionPicture.Count; i++)
            {
                for (int k = 0; k < this.subCrossSectionPicture[i].Count; k++)
                {
                    this.subCrossSectionPicture[i].Clear();
                }
            }
            this.subCrossSectionPicture.Clear();

            for (int i = 0; i < this.subCrossSectionPictureForFault.Count; i++)
            {
                for (int k = 0; k < this.subCrossSectionPictureForFault[i].Count; k++)
                {
                    this.subCrossSectionPictureForFault[i].Clear();
                }
            }
            this.subCrossSectionPictureForFault.Clear();

            // The null checks cover an object that was constructed but never built or loaded.
            if (this.subCrossSectionBitmap != null)
            {
                this.subCrossSectionBitmap.Dispose();
            }

            if (this.subCrossSectionTexture2D != null)
            {
                this.subCrossSectionTexture2D.Dispose();
            }
            if (this.subCrossSectionTexture3D != null)
            {
                this.subCrossSectionTexture3D.Dispose();
            }

        }

        /// <summary>
        /// Reads the exact layout SaveSubCrossSection writes, in the same order. Only normalized
        /// values are stored, so the real endpoints, the z range and the real surface are all
        /// rebuilt from the scene's current bounds. The reader must be positioned at the start of a
        /// record written by SaveSubCrossSection.
        /// </summary>
        public void LoadSubCrossSection(Device device, Scene3D scene3D, BinaryReader bf)
        {
            // Four floats: start x and y, then end x and y.
            this.xNormalizedStart = bf.ReadSingle();
            this.yNormalizedStart = bf.ReadSingle();
            this.xNormalizedEnd = bf.ReadSingle();
            this.yNormalizedEnd = bf.ReadSingle();

            // The real endpoints are not stored, so they are derived again here from the
            // normalized ones.
            this.xStart = GeoUTIL.NormalizeValue(this.xNormalizedStart, scene3D.max.X, scene3D.min.X, scene3D.nmax.X, scene3D.nmin.X);
            this.yStart = GeoUTIL.NormalizeValue(this.yNormalizedStart, scene3D.max.Y, scene3D.min.Y, scene3D.nmax.Y, scene3D.nmin.Y);

            this.xEnd = GeoUTIL.NormalizeValue(this.xNormalizedEnd, scene3D.max.X, scene3D.min.X, scene3D.nmax.X, scene3D.nmin.X);
            this.yEnd = GeoUTIL.NormalizeValue(this.yNormalizedEnd, scene3D.max.Y, scene3D.min.Y, scene3D.nmax.Y, scene3D.nmin.Y);

            // The saved length comes next, before the point count.
            this.lengthSubCrossSection = bf.ReadSingle();

            this.subCrossSectionNormalizedPoints = new List<PointF>();
            // The point count is an Int32, followed by an x,y float pair for each point.
            int subCrossSectionNormalizedPointsSize = bf.ReadInt32();
            for (int k = 0; k < subCrossSectionNormalizedPointsSize; k++)
            {
                this.subCrossSectionNormalizedPoints.Add(new PointF(bf.ReadSingle(), bf.ReadSingle()));
            }

            this.subCrossSectionPicture = new List<List<CustomVertex.PositionColored[]>>();
            // Number of columns, then for each one a polygon count, then six vertices per polygon.
            int s = bf.ReadInt32();
            for (int i = 0; i < s; i++)
            {
                List<CustomVertex.PositionColored[]> sett = new List<CustomVertex.PositionColored[]>();
                int k = bf.ReadInt32();
                    for (int j = 0; j < k; j++)
                    {
                        CustomVertex.PositionColored[] mesh = new CustomVertex.PositionColored[6];
                        for (int c = 0; c < 6; c++)
                        {
                            
                            // Each vertex is stored as colour, then X, Y and Z, in the same order
                            // SaveSubCrossSection writes them.
                            mesh[c].Color = bf.ReadInt32();
                            mesh[c].X = bf.ReadSingle();
                            mesh[c].Y = bf.ReadSingle();
                            mesh[c].Z = bf.ReadSingle();

                        }
                        sett.Add(mesh);

                    }
                    this.subCrossSectionPicture.Add(sett);
                                   
            }

            // The z range is not stored. It is rebuilt from the polygon vertices' Y values, since
            // Y carries the normalized height in the picture.
            this.zNormalizedMax = Single.MinValue;
            this.zNormalizedMin = Single.MaxValue;
            for (int i = 0; i < this.subCrossSectionPicture.Count; i++)
            {
                for (int j = 0; j < this.subCrossSectionPicture[i].Count; j++)
                {
                    for (int k = 0; k < 6; k++)
                    {
                        // Every one of the six vertices is checked, so the result is the extreme
                        // band edges across all columns.
                        if (this.zNormalizedMax < this.subCrossSectionPicture[i][j][k].Y)
                        {
                            this.zNormalizedMax = this.subCrossSectionPicture[i][j][k].Y;
                        }

                        if (this.zNormalizedMin > this.subCrossSectionPicture[i][j][k].Y)
                        {
                            this.zNormalizedMin = this.subCrossSectionPicture[i][j][k].Y;
                        }
                    }
                }
            }
            // Same conversion and argument order as ComputeZMaxMin.
            this.zMax = GeoUTIL.NormalizeValue(this.zNormalizedMax, scene3D.max.Z, scene3D.min.Z, scene3D.nmax.Z, scene3D.nmin.Z);
            this.zMin = GeoUTIL.NormalizeValue(this.zNormalizedMin, scene3D.max.Z, scene3D.min.Z, scene3D.nmax.Z, scene3D.nmin.Z);

            this.subCrossSectionPictureForFault = new List<List<CustomVertex.PositionColored[]>>();
            // Number of faults, then for each one a segment count, then two vertices per segment.
            s = bf.ReadInt32();

            for (int i = 0; i < s; i++)
            {
                List<CustomVertex.PositionColored[]> sett = new List<CustomVertex.PositionColored[]>();
                int k = bf.ReadInt32();
                for (int j = 0; j < k; j++)
                {
                    // Line segments have two vertices, unlike the six-vertex polygons above.
                    CustomVertex.PositionColored[] mesh = new CustomVertex.PositionColored[2];
                    for (int c = 0; c < 2; c++)
                    {
                        mesh[c].Color = bf.ReadInt32();
                        mesh[c].X = bf.ReadSingle();
                        mesh[c].Y = bf.ReadSingle();
                        mesh[c].Z = bf.ReadSingle();

                    }
                    sett.Add(mesh);

                }
                this.subCrossSectionPictureForFault.Add(sett);

            }

            // The surface comes from the stored normalized vertices, not from CreateSurface, and
            // the real copy is converted from them.
            this.subCrossSectionSurface = new CustomVertex.PositionNormalTextured[6];
            this.subCrossSectionNormalizeSurface = new CustomVertex.PositionNormalTextured[6];
            //not recalc the surface again (to avoid imprecision)
            for (int i = 0; i < 6; i++)
            {
                // For each vertex, position, normal and UV are read in that order: eight floats.
                this.subCrossSectionNormalizeSurface[i].X = bf.ReadSingle();
                this.subCrossSectionSurface[i].X = GeoUTIL.NormalizeValue(this.subCrossSectionNormalizeSurface[i].X, scene3D.max.X, scene3D.min.X, scene3D.nmax.X, scene3D.nmin.X);
                this.subCrossSectionNormalizeSurface[i].Y = bf.ReadSingle();
                this.subCrossSectionSurface[i].Y = GeoUTIL.NormalizeValue(this.subCrossSectionNormalizeSurface[i].Y, scene3D.max.Y, scene3D.min.Y, scene3D.nmax.Y, scene3D.nmin.Y);
                this.subCrossSectionNormalizeSurface[i].Z = bf.ReadSingle();
                this.subCrossSectionSurface[i].Z = GeoUTIL.NormalizeValue(this.subCrossSectionNormalizeSurface[i].Z, scene3D.max.Z, scene3D.min.Z, scene3D.nmax.Z, scene3D.nmin.Z);

                this.subCrossSectionNormalizeSurface[i].Nx = bf.ReadSingle();
                // Normals and UVs are copied unchanged to the real surface. Only positions are
                // converted.
                this.subCrossSectionSurface[i].Nx = this.subCrossSectionNormalizeSurface[i].Nx;
                this.subCrossSectionNormalizeSurface[i].Ny = bf.ReadSingle();
                this.subCrossSectionSurface[i].Ny = this.subCrossSectionNormalizeSurface[i].Ny;
                this.subCrossSectionNormalizeSurface[i].Nz = bf.ReadSingle();
                this.subCrossSectionSurface[i].Nz = this.subCrossSectionNormalizeSurface[i].Nz;
                this.subCrossSectionNormalizeSurface[i].Tu = bf.ReadSingle();
                this.subCrossSectionSurface[i].Tu = this.subCrossSectionNormalizeSurface[i].Tu;
                this.subCrossSectionNormalizeSurface[i].Tv = bf.ReadSingle();
                this.subCrossSectionSurface[i].Tv = this.subCrossSectionNormalizeSurface[i].Tv;

            }

            //create texture from bitmap
            int size = bf.ReadInt32(); //texture with 2d and 3d
            // The bitmap is stored as a byte count followed by that many bytes.
            // GeoUTIL.BitmapToByte writes them and GeoUTIL.BytesToBitmap reads them back.
            Byte[] buffer = bf.ReadBytes(size);
            this.subCrossSectionBitmap = GeoUTIL.BytesToBitmap(buffer);
            Bitmap decoded = this.subCrossSectionBitmap;
            // The copy gives the alpha-prepared bitmap a source apart from the decoded one, so
            // both intermediates can be disposed.
            Bitmap copy = new Bitmap(decoded);
            this.subCrossSectionBitmap = GeoUTIL.FastPrepareBitmapWithAlphaChannel(copy);
            copy.Dispose();
            decoded.Dispose();
            // Both textures come from the one stored bitmap, as they do in CreateSubCrossSection.
            this.subCrossSectionTexture2D = GeoUTIL.FastTextureFromBitmap(device, this.subCrossSectionBitmap);
            this.subCrossSectionTexture3D = GeoUTIL.FastTextureFromBitmap(device, this.subCrossSectionBitmap);
            
        }

        /// <summary>
        /// Writes the record that LoadSubCrossSection reads: the normalized endpoints and length,
        /// the sample points, the polygons, the fault lines, the normalized surface and the bitmap
        /// bytes. The real coordinates and the z range are left out, because loading derives them
        /// again. It needs a completed section, since it dereferences the normalized surface and
        /// the bitmap.
        /// </summary>
        public void SaveSubCrossSection(BinaryWriter bf)    
        {

            // The order here must match the reads in LoadSubCrossSection exactly. Changing one
            // without the other corrupts every field after that point.
            bf.Write(this.xNormalizedStart); 
            bf.Write(this.yNormalizedStart); 
            bf.Write(this.xNormalizedEnd); 
            bf.Write(this.yNormalizedEnd); 
            bf.Write(this.lengthSubCrossSection);

            bf.Write(this.subCrossSectionNormalizedPoints.Count);
            for (int i = 0; i < this.subCrossSectionNormalizedPoints.Count; i++)
            {
                bf.Write(this.subCrossSectionNormalizedPoints[i].X);
                bf.Write(this.subCrossSectionNormalizedPoints[i].Y);
            }

            // Each polygon writes exactly six vertices and each fault line exactly two, because
            // LoadSubCrossSection reads those fixed counts back.
            bf.Write(this.subCrossSectionPicture.Count);
            for (int i = 0; i < this.subCrossSectionPicture.Count; i++)
            {
                bf.Write(this.subCrossSectionPicture[i].Count); 
                for (int j = 0; j < this.subCrossSectionPicture[i].Count; j++)
                {
                    // Only colour and X, Y, Z are kept per vertex.
                    for (int k = 0; k < 6; k++)
                    {
                        bf.Write(this.subCrossSectionPicture[i][j][k].Color); //we only read the colors and coordinates, so that the space is occupied with the normal and texture that arent initialized
                        bf.Write(this.subCrossSectionPicture[i][j][k].X);
                        bf.Write(this.subCrossSectionPicture[i][j][k].Y);
                        bf.Write(this.subCrossSectionPicture[i][j][k].Z);
                    }
                }
            }
                       
            // The count is written even when it is zero, so the loader always finds the field it
            // expects.
            bf.Write(this.subCrossSectionPictureForFault.Count);
            for (int i = 0; i < this.subCrossSectionPictureForFault.Count; i++)
            {
                bf.Write(this.subCrossSectionPictureForFault[i].Count);
                for (int j = 0; j < this.subCrossSectionPictureForFault[i].Count; j++)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        bf.Write(this.subCrossSectionPictureForFault[i][j][k].Color); //we only read the colors and coordinates, so that the space is occupied with the normal and texture that arent initialized
                        bf.Write(this.subCrossSectionPictureForFault[i][j][k].X);
                        bf.Write(this.subCrossSectionPictureForFault[i][j][k].Y);
                        bf.Write(this.subCrossSectionPictureForFault[i][j][k].Z);
                    }
                }
            }
                        
            //not recalc the surface again (to avoid imprecision)
            for (int i = 0; i < 6; i++)
            {
                // All eight floats are written: position, normal, then UV.
                bf.Write(this.subCrossSectionNormalizeSurface[i].X);
                bf.Write(this.subCrossSectionNormalizeSurface[i].Y);
                bf.Write(this.subCrossSectionNormalizeSurface[i].Z);
                bf.Write(this.subCrossSectionNormalizeSurface[i].Nx);
                bf.Write(this.subCrossSectionNormalizeSurface[i].Ny);
                bf.Write(this.subCrossSectionNormalizeSurface[i].Nz);
                bf.Write(this.subCrossSectionNormalizeSurface[i].Tu);
                bf.Write(this.subCrossSectionNormalizeSurface[i].Tv);
            }
                                    
            //because images are in the 3d and 2d side, we only need to save 1
            Byte[] buffer = GeoUTIL.BitmapToByte(this.subCrossSectionBitmap);
            // The length prefix lets the loader read exactly the bitmap's bytes.
            bf.Write(buffer.Length);
            bf.Write(buffer);

        }
    }
}
