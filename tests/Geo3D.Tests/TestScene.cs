/*
 * Builds devices, workers, resource managers, temp paths and scenes the way the program does. Box
 * turns two corners into an 8-vertex, 12-triangle mesh, and TwoBlocks stacks two such boxes.
 * Prepare normalizes scene coordinates with the bounds 1 and -1 and prepares the other objects; it
 * is called again after every addition, as AddFault shows. Normalize maps a point through the
 * scene bounds, and Indices reads a copy of a mesh's index buffer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Geo3D.Tests
{
    /// <summary>
    /// Devices, workers and scenes as the program makes them. The standard scene is two stacked
    /// blocks over 0..1000 x 0..500: "Sand" (red) from 0 down to -100, "Clay" (blue) down to -200.
    /// </summary>
    internal static class TestScene
    {
        public static readonly Color SandColor = Color.FromArgb(255, 200, 40, 40);
        public static readonly Color ClayColor = Color.FromArgb(255, 40, 40, 200);

        public static Device NewDevice()
        {
            // This is a hardware device on adapter 0, bound to a new Panel with default present
            // parameters, so a Direct3D adapter is needed.
            return new Device(0, DeviceType.Hardware, new Panel(), CreateFlags.HardwareVertexProcessing, new PresentParameters());
        }

        public static BackgroundWorker Worker()
        {
            BackgroundWorker bW = new BackgroundWorker();
            // Progress reporting is enabled because BackgroundWorker.ReportProgress throws when it
            // is off.
            bW.WorkerReportsProgress = true;
            return bW;
        }

        public static ResourceManager English()
        {
            return new ResourceManager("Geo3D.Lang_EN", typeof(Scene3D).Assembly);
        }

        public static string TempPath(string extension)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call yields a distinct
            // name.
            return Path.Combine(Path.GetTempPath(), "geo3d-" + Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>A closed box: 8 vertices, 12 triangles facing outwards.</summary>
        public static Object3D Box(Device device, string name, Color color, Vector3 min, Vector3 max)
        {
            Vector3[] v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = new Vector3((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);

            // Each side as a quad wound to face outwards
            int[] q = { 0, 2, 3, 1, 4, 5, 7, 6, 0, 1, 5, 4, 2, 6, 7, 3, 0, 4, 6, 2, 1, 3, 7, 5 };
            List<Face> faces = new List<Face>();
            // Each quad a, b, c, d is split into (a, b, c) and (a, c, d), keeping its winding; for
            // example, 0, 2, 3, 1 gives (0, 2, 3) and (0, 3, 1), and the 6 quads give 12 faces.
            for (int i = 0; i < q.Length; i += 4)
            {
                faces.Add(new Face(q[i], q[i + 1], q[i + 2]));
                faces.Add(new Face(q[i], q[i + 2], q[i + 3]));
            }

            Object3D obj = new Object3D();
            obj.name = name;
            obj.type = OBJ_TYPE.BUILDING;
            obj.color = color;
            obj.PrepareMesh(device, v, faces.ToArray());
            return obj;
        }

        public static Scene3D TwoBlocks(Device device)
        {
            Scene3D scene = new Scene3D();
            // Sand and Clay share the plane z = -100, with Sand on top.
            scene.objects3D.Add(Box(device, "Sand", SandColor, new Vector3(0, 0, -100), new Vector3(1000, 500, 0)));
            scene.objects3D.Add(Box(device, "Clay", ClayColor, new Vector3(0, 0, -200), new Vector3(1000, 500, -100)));
            Prepare(scene, device);
            return scene;
        }

        /// <summary>A yellow fault surface named "Fault", imported into the scene.</summary>
        public static void AddFault(Scene3D scene, Device device, Vector3[] vertices, Face[] faces)
        {
            Object3D fault = new Object3D();
            fault.name = "Fault";
            fault.type = OBJ_TYPE.FAULT;
            fault.color = Color.Yellow;
            fault.PrepareMesh(device, vertices, faces);
            // The fault is added as a FAULT object, and the scene is prepared again afterwards.
            scene.AddObjectToScene(device, fault, 1.0f, OBJ_TYPE.FAULT, Color.White);
            Prepare(scene, device);
        }

        /// <summary>What the program does after a load or an import.</summary>
        public static void Prepare(Scene3D scene, Device device)
        {
            scene.NormalizeObjectCoordinate(1.0f, -1.0f);
            scene.PrepareOthersObjects(device, 1.0f, Color.White);
        }

        public static PointF Normalize(Scene3D scene, float x, float y)
        {
            // Each axis is mapped on its own from the scene's min..max into the normalized
            // nmin..nmax.
            return new PointF(GeoUTIL.NormalizeValue(x, scene.nmax.X, scene.nmin.X, scene.max.X, scene.min.X),
                              GeoUTIL.NormalizeValue(y, scene.nmax.Y, scene.nmin.Y, scene.max.Y, scene.min.Y));
        }

        public static uint[] Indices(Object3D obj)
        {
            // Three indices per face are read as 32-bit values, so the mesh must use 32-bit
            // indices.
            uint[] indices = (uint[])obj.mesh.LockIndexBuffer(typeof(uint), LockFlags.ReadOnly, 3 * obj.mesh.NumberFaces);
            obj.mesh.UnlockIndexBuffer();
            return (uint[])indices.Clone();
        }
    }
}
