/*
 * Reads and writes scene files in two binary layouts, and imports single surfaces from GoCAD TS,
 * VRML and X3D text files as Object3D meshes. LoadG3D checks a four-byte signature and hands the
 * open reader to the loader for layout 1 or 2. The layout 2 loader reads sections in the same
 * order SaveG3D_20 writes them, so a change on either side must be matched on the other. Imports
 * pass each parsed vertex and face list to PrepareMesh. Progress goes to the given
 * BackgroundWorker, which must allow progress reports, as a running byte position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Geo3D
{
    public class ObjectLoader
    {
        /// <summary>
        /// Colour table for imported objects; the caller's colour number is taken modulo its 18
        /// entries, so 20 picks entry 2 and 18 wraps to entry 0. A negative number gives a negative
        /// remainder and an out-of-range index.
        /// </summary>
        static Color[] colorArray = new Color[]
        {
            Color.FromArgb(255,0,0),
            Color.FromArgb(0,255,0),
            Color.FromArgb(0,0,255),
            Color.FromArgb(255,255,255),
            Color.FromArgb(255,0,255),
            Color.FromArgb(0,255,255),
            Color.FromArgb(255,128,128),
            Color.FromArgb(128,255,128),
            Color.FromArgb(128,128,255),
            Color.FromArgb(255,255,128),
            Color.FromArgb(255,128,255),
            Color.FromArgb(128,255,255),
            Color.FromArgb(0,128,128),
            Color.FromArgb(128,0,128),
            Color.FromArgb(128,128,0),
            Color.FromArgb(0,0,128),
            Color.FromArgb(0,128,0),
            Color.FromArgb(128,0,0)
        };

        #region LOADING

        /// <summary>
        /// Returns the detected version: 1 or 2 after loading, or -1 when the signature is unknown,
        /// in which case the scene is not touched. Objects are appended to the existing scene3D
        /// lists rather than replacing them. Errors from the version 2 loader propagate after the
        /// scene is cleared.
        /// </summary>
        public static int LoadG3D(Device device, Scene3D scene3D, string filename, System.ComponentModel.BackgroundWorker bW)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open))
            {
                using (BinaryReader bf = new BinaryReader(fs))
                {
                    // Consumes the four signature bytes, so each loader starts reading right after
                    // them.
                    int version = CheckFileVersion(bf);

                    if (version == 1)
                        LoadG3D_10(device, scene3D, bf, bW);

                    if (version == 2)
                        LoadG3D_20(device, scene3D, bf, bW);

                    if (version == 1 || version == 2)
                    {
                        // A texture is only looked for when the scene ends up with at least one
                        // object.
                        if (scene3D.objects3D.Count > 0)
                        {
                            // Looks for a picture beside the scene file with the same base name,
                            // such as dir/site.png for dir/site.g3d.
                            Bitmap bmp = LoadTexture(filename);
                            if (bmp != null)
                            {
                                scene3D.bitmapTexture = GeoUTIL.FastPrepareBitmapWithAlphaChannel(bmp, 128);
                                // The copy is kept, so the picture file is let go
                                bmp.Dispose();
                                scene3D.texture = GeoUTIL.FastTextureFromBitmap(device, scene3D.bitmapTexture);
                            }
                        }
                    }

                    bf.Close();
                    fs.Close();

                    // The using blocks close both streams again on exit, including when a loader
                    // throws.
                    return version;
                }
            }
        }

        // G3D version 1.0
        private static void LoadG3D_10(Device device, Scene3D scene3D, BinaryReader bf, System.ComponentModel.BackgroundWorker bW)
        {
            // Skips fixed header fields this loader does not keep: one byte, 12 doubles, 2 more
            // doubles and two 128-byte blocks, which is 1 + 96 + 16 + 256 = 369 bytes.
            bf.ReadByte();
            for (int i = 0; i < 12; i++)
                bf.ReadDouble();

            bf.ReadDouble();
            bf.ReadDouble();
            bf.ReadBytes(128);
            bf.ReadBytes(128);

            // Orientation is read only to move the stream past it; it is not stored in the scene.
            Vector3 orientation = new Vector3((float)bf.ReadDouble(), (float)bf.ReadDouble(), (float)bf.ReadDouble());

            int countobjects = bf.ReadInt32();

            for (int i = 0; i < countobjects; i++)
            {
                Object3D obj = new Object3D();

                // Names sit in a fixed 20-byte field, padded after the first zero byte.
                byte[] bytename = bf.ReadBytes(20);
                obj.name = ExtractName(bytename);

                // Only type codes 1 and 3 are mapped; any other code leaves obj.type at its
                // default.
                byte type = bf.ReadByte();

                if (type == 1)
                    obj.type = OBJ_TYPE.BUILDING;
                if (type == 3)
                    obj.type = OBJ_TYPE.FAULT;

                bf.ReadByte();

                // Each channel is stored as an Int32; Color.FromArgb throws if a value falls
                // outside 0 to 255.
                obj.color = Color.FromArgb(bf.ReadInt32(), bf.ReadInt32(), bf.ReadInt32());

                // Vertexes
                int countv = bf.ReadInt32();
                List<Vector3> lv = new List<Vector3>();
                for (int j = 0; j < countv; j++)
                    lv.Add(new Vector3((float)bf.ReadDouble(), (float)bf.ReadDouble(), (float)bf.ReadDouble()));

                // Faces
                int countind = bf.ReadInt32();
                // Face indices point into this object's own vertex list, so no offset is added.
                List<Face> lf = new List<Face>();
                for (int j = 0; j < countind; j++)
                    lf.Add(new Face(bf.ReadInt32(), bf.ReadInt32(), bf.ReadInt32()));

                obj.PrepareMesh(device, lv.ToArray(), lf.ToArray());

                scene3D.objects3D.Add(obj);
                // This layout reports the object index as progress, while layout 2 reports byte
                // positions.
                bW.ReportProgress(i);
            }
        }

        // G3D version 2.0
        private static void LoadG3D_20(Device device, Scene3D scene3D, BinaryReader bf, System.ComponentModel.BackgroundWorker bW)
        {
            try
            {
                // The sections are read in the same fixed order SaveG3D_20 writes them. Any error
                // empties the scene of what was added before the failure and goes on to the
                // caller.
                LoadGlobalParameters(scene3D, bf);
                // Progress is the stream byte offset after each section, cast to int.
                bW.ReportProgress((int)bf.BaseStream.Position);

                LoadObjects(device, scene3D, bf, bW);
                bW.ReportProgress((int)bf.BaseStream.Position);

                LoadBoreholes(scene3D, bf);
                bW.ReportProgress((int)bf.BaseStream.Position);

                LoadCrossSections(device, scene3D, bf);
                bW.ReportProgress((int)bf.BaseStream.Position);

                LoadViews(scene3D, bf);
                bW.ReportProgress((int)bf.BaseStream.Position);

                LoadInfos(scene3D, bf);
                bW.ReportProgress((int)bf.BaseStream.Position);

                LoadAddInformation(scene3D, bf);
                bW.ReportProgress((int)bf.BaseStream.Position);
            }
            catch
            {
                // ClearScene also drops anything the scene held before this load began, not just
                // what this load added.
                scene3D.ClearScene();
                throw;
            }
        }

        /// <summary>
        /// Reads 17 floats (68 bytes) in the order SaveGlobalParameters writes them: max, min,
        /// nmax, nmin, distanceZ, then orientation with W first.
        /// </summary>
        private static void LoadGlobalParameters(Scene3D scene3D, BinaryReader bf)
        {
            scene3D.max = new Vector3(bf.ReadSingle(), bf.ReadSingle(), bf.ReadSingle());
            scene3D.min = new Vector3(bf.ReadSingle(), bf.ReadSingle(), bf.ReadSingle());
            scene3D.nmax = new Vector3(bf.ReadSingle(), bf.ReadSingle(), bf.ReadSingle());
            scene3D.nmin = new Vector3(bf.ReadSingle(), bf.ReadSingle(), bf.ReadSingle());
            scene3D.distanceZ = bf.ReadSingle();
            scene3D.orientation.W = bf.ReadSingle();
            scene3D.orientation.X = bf.ReadSingle();
            scene3D.orientation.Y = bf.ReadSingle();
            scene3D.orientation.Z = bf.ReadSingle();
        }

        /// <summary>
        /// Reads each object, tracks the largest vertex coordinate on each axis, and orders the
        /// list with buildings ahead of faults. Afterwards it may rescale every vertex already in
        /// the scene.
        /// </summary>
        private static void LoadObjects(Device device, Scene3D scene3D, BinaryReader bf, System.ComponentModel.BackgroundWorker bW)
        {
            // Axis maxima start at float.MinValue, so with no vertices at all they stay there and
            // the rescale test below holds for any finite scene max.
            float maxx = float.MinValue;
            float maxy = float.MinValue;
            float maxz = float.MinValue;

            // Buildings are inserted at this growing index and faults are appended. For file order
            // F1, B1, F2, B2 the list becomes B1, B2, F1, F2, with each group kept in file order.
            int insertIndex = 0;

            int countobjects = bf.ReadInt32();

            for (int i = 0; i < countobjects; i++)
            {
                Object3D obj = new Object3D();

                // The type is stored as one byte and compared below against the OBJ_TYPE values.
                obj.type = bf.ReadByte();

                // Odczytanie nazwy obiektu
                int cc = bf.ReadInt32();
                // The name is an Int32 character count followed by that many characters, matching
                // how SaveObjects writes it.
                for (int j = 0; j < cc; j++)
                    obj.name += bf.ReadChar();

                // Colour is three bytes, R, G and B; alpha is always opaque.
                obj.color = Color.FromArgb(bf.ReadByte(), bf.ReadByte(), bf.ReadByte());

                // Odczytanie wierzchołków obiektu
                List<Vector3> verticesList = new List<Vector3>();
                int vertexCount = bf.ReadInt32();
                for (int j = 0; j < vertexCount; j++)
                {
                    Vector3 vertex = new Vector3(bf.ReadSingle(), bf.ReadSingle(), bf.ReadSingle());

                    if (maxx < vertex.X)
                        maxx = vertex.X;
                    if (maxy < vertex.Y)
                        maxy = vertex.Y;
                    if (maxz < vertex.Z)
                        maxz = vertex.Z;

                    verticesList.Add(vertex);
                }

                // Odczytanie "face'ów" obiektu
                List<Face> facesList = new List<Face>();
                int countFaces = bf.ReadInt32();
                for (int j = 0; j < countFaces; j++)
                    facesList.Add(new Face(bf.ReadInt32(), bf.ReadInt32(), bf.ReadInt32()));

                // Odczytanie info o superiority & inclination
                vertexCount = bf.ReadInt32();
                // These two per-vertex lists of three floats each are read and discarded, so only
                // their size matters. SaveObjects writes a count of zero for both.
                for (int j = 0; j < vertexCount; j++)
                {
                    bf.ReadSingle();
                    bf.ReadSingle();
                    bf.ReadSingle();
                }

                // Odczytanie info o colorsuperiority
                vertexCount = bf.ReadInt32();
                for (int j = 0; j < vertexCount; j++)
                {
                    bf.ReadSingle();
                    bf.ReadSingle();
                    bf.ReadSingle();
                }

                // The mesh is built before the rescale below runs on vertexes3D.
                obj.PrepareMesh(device, verticesList.ToArray(), facesList.ToArray());

                // An object whose type is neither BUILDING nor FAULT is read fully but not added
                // to the scene.
                if (obj.type == OBJ_TYPE.BUILDING)
                {
                    scene3D.objects3D.Insert(insertIndex, obj);
                    insertIndex++;
                }

                if (obj.type == OBJ_TYPE.FAULT)
                    scene3D.objects3D.Add(obj);

                bW.ReportProgress((int)bf.BaseStream.Position);
            }

            // The rescale runs when the stored scene max is above the largest loaded coordinate on
            // any one axis.
            if (scene3D.max.X > maxx || scene3D.max.Y > maxy || scene3D.max.Z > maxz)
            {
                Vector3 max = scene3D.max;
                Vector3 min = scene3D.min;
                Vector3 nmax = scene3D.nmax;
                Vector3 nmin = scene3D.nmin;

                // Rescales every object in the scene, including any that were already present,
                // mapping each axis through NormalizeValue with that axis's max, min, nmax and
                // nmin.
                for (int i = 0; i < scene3D.objects3D.Count; i++)
                {
                    for (int j = 0; j < scene3D.objects3D[i].vertexes3D.Length; j++)
                    {
                        scene3D.objects3D[i].vertexes3D[j].X = GeoUTIL.NormalizeValue(scene3D.objects3D[i].vertexes3D[j].X, max.X, min.X, nmax.X, nmin.X);
                        scene3D.objects3D[i].vertexes3D[j].Y = GeoUTIL.NormalizeValue(scene3D.objects3D[i].vertexes3D[j].Y, max.Y, min.Y, nmax.Y, nmin.Y);
                        scene3D.objects3D[i].vertexes3D[j].Z = GeoUTIL.NormalizeValue(scene3D.objects3D[i].vertexes3D[j].Z, max.Z, min.Z, nmax.Z, nmin.Z);
                    }
                }
            }
        }

        private static void LoadBoreholes(Scene3D scene3D, BinaryReader bf)
        {
            int countBoreholes = bf.ReadInt32();
            for (int i = 0; i < countBoreholes; i++)
            {
                // Visibility is set before LoadBorehole reads the item's own data.
                Borehole borehole = new Borehole();
                borehole.visible = true;
                borehole.LoadBorehole(bf);
                scene3D.boreholes.Add(borehole);
            }
        }

        private static void LoadCrossSections(Device device, Scene3D scene3D, BinaryReader bf)
        {
            int countCrossSections = bf.ReadInt32();
            for (int i = 0; i < countCrossSections; i++)
            {
                // Visibility is set before LoadCrossSection runs, and the loader gets the scene
                // and device as well as the reader.
                CrossSection cs = new CrossSection();
                cs.visible = true;
                cs.LoadCrossSection(device, scene3D, bf);
                scene3D.crossSections.Add(cs);
            }
        }

        /// <summary>
        /// Tries .png, then .jpg, then .bmp beside the scene file; the first that opens as a Bitmap
        /// wins. Missing or unreadable files are skipped, and null means none opened.
        /// </summary>
        private static Bitmap LoadTexture(string filename)
        {
            // GetDirectoryName gives an empty string for a bare file name, and Combine then yields
            // just the base name, relative to the working directory.
            string path = Path.GetDirectoryName(filename);
            string pathTexture = Path.Combine(path, Path.GetFileNameWithoutExtension(filename));

            Bitmap b;

            try
            {
                b = new Bitmap(pathTexture + ".png");
                if (b != null) return b;
            }
            catch { }

            try
            {
                b = new Bitmap(pathTexture + ".jpg");
                if (b != null) return b;
            }
            catch { }

            try
            {
                b = new Bitmap(pathTexture + ".bmp");
                if (b != null) return b;
            }
            catch { }

            return null;
        }

        // Loads saved views
        private static void LoadViews(Scene3D scene3D, BinaryReader bf)
        {
            // Each View reads its own record; the count comes first, as SaveViews writes it.
            int numberOfViews = bf.ReadInt32();
            for (int i = 0; i < numberOfViews; i++)
            {
                View v = new View();
                v.LoadView(bf);
                scene3D.views.Add(v);
            }
        }

        // Loads encrypted simple infos
        private static void LoadInfos(Scene3D scene3D, BinaryReader bf)
        {
            // Each text is an Int32 character count followed by its characters; Caesar uses shifts
            // of -7 and -9, the negatives of the 7 and 9 SaveInfos applies, so the two pairs must
            // stay matched.
            int l = bf.ReadInt32();
            string info = "";
            for (int i = 0; i < l; i++)
                info += bf.ReadChar();

            info = GeoUTIL.Caesar(info, -7);
            scene3D.nonEditableInfo = info;

            l = bf.ReadInt32();
            info = "";
            for (int i = 0; i < l; i++)
                info += bf.ReadChar();

            info = GeoUTIL.Caesar(info, -9);
            scene3D.editableInfo = info;
        }

        // Loads data about superiority and inclination
        private static void LoadAddInformation(Scene3D scene3D, BinaryReader bf)
        {
            // These three floats close the file, in the order SaveAddInformation writes them.
            scene3D.superiorityMax = bf.ReadSingle();
            scene3D.superiorityMin = bf.ReadSingle();
            scene3D.superiorityJump = bf.ReadSingle();
        }

        #endregion

        #region SAVING

        // Saves current scene to G3D file
        public static void SaveG3D_20(Scene3D scene3D, string filename)
        {
            // FileMode.Create overwrites an existing file of the same name.
            using (FileStream fs = new FileStream(filename, FileMode.Create))
            using (BinaryWriter bf = new BinaryWriter(fs))
            {
                // BinaryWriter writes each of these characters as one byte, giving the four-byte
                // signature CheckFileVersion tests for version 2.
                char[] header = new char[] { 'M', 'Z', 'W', 'K' };
                bf.Write(header);

                // With a null scene only the signature is written; loading such a file then runs
                // out of data in the first section, which clears the scene and throws.
                if (scene3D != null)
                {
                    SaveGlobalParameters(scene3D, bf);
                    SaveObjects(scene3D, bf);
                    SaveBoreholes(scene3D, bf);
                    SaveCrossSections(scene3D, bf);
                    SaveViews(scene3D, bf);
                    SaveInfos(scene3D, bf);
                    SaveAddInformation(scene3D, bf);
                }

                bf.Close();
                fs.Close();
            }
        }

        // Saves global parameters to file G3D
        private static void SaveGlobalParameters(Scene3D scene3D, BinaryWriter bf)
        {
            // Max, Min, NMax, NMin, distanceZ
            bf.Write(scene3D.max.X);
            bf.Write(scene3D.max.Y);
            bf.Write(scene3D.max.Z);

            bf.Write(scene3D.min.X);
            bf.Write(scene3D.min.Y);
            bf.Write(scene3D.min.Z);

            bf.Write(scene3D.nmax.X);
            bf.Write(scene3D.nmax.Y);
            bf.Write(scene3D.nmax.Z);

            bf.Write(scene3D.nmin.X);
            bf.Write(scene3D.nmin.Y);
            bf.Write(scene3D.nmin.Z);

            // distanceZ is written between nmin and the orientation, where LoadGlobalParameters
            // expects it.
            bf.Write(scene3D.distanceZ);

            // Orientation
            bf.Write(scene3D.orientation.W);
            // Orientation is written W first, to match the read order.
            bf.Write(scene3D.orientation.X);
            bf.Write(scene3D.orientation.Y);
            bf.Write(scene3D.orientation.Z);
        }

        // Saves 3D objects to file G3D
        private static void SaveObjects(Scene3D scene3D, BinaryWriter bf)
        {
            // Objects are written in list order, so after a load-and-save round trip buildings
            // come before faults.
            int countObjects = scene3D.objects3D.Count;
            bf.Write(countObjects);

            for (int i = 0; i < countObjects; i++)
            {
                Object3D obj = scene3D.objects3D[i];

                // The type is narrowed to one byte, so only values 0 to 255 survive the round
                // trip.
                bf.Write((byte)obj.type);

                // The length is a count of characters, and each character is written through
                // BinaryWriter's character encoding, which ReadChar reads back one character at a
                // time.
                int length = obj.name.Length;
                bf.Write(length);
                for (int j = 0; j < length; j++)
                    bf.Write(obj.name[j]);

                // Alpha is not stored; the loader rebuilds the colour as opaque.
                bf.Write(obj.color.R);
                bf.Write(obj.color.G);
                bf.Write(obj.color.B);

                // vertexes3D is saved as it now stands, including any rescale done at load.
                bf.Write(obj.vertexes3D.Length);
                for (int j = 0; j < obj.vertexes3D.Length; j++)
                {
                    Vector3 v = obj.vertexes3D[j];
                    bf.Write(v.X);
                    bf.Write(v.Y);
                    bf.Write(v.Z);
                }

                Mesh mesh = obj.mesh;

                // Reads three uint indices per face from the mesh's index buffer. Saving them as
                // uint keeps the four-byte size the loader's ReadInt32 expects.
                uint[] indices = (uint[])mesh.LockIndexBuffer(typeof(uint), LockFlags.ReadOnly, 3 * mesh.NumberFaces);

                // The face count is followed by all 3 × NumberFaces indices.
                bf.Write(mesh.NumberFaces);
            
                for (uint j = 0; j < indices.Length; j++)
                    bf.Write(indices[j]);
            
                mesh.UnlockIndexBuffer();

                // superiority & inclination, colorsuperiority
                int empty = 0;
                // Two zero counts fill the two per-vertex lists the loader reads and discards.
                bf.Write(empty);
                bf.Write(empty);
            }
        }

        // Saves borehole columns
        private static void SaveBoreholes(Scene3D scene3D, BinaryWriter bf)
        {
            // Each Borehole writes its own record after the count, as LoadBoreholes reads it.
            int countBoreholes = scene3D.boreholes.Count;
            bf.Write(countBoreholes);

            for (int i = 0; i < countBoreholes; i++)
                scene3D.boreholes[i].SaveBorehole(bf);
        }

        // Saves cross sections
        private static void SaveCrossSections(Scene3D scene3D, BinaryWriter bf)
        {
            // Count first, then each section's own record.
            int countCrossSections = scene3D.crossSections.Count;
            bf.Write(countCrossSections);

            for (int i = 0; i < scene3D.crossSections.Count; i++)
                scene3D.crossSections[i].SaveCrossSection(bf);
        }

        // Saves current views
        private static void SaveViews(Scene3D scene3D, BinaryWriter bf)
        {
            // Count first, then each view's own record.
            int numberOfViews = scene3D.views.Count;
            bf.Write(numberOfViews);

            for (int i = 0; i < scene3D.views.Count; i++)
                scene3D.views[i].SaveView(bf);
        }

        // Saves simple infos
        private static void SaveInfos(Scene3D scene3D, BinaryWriter bf)
        {
            // non-editable info
            string info = GeoUTIL.Caesar(scene3D.nonEditableInfo, 7);
            // Each text is written as its shifted character count followed by its characters.
            int l = info.Length;
            bf.Write(l);

            for (int i = 0; i < l; i++)
                bf.Write(info[i]);

            // editable info
            info = GeoUTIL.Caesar(scene3D.editableInfo, 9);
            l = info.Length;
            bf.Write(l);

            for (int i = 0; i < l; i++)
                bf.Write(info[i]);
        }

        // Saves superiority and inclination data
        private static void SaveAddInformation(Scene3D scene3D, BinaryWriter bf)
        {
            // These three floats end the file.
            bf.Write(scene3D.superiorityMax);
            bf.Write(scene3D.superiorityMin);
            bf.Write(scene3D.superiorityJump);
        }

        #endregion

        #region IMPORT

        /// <summary>
        /// Chooses a parser from the first line: TS or VRML from a marker on that line, or X3D when
        /// an XML declaration is followed within the next 10 lines by an X3D DOCTYPE. Returns null
        /// for anything else. progress carries a running byte total across calls, and each parser
        /// adds this file's final stream position to it.
        /// </summary>
        public static Object3D LoadObject(Device device, string filename, int color, int type, System.ComponentModel.BackgroundWorker bW, ref int progress)
        {
            using (StreamReader sr = new StreamReader(filename))
            {
                // ReadLine returns null at end of file, which is read as an empty line
                string line = sr.ReadLine() ?? "";
                Object3D obj;

                // GoCAD TS
                if (line.IndexOf("GOCAD TSurf 1") != -1)
                {
                    // The parsers keep reading from the same StreamReader, so the lines already
                    // read here are not seen again.
                    obj = LoadTS(device, sr, filename, color, type, bW, ref progress);
                    sr.Close();
                    return obj;
                }

                // VRML
                if (line.IndexOf("#VRML V2.0 utf8") != -1)
                {
                    obj = LoadVRML(device, sr, filename, color, type, bW, ref progress);
                    sr.Close();
                    return obj;
                }

                // Flag set to 1 only when the X3D DOCTYPE line is found.
                int X3D = 0;

                if (line.IndexOf("xml version=\"1.0\"") != -1)
                {
                    // Stops at the first DOCTYPE match; otherwise it reads 10 more lines, and end
                    // of file reads as empty lines.
                    for (int i = 0; i < 10; i++)
                    {
                        line = sr.ReadLine() ?? "";
                        if (line.IndexOf("DOCTYPE X3D PUBLIC") != -1)
                            X3D = 1;
                        if (X3D == 1)
                            break;
                    }
                }

                // X3D
                if (X3D == 1)
                {
                    obj = LoadX3D(device, sr, filename, color, type, bW, ref progress);
                    sr.Close();
                    return obj;
                }

                // Unrecognised files give null instead of an exception.
                sr.Close();
                return null;
            }
        }

        // Loads and creates Object3D from GoCAD TS format file
        private static Object3D LoadTS(Device device, StreamReader f, string filename, int color, int type, System.ComponentModel.BackgroundWorker bW, ref int progress)
        {
            // Vertices and faces are gathered per TFACE block, and each finished block is stored
            // in these outer lists.
            List<List<Vector3>> listAllV = new List<List<Vector3>>();
            List<List<Face>> listAllF = new List<List<Face>>();

            List<Vector3> listVertex = null;
            List<Face> listFace = null;

            Match mv, mf, ma, mt;
            // A line is a vertex when it starts with VRTX, a number and three coordinates, which
            // may be signed and may carry an exponent such as 1.5E+03. The VRTX number itself is
            // not used: a vertex's position comes from its order in the block.
            string sV = @"^(VRTX)\s+([\d]+)\s+([-+]?[0-9Ee+]*\.?[-0-9Ee+]+)\s+([-+]?[0-9Ee+]*\.?[-0-9Ee+]+)\s+([-+]?[0-9Ee+]*\.?[-0-9Ee+]+)";
            string sF = @"^(TRGL)\s+([\d]+)\s+([\d]+)\s+([\d]+)";
            string sA = @"^(ATOM)\s+([\d]+)\s+([\d]+)";
            string sT = "^(TFACE)";
            string s = "";

            // Lines before the first TFACE have no open block; a VRTX, TRGL or ATOM line there
            // meets a null list.
            while ((s = f.ReadLine()) != null)
            {
                mv = Regex.Match(s, sV, RegexOptions.Multiline);
                if (mv.Success)
                {
                    // Groups 3 to 5 hold x, y and z.
                    float x = GeoUTIL.GetNumber(mv.Groups[3].Value, 0);
                    float y = GeoUTIL.GetNumber(mv.Groups[4].Value, 0);
                    float z = GeoUTIL.GetNumber(mv.Groups[5].Value, 0);
                    Vector3 v = new Vector3(x, y, z);
                    listVertex.Add(v);
                }

                mf = Regex.Match(s, sF, RegexOptions.Multiline);
                if (mf.Success)
                {
                    // TRGL numbers are kept as written here and made zero-based per block after
                    // the file is read.
                    int a = int.Parse(mf.Groups[2].Value);
                    int b = int.Parse(mf.Groups[3].Value);
                    int c = int.Parse(mf.Groups[4].Value);
                    Face fc = new Face(a, b, c);
                    listFace.Add(fc);
                }

                ma = Regex.Match(s, sA, RegexOptions.Multiline);
                if (ma.Success)
                {
                    // Group 3 is the number of the earlier vertex to copy; the copy is appended to
                    // the current block as a new vertex.
                    int j = int.Parse(ma.Groups[3].Value);

                    int count = 0;
                    int k;
                    for (k = 0; k < listAllV.Count; k++)
                    {
                        count += listAllV[k].Count;

                        if (count >= j)
                            break;
                    }

                    // Maps the global ATOM vertex number j to a position in a TFACE block; for
                    // blocks of 4 and 5 vertices and j = 6, the loop stops at k = 1 with count = 9,
                    // so h = 5 - 3 - 1 = 1. ATOM numbers are taken as counting from 1 across all
                    // blocks. A number past the stored blocks names a vertex of the current one.
                    List<Vector3> block = listVertex;
                    if (k < listAllV.Count)
                        block = listAllV[k];
                    else
                        count += listVertex.Count;
                    int h = block.Count - (count - j) - 1;

                    float x = block[h].X;
                    float y = block[h].Y;
                    float z = block[h].Z;

                    Vector3 v = new Vector3(x, y, z);
                    listVertex.Add(v);
                }

                mt = Regex.Match(s, sT, RegexOptions.Multiline);
                if (mt.Success)
                {
                    // The first TFACE only opens a block; each later one stores the current block
                    // and opens a new one.
                    if (listVertex == null)
                    {
                        listVertex = new List<Vector3>();
                        listFace = new List<Face>();                        
                    }
                    else
                    {
                        listAllV.Add(listVertex);
                        listAllF.Add(listFace);

                        listVertex = new List<Vector3>();
                        listFace = new List<Face>();                        
                    }
                }

                // StreamReader reads ahead in a buffer, so this position runs ahead of the line
                // just parsed and progress is approximate.
                bW.ReportProgress(progress + (int)f.BaseStream.Position);
            }

            progress = progress + (int)f.BaseStream.Position;

            // The last block has no TFACE after it, so it is stored here.
            listAllV.Add(listVertex);
            listAllF.Add(listFace);

            int i1;
            // Rebases each block's faces so its smallest referenced index becomes 0. For a block
            // whose triangles use 5, 6 and 7, the face becomes 0, 1, 2. A block with no faces
            // keeps mini at int.MaxValue but has nothing to shift.
            for (i1 = 0; i1 < listAllF.Count; i1++)
            {
                int mini = int.MaxValue;

                for (int i2 = 0; i2 < listAllF[i1].Count; i2++)
                {
                    if (listAllF[i1][i2].a < mini)
                        mini = listAllF[i1][i2].a;
                    if (listAllF[i1][i2].b < mini)
                        mini = listAllF[i1][i2].b;
                    if (listAllF[i1][i2].c < mini)
                        mini = listAllF[i1][i2].c;
                }

                if (mini > 0)
                {
                    for (int i2 = 0; i2 < listAllF[i1].Count; i2++)
                    {
                        listAllF[i1][i2].a -= mini;
                        listAllF[i1][i2].b -= mini;
                        listAllF[i1][i2].c -= mini;
                    }
                }
            }

            listVertex = new List<Vector3>();
            listFace = new List<Face>();
            // Merges the blocks into one list: faces of each block are offset by the vertex count
            // of all earlier blocks. With a first block of 4 vertices, index 0 of the second block
            // becomes 4. Faces are added before the block's own vertices, so the offset excludes
            // them.
            for (i1 = 0; i1 < listAllV.Count; i1++)
            {
                for (int i2 = 0; i2 < listAllF[i1].Count; i2++)
                    listFace.Add(new Face(listAllF[i1][i2].a + listVertex.Count, listAllF[i1][i2].b + listVertex.Count, listAllF[i1][i2].c + listVertex.Count));

                for (int i2 = 0; i2 < listAllV[i1].Count; i2++)
                    listVertex.Add(new Vector3(listAllV[i1][i2].X, listAllV[i1][i2].Y, listAllV[i1][i2].Z));
            }

            Object3D obj = new Object3D();
            obj.type = type;
            // The object takes its name from the file name without extension.
            obj.color = colorArray[color % colorArray.Length];
            obj.name = Path.GetFileNameWithoutExtension(filename);
            obj.PrepareMesh(device, listVertex.ToArray(), listFace.ToArray());
            return obj;
        }

        // Loads and creates Object3D from VRML file format
        private static Object3D LoadVRML(Device device, StreamReader f, string filename, int color, int type, System.ComponentModel.BackgroundWorker bW, ref int progress)
        {
            // getOnly is 1 when the scan below found an IndexedFaceSet line; otherwise the file
            // ended during the scan.
            int find;
            int getOnly = -1;
            string line;

            List<List<string>> allPoints = new List<List<string>>();
            List<List<string>> allCoordIndex = new List<List<string>>();

            // Each pass looks for one IndexedFaceSet and collects its point and coordIndex text;
            // the scans inside can use up the rest of the file in a single pass.
            while ((line = f.ReadLine()) != null)
            {
                getOnly = -1;
                while ((find = line.IndexOf("IndexedFaceSet")) == -1)
                {
                    line = f.ReadLine();

                    if (line == null)
                        break;
                }

                // find stays -1 only when the scan ran to end of file.
                if (find != -1)
                    getOnly = 1;

                if (getOnly == 1)
                {
                    List<string> points = new List<string>();
                    List<string> coordIndex = new List<string>();

                    // Lines after the IndexedFaceSet are skipped until one holds "point".
                    while ((find = line.IndexOf("point")) == -1)
                    {
                        line = f.ReadLine();
                    }

                    if (find != -1)
                    {
                        // Skips the five letters of "point" and one more character. Text after
                        // that on the same line is kept, and following lines are collected up to
                        // and including the first one with "]".
                        string sp = line.Substring(find + 6);
                        points.Add(sp);

                        find = -1;
                        while (find == -1)
                        {
                            line = f.ReadLine();
                            find = line.IndexOf("]");
                            points.Add(line);
                        }
                    }

                    while ((find = line.IndexOf("coordIndex")) == -1)
                    {
                        line = f.ReadLine();
                    }

                    if (find != -1)
                    {
                        // Skips only the word coordIndex; the bracket left in the text is dropped
                        // later by ConvertData.
                        string ci = line.Substring(find + 10);
                        coordIndex.Add(ci);

                        find = -1;
                        while (find == -1)
                        {
                            line = f.ReadLine();
                            find = line.IndexOf("]");
                            coordIndex.Add(line);
                        }
                    }

                    // Point text and index text are stored at the same position, so block i pairs
                    // with block i.
                    allPoints.Add(points);
                    allCoordIndex.Add(coordIndex);
                }

                bW.ReportProgress(progress + (int)f.BaseStream.Position);
            }

            progress = progress + (int)f.BaseStream.Position;

            // Both lists grow together, so checking both only guards the case where no
            // IndexedFaceSet was found.
            if (allPoints.Count > 0 && allCoordIndex.Count > 0)
            {
                // These are character codes allowed in numbers; all other characters are dropped
                // before splitting on spaces. Points also allow the decimal point, '+' and the
                // exponent letters 'E' and 'e'.
                int[] arrayCharsPoints = { 32, 43, 45, 46, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 69, 101 };
                int[] arrayCharsCoordIndex = { 32, 45, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57 };

                List<Vector3> listVertex = new List<Vector3>();
                List<Face> listFace = new List<Face>();

                for (int i = 0; i < allPoints.Count; i++)
                {
                    // Characters outside the allowed set are dropped and the rest is split on
                    // spaces. Commas vanish, so values must be separated by spaces: "0, 1, 2"
                    // gives 0, 1, 2, but "0,1,2" becomes 12.
                    List<float> points = ConvertData<float>(allPoints[i], arrayCharsPoints);
                    List<float> coordIndex = ConvertData<float>(allCoordIndex[i], arrayCharsCoordIndex);

                    // Reads indices in groups of four, three corners and a terminator: "0 1 2 -1 2
                    // 3 0 -1" gives faces (0,1,2) and (2,3,0). Faces are offset by vertices from
                    // earlier blocks, as in LoadTS.
                    for (int j = 0; j < coordIndex.Count; j += 4)
                        listFace.Add(new Face((int)coordIndex[j] + listVertex.Count, (int)coordIndex[j + 1] + listVertex.Count, (int)coordIndex[j + 2] + listVertex.Count));

                    // Coordinates are taken three at a time as x, y, z.
                    for (int j = 0; j < points.Count; j += 3)
                        listVertex.Add(new Vector3(points[j], points[j + 1], points[j + 2]));
                }

                Object3D obj = new Object3D();
                obj.type = type;
                obj.color = colorArray[color % colorArray.Length];
                obj.name = Path.GetFileNameWithoutExtension(filename);
                obj.PrepareMesh(device, listVertex.ToArray(), listFace.ToArray());
                return obj;
            }

            return null;
        }

        // Loads and creates Object3D from X3D file format
        private static Object3D LoadX3D(Device device, StreamReader f, string filename, int color, int type, System.ComponentModel.BackgroundWorker bW, ref int progress)
        {
            // The XML reader starts from the StreamReader's current position, which is after the
            // lines LoadObject has already read, including the DOCTYPE line.
            System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(f);
            reader.XmlResolver = null;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            string pointSemicolon = "";
            string coordIndexSemicolon = "";

            // Parsing runs before the try below, so malformed XML throws to the caller.
            doc.Load(reader);

            bW.ReportProgress(progress + (int)f.BaseStream.Position);

            progress = progress + (int)f.BaseStream.Position;

            System.Xml.XmlElement root = doc.DocumentElement;

            System.Xml.XmlNode node;
            try
            {
                // Uses the first Shape directly under Scene. A missing element in this path or the
                // next throws a null reference, which the catch turns into a null result.
                node = root["Scene"]["Shape"];
                if (node != null)
                {
                    coordIndexSemicolon = node["IndexedFaceSet"].Attributes["coordIndex"].Value;
                    pointSemicolon = node["IndexedFaceSet"]["Coordinate"].Attributes["point"].Value;
                }

                // Used only when Scene has no direct Shape; the first Transform's first Shape is
                // taken.
                if (node == null)
                {
                    node = root["Scene"]["Transform"]["Shape"];
                    coordIndexSemicolon = node["IndexedFaceSet"].Attributes["coordIndex"].Value;
                    pointSemicolon = node["IndexedFaceSet"]["Coordinate"].Attributes["point"].Value;
                }
            }
            catch
            {
                return null;
            }

            // Splits on single spaces only, so repeated spaces give empty entries that go to
            // GetNumber as they are.
            string[] points = pointSemicolon.Split(' ');
            string[] coordIndex = coordIndexSemicolon.Split(' ');

            List<Vector3> listVertex = new List<Vector3>();
            List<Face> listFace = new List<Face>();

            for (int i = 0; i < points.Length; i += 3)
                listVertex.Add(new Vector3(GeoUTIL.GetNumber(points[i], 0), GeoUTIL.GetNumber(points[i + 1], 0), GeoUTIL.GetNumber(points[i + 2], 0)));

            // Groups of four, three corners and a terminator, as in the VRML path. These int.Parse
            // calls sit outside the try, so a bad index throws to the caller.
            for (int i = 0; i < coordIndex.Length; i += 4)
                listFace.Add(new Face(int.Parse(coordIndex[i]), int.Parse(coordIndex[i + 1]), int.Parse(coordIndex[i + 2])));

            Object3D obj = new Object3D();
            obj.type = type;
            obj.color = colorArray[color % colorArray.Length];
            obj.name = Path.GetFileNameWithoutExtension(filename);
            obj.PrepareMesh(device, listVertex.ToArray(), listFace.ToArray());
            return obj;
        }

        #endregion

        // Converts sequence of bytes of name to string
        private static string ExtractName(byte[] tab)
        {
            // Reads up to the first zero byte or the end of the array, which for layout 1 names is
            // 20 bytes.
            int i = 0;
            string name = "", n = "";
            while (i < tab.Length && tab[i] != 0)
            {
                // A fixed set of single byte values maps to accented capital and small letters;
                // every other byte becomes the character with the same code.
                if (tab[i] == 202) n = "Ę";
                else if (tab[i] == 234) n = "ę";
                else if (tab[i] == 211) n = "Ó";
                else if (tab[i] == 243) n = "ó";
                else if (tab[i] == 165) n = "Ą";
                else if (tab[i] == 185) n = "ą";
                else if (tab[i] == 140) n = "Ś";
                else if (tab[i] == 156) n = "ś";
                else if (tab[i] == 163) n = "Ł";
                else if (tab[i] == 179) n = "ł";
                else if (tab[i] == 175) n = "Ż";
                else if (tab[i] == 191) n = "ż";
                else if (tab[i] == 143) n = "Ź";
                else if (tab[i] == 159) n = "ź";
                else if (tab[i] == 198) n = "Ć";
                else if (tab[i] == 230) n = "ć";
                else if (tab[i] == 209) n = "Ń";
                else if (tab[i] == 241) n = "ń";
                else n = ((char)tab[i]).ToString();
                name += n;
                i++;
            }
            return name;
        }

        // Reads and checks version of file G3D
        private static int CheckFileVersion(BinaryReader bf)
        {
            // ReadBytes returns fewer bytes when the file is shorter than the signature.
            byte[] header = bf.ReadBytes(4);
            // A file shorter than the header is no scene
            if (header.Length < 4)
                return -1;

            // The two accepted signatures contain the same four bytes in different orders: the
            // first selects version 1, the second version 2.
            if (header[0] == 90 && header[1] == 77 && header[2] == 75 && header[3] == 87)
                return 1;

            if (header[0] == 77 && header[1] == 90 && header[2] == 87 && header[3] == 75)
                return 2;

            return -1;
        }

        // Converts array of strings to any type, instead of characters we give characters codes
        private static List<T> ConvertData<T>(List<string> arrayString, int[] codeChars)
        {
            // Each string is filtered to the allowed codes, split on spaces, and every non-empty
            // piece becomes one number, in order.
            List<T> list = new List<T>();

            for (int i = 0; i < arrayString.Count; i++)
            {
                string numberString = "";

                // Each character is compared against the int codes through char-to-int conversion;
                // a match keeps the character.
                char[] code = arrayString[i].ToCharArray();
                for (int j = 0; j < code.Length; j++)
                {
                    for (int k = 0; k < codeChars.Length; k++)
                    {
                        if (code[j] == codeChars[k])
                            numberString += code[j];
                    }
                }

                // Only spaces separate values; empty pieces from runs of spaces are skipped.
                string[] array = numberString.Split(' ');
                for (int j = 0; j < array.Length; j++)
                {
                    // GetNumber's float is boxed and cast to T, so T must be float or the cast
                    // throws.
                    if (array[j] != "")
                        list.Add((T)(object)GeoUTIL.GetNumber(array[j], 0));
                }
            }

            return list;
        }
    }
}
