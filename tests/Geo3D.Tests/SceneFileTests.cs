/*
 * Checks reading and writing of scene files through ObjectLoader. The first test writes a
 * version-1 file by hand with a PNG of the same name beside it, and expects LoadG3D to return 1,
 * read names in the file's code page, map types, colours and geometry, and load the picture as the
 * texture; a file with another header returns -1 and loads nothing. The second saves a full scene
 * with SaveG3D_20, expects 2 on reading it back with every part equal, and expects a file cut in
 * half to throw.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Geo3D.Tests
{
    public class SceneFileTests
    {
        /// <summary>
        /// One version-1 object: a name padded with zero bytes to 20, a type byte, a zero byte,
        /// colour R, G and B as ints, the vertex count and each coordinate as a double, then the
        /// face count and three int indices per face.
        /// </summary>
        private static void WriteVersion1Object(BinaryWriter w, byte[] name, byte type, Color color, double[] xyz, int[] faces)
        {
            byte[] field = new byte[20];
            name.CopyTo(field, 0);
            w.Write(field);
            w.Write(type);
            w.Write((byte)0);
            w.Write((int)color.R);
            w.Write((int)color.G);
            w.Write((int)color.B);
            w.Write(xyz.Length / 3);
            foreach (double d in xyz)
                w.Write(d);
            w.Write(faces.Length / 3);
            foreach (int i in faces)
                w.Write(i);
        }

        [Fact]
        public void OpensVersion1SceneWithMapTextureAndRejectsOtherHeaders()
        {
            Device device = TestScene.NewDevice();
            string path = TestScene.TempPath(".g3d");
            string png = Path.ChangeExtension(path, ".png");
            string bad = TestScene.TempPath(".g3d");

            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // Header bytes, then fields the test fills with fixed values and does not check,
                // then the object count of 2.
                w.Write(new byte[] { 90, 77, 75, 87, 0 });
                for (int i = 0; i < 14; i++)
                    w.Write(1.0);
                w.Write(new byte[256]);
                for (int i = 0; i < 3; i++)
                    w.Write(0.0);
                w.Write(2);
                // 179 is 'ł' in the file's code page; type 3 is a fault surface
                WriteVersion1Object(w, new byte[] { (byte)'I', 179, (byte)'y' }, 1, Color.FromArgb(10, 20, 30),
                    new double[] { 0, 0, 0, 1000, 0, 0, 0, 500, 0, 0, 0, -200 }, new[] { 0, 1, 2, 0, 3, 1, 0, 2, 3, 1, 3, 2 });
                // A name of 20 letters fills the field with no padding and must still come back
                // whole.
                WriteVersion1Object(w, Enumerable.Repeat((byte)'F', 20).ToArray(), 3, Color.FromArgb(200, 0, 0),
                    new double[] { 100, 100, 0, 900, 100, -150, 100, 400, -150 }, new[] { 0, 1, 2 });
            }
            using (Bitmap picture = new Bitmap(4, 2))
            {
                using (Graphics g = Graphics.FromImage(picture))
                    g.Clear(Color.Lime);
                picture.Save(png, ImageFormat.Png);
            }
            // The first two header bytes are swapped, so this file must be rejected.
            File.WriteAllBytes(bad, new byte[] { 77, 90, 75, 87, 0, 0, 0, 0 });

            Scene3D scene = new Scene3D();
            Assert.Equal(1, ObjectLoader.LoadG3D(device, scene, path, TestScene.Worker()));
            TestScene.Prepare(scene, device);

            Assert.Equal(new[] { "Iły", new string('F', 20) }, scene.objects3D.Select(o => o.name));
            // Type bytes 1 and 3 are read back as types 1 and 2.
            Assert.Equal(new[] { 1, 2 }, scene.objects3D.Select(o => o.type));
            Assert.Equal(new[] { Color.FromArgb(10, 20, 30).ToArgb(), Color.FromArgb(200, 0, 0).ToArgb() }, scene.objects3D.Select(o => o.color.ToArgb()));
            // The doubles are read back into the floats of Vector3; vertex 3 is the lowest point
            // of the four.
            Assert.Equal(new Vector3(0, 0, -200), scene.objects3D[0].vertexes3D[3]);
            Assert.Equal(new uint[] { 0, 1, 2 }, TestScene.Indices(scene.objects3D[1]));
            Assert.Equal(new Vector3(1000, 500, 0), scene.max);
            Assert.Equal(new Vector3(0, 0, -200), scene.min);
            // The picture beside the scene, drawn at alpha 128
            Assert.Equal(new Size(4, 2), scene.bitmapTexture.Size);
            Assert.Equal(Color.FromArgb(128, Color.Lime).ToArgb(), scene.bitmapTexture.GetPixel(1, 1).ToArgb());
            Assert.NotNull(scene.texture);

            Scene3D other = new Scene3D();
            Assert.Equal(-1, ObjectLoader.LoadG3D(device, other, bad, TestScene.Worker()));
            Assert.Empty(other.objects3D);
            Assert.Null(other.bitmapTexture);

            File.Delete(path);
            File.Delete(png);
            File.Delete(bad);
        }

        [Fact]
        public void SavedSceneOpensAgainWithAllItsParts()
        {
            Device device = TestScene.NewDevice();
            Scene3D scene = TestScene.TwoBlocks(device);
            // A fault triangle is added as the third object.
            TestScene.AddFault(scene, device, new[] { new Vector3(100, 100, 0), new Vector3(900, 100, -150), new Vector3(100, 400, -150) }, new[] { new Face(0, 1, 2) });

            Borehole borehole = new Borehole();
            borehole.CreateBorehole(scene, 300, 400);
            scene.boreholes.Add(borehole);
            List<PointF> line = new List<PointF> { new PointF(-100, 240), new PointF(1100, 260) };
            // The section keeps its model points, which reach past the blocks at both ends, beside
            // their normalized copies; only the model points are checked after reading.
            scene.crossSections.Add(new CrossSection(7, line, line.Select(p => TestScene.Normalize(scene, p.X, p.Y)).ToList(), TestScene.English()));
            View view = new View(3, "North", new Vector2(0.1f, 0.2f), new Vector2(0.3f, 0.4f), 5, 1.5f,
                new Quaternion(0, 0.5f, 0, 0.866f), new Quaternion(0.1f, 0, 0, 0.99f), 2.5f, 4, 6);
            scene.views.Add(view);
            // Non-ASCII letters and a CRLF in the info texts must survive the save unchanged.
            scene.nonEditableInfo = "Author: ZMKW";
            scene.editableInfo = "Wiercenie ąęź\r\nline 2";
            scene.superiorityMax = 20;
            scene.superiorityMin = 0.5f;
            scene.superiorityJump = 0.25f;

            string path = TestScene.TempPath(".g3d");
            ObjectLoader.SaveG3D_20(scene, path);
            Scene3D read = new Scene3D();
            Assert.Equal(2, ObjectLoader.LoadG3D(device, read, path, TestScene.Worker()));
            TestScene.Prepare(read, device);
            // A file that breaks off fails as a whole and leaves nothing loaded
            byte[] whole = File.ReadAllBytes(path);
            // Keeping only the first half of the bytes cuts the file inside its data.
            File.WriteAllBytes(path, whole.Take(whole.Length / 2).ToArray());
            Scene3D cut = new Scene3D();
            Assert.ThrowsAny<System.Exception>(() => ObjectLoader.LoadG3D(device, cut, path, TestScene.Worker()));
            Assert.Empty(cut.objects3D);
            File.Delete(path);

            Assert.Equal(new[] { "Sand", "Clay", "Fault" }, read.objects3D.Select(o => o.name));
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(scene.objects3D[i].type, read.objects3D[i].type);
                Assert.Equal(scene.objects3D[i].color.ToArgb(), read.objects3D[i].color.ToArgb());
                Assert.Equal(scene.objects3D[i].vertexes3D, read.objects3D[i].vertexes3D);
                Assert.Equal(TestScene.Indices(scene.objects3D[i]), TestScene.Indices(read.objects3D[i]));
            }
            Assert.Equal(scene.max, read.max);
            Assert.Equal(scene.min, read.min);

            Borehole b = Assert.Single(read.boreholes);
            Assert.Equal(new[] { 300f, 400f }, new[] { b.x, b.y });
            Assert.Equal(new[] { "Sand", "Clay" }, b.layers.Select(l => l.name));
            Assert.Equal(new[] { TestScene.SandColor.ToArgb(), TestScene.ClayColor.ToArgb() }, b.layers.Select(l => l.color.ToArgb()));
            // Layer tops and bottoms are compared exactly, with no rounding.
            Assert.Equal(borehole.layers.Select(l => l.top), b.layers.Select(l => l.top));
            Assert.Equal(borehole.layers.Select(l => l.bottom), b.layers.Select(l => l.bottom));

            CrossSection cs = Assert.Single(read.crossSections);
            Assert.Equal(7, cs.number);
            // The name read back matches the English form for number 7.
            Assert.Equal("Cross section 7", cs.name);
            Assert.Equal(2, cs.crossSectionCoordinates.Count);
            Assert.Equal(1100, cs.crossSectionCoordinates[1].X, 2);
            Assert.Equal(260, cs.crossSectionCoordinates[1].Y, 2);

            View v = Assert.Single(read.views);
            // Each View field is compared in the order the constructor takes them.
            Assert.Equal(new object[] { 3, "North", view.translate, view.translate2D, 5f, 1.5f, view.orientation, view.mouseDownOrientation, 2.5f, 4, 6 },
                new object[] { v.number, v.name, v.translate, v.translate2D, v.distanceZ, v.scale2D, v.orientation, v.mouseDownOrientation, v.superiority, v.trackBar1Value, v.trackBar2Value });

            Assert.Equal("Author: ZMKW", read.nonEditableInfo);
            Assert.Equal("Wiercenie ąęź\r\nline 2", read.editableInfo);
            Assert.Equal(new[] { 20f, 0.5f, 0.25f }, new[] { read.superiorityMax, read.superiorityMin, read.superiorityJump });
        }
    }
}
