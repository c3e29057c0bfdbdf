/*
 * Loads small GOCAD, VRML, X3D and STL files written to temporary paths and compares the vertices,
 * triangle indices and colour each gives, then adds the surfaces to a scene to check their order
 * and the scene extent. The second test removes an object, a borehole, a section and a view one at
 * a time from the two-block scene and then clears it, checking what each step leaves behind.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Geo3D.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Each call writes the lines under a fresh temporary name with the given extension, loads
        /// them with the given object type and deletes the file; any object read must be named
        /// after the file.
        /// </summary>
        private static Object3D Import(string extension, int type, params string[] lines)
        {
            string path = TestScene.TempPath(extension);
            File.WriteAllLines(path, lines);
            int progress = 0;
            Object3D obj = ObjectLoader.LoadObject(TestScene.NewDevice(), path, 20, type, TestScene.Worker(), ref progress);
            File.Delete(path);
            Assert.True(obj == null || obj.name == Path.GetFileNameWithoutExtension(path));
            return obj;
        }

        private static Vector3 V(float x, float y, float z)
        {
            return new Vector3(x, y, z);
        }

        [Fact]
        public void ImportsGocadVrmlAndX3DSurfaces()
        {
            // VRTX and ATOM ids count from 1 and become indices from 0, so TRGL 1 3 2 gives 0 2 1
            // and TRGL 6 4 5 gives 5 3 4; ATOM 5 2 adds vertex 5 as a copy of vertex 2's position,
            // which is why (1000, 0, -12.5) appears twice.
            Object3D ts = Import(".ts", OBJ_TYPE.FAULT,
                "GOCAD TSurf 1", "HEADER {", "name:Fault", "}",
                "TFACE", "VRTX 1 0 0 0", "VRTX 2 1000 0 -12.5", "VRTX 3 0 500 -100", "TRGL 1 3 2",
                "TFACE", "VRTX 4 1000 500 -200", "ATOM 5 2", "VRTX 6 500 250 -150", "TRGL 6 4 5", "END");
            Assert.Equal(new[] { V(0, 0, 0), V(1000, 0, -12.5f), V(0, 500, -100), V(1000, 500, -200), V(1000, 0, -12.5f), V(500, 250, -150) }, ts.vertexes3D);
            Assert.Equal(new uint[] { 0, 2, 1, 5, 3, 4 }, TestScene.Indices(ts));
            // The colour number picks from the palette, wrapping round its 18 entries
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), ts.color.ToArgb());

            // The points mix forms such as 5e2, 1.0E3 and -5.05e+1, all read as plain numbers, and
            // -1 ends each face in coordIndex.
            Object3D vrml = Import(".wrl", OBJ_TYPE.BUILDING,
                "#VRML V2.0 utf8", "Shape {", "  geometry IndexedFaceSet {", "    coord Coordinate {",
                "      point [", "        0 0 0, 1000 0 0,", "        0 5e2 -50.5, 1.0E3 500 -5.05e+1", "      ]", "    }",
                "    coordIndex [", "      0, 1, 2, -1,", "      1, 3, 2, -1", "    ]", "  }", "}");
            Assert.Equal(new[] { V(0, 0, 0), V(1000, 0, 0), V(0, 500, -50.5f), V(1000, 500, -50.5f) }, vrml.vertexes3D);
            Assert.Equal(new uint[] { 0, 1, 2, 1, 3, 2 }, TestScene.Indices(vrml));

            // Here the points and faces come from XML attributes laid out like the VRML fields.
            Object3D x3d = Import(".x3d", OBJ_TYPE.BUILDING,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>",
                "<!DOCTYPE X3D PUBLIC \"ISO//Web3D//DTD X3D 3.0//EN\" \"http://www.web3d.org/specifications/x3d-3.0.dtd\">",
                "<X3D profile=\"Interchange\" version=\"3.0\"><Scene><Shape>",
                "<IndexedFaceSet coordIndex=\"0 2 1 -1 1 2 3 -1\">",
                "<Coordinate point=\"0 0 -100 1000 0 -100 0 500 -150.5 1000 500 -150.5\"/>",
                "</IndexedFaceSet></Shape></Scene></X3D>");
            Assert.Equal(new[] { V(0, 0, -100), V(1000, 0, -100), V(0, 500, -150.5f), V(1000, 500, -150.5f) }, x3d.vertexes3D);
            Assert.Equal(new uint[] { 0, 2, 1, 1, 2, 3 }, TestScene.Indices(x3d));

            // This .stl file yields null rather than an object.
            Assert.Null(Import(".stl", OBJ_TYPE.BUILDING, "solid cube", "endsolid cube"));

            // Blocks go before fault surfaces, in the order they come
            Device device = TestScene.NewDevice();
            Scene3D scene = new Scene3D();
            scene.AddObjectToScene(device, ts, 1.0f, OBJ_TYPE.FAULT, Color.White);
            scene.AddObjectToScene(device, vrml, 1.0f, OBJ_TYPE.BUILDING, Color.White);
            scene.AddObjectToScene(device, x3d, 1.0f, OBJ_TYPE.BUILDING, Color.White);
            TestScene.Prepare(scene, device);
            Assert.Equal(new[] { vrml, x3d, ts }, scene.objects3D);
            // The extent spans all three surfaces: z 0 and z -200 both come from the GOCAD
            // vertices.
            Assert.Equal(V(1000, 500, 0), scene.max);
            Assert.Equal(V(0, 0, -200), scene.min);
        }

        [Fact]
        public void RemovesPartsAndClosesScene()
        {
            Device device = TestScene.NewDevice();
            Scene3D scene = TestScene.TwoBlocks(device);
            foreach (float x in new[] { 300f, 700f })
            {
                Borehole b = new Borehole();
                // Two holes, at x 300 and 700, so that after removing the first the one left can
                // be told apart by its x.
                b.CreateBorehole(scene, x, 110);
                scene.boreholes.Add(b);
            }
            List<PointF> line = new List<PointF> { new PointF(10, 20), new PointF(900, 450) };
            scene.crossSections.Add(new CrossSection(1, line, line, TestScene.English()));
            scene.views.Add(new View(1, "A", new Vector2(), new Vector2(), 1, 1, Quaternion.Identity, Quaternion.Identity, 1, 0, 0));
            scene.views.Add(new View(2, "B", new Vector2(), new Vector2(), 1, 1, Quaternion.Identity, Quaternion.Identity, 1, 0, 0));
            scene.bitmapTexture = new Bitmap(2, 2);
            scene.texture = GeoUTIL.FastTextureFromBitmap(device, scene.bitmapTexture);

            // Removing object 1, Clay, raises the scene bottom to -100, and the grid is redone
            // with z ticks every 20.
            scene.RemoveObjectFromScene(device, 1.0f, 1, Color.White);
            Assert.Equal(new[] { "Sand" }, scene.objects3D.Select(o => o.name));
            Assert.Equal(-100, scene.min.Z);
            Assert.Equal(new[] { -100, -80, -60, -40, -20 }, scene.grid.divisionZ);

            scene.RemoveBorehole(device, 1.0f, 0, Color.White);
            Assert.Equal(700, Assert.Single(scene.boreholes).x);
            scene.RemoveSection(device, 1.0f, 0, Color.White);
            Assert.Empty(scene.crossSections);
            scene.RemoveView(0);
            Assert.Equal("B", Assert.Single(scene.views).name);

            // Clearing resets the extents to the zero vector as well as emptying the lists and
            // dropping the texture.
            scene.ClearScene();
            Assert.Empty(scene.objects3D);
            Assert.Empty(scene.boreholes);
            Assert.Null(scene.bitmapTexture);
            Assert.Null(scene.texture);
            Assert.Equal(new Vector3(), scene.max);
            Assert.Equal(new Vector3(), scene.nmin);
            Assert.Empty(scene.grid.divisionX);
        }
    }
}
