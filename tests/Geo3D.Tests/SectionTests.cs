/*
 * Tests the vertical and horizontal cross-section builders against the two-block scene from
 * TestScene. The vertical test maps two map points through the scene bounds and builds a section
 * from them. It then checks the one sub-section's depth range and trimming, and reads each
 * column's colours back from its saved binary form. It also checks that a line that misses the
 * blocks yields nothing. The horizontal test adds a two-wall fault and slices at -50, reading
 * private fields by reflection to check the clipped meshes and fault traces, then moves the plane
 * to -150 and renders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Geo3D.Tests
{
    public class SectionTests
    {
        /// <summary>
        /// Keeps the raw points and their normalized copies side by side; each copy is mapped
        /// through the scene's current bounds, so the scene must be prepared before this is called.
        /// </summary>
        private static CrossSection Section(Scene3D scene, int number, params PointF[] points)
        {
            List<PointF> normalized = points.Select(p => TestScene.Normalize(scene, p.X, p.Y)).ToList();
            return new CrossSection(number, points.ToList(), normalized, TestScene.English());
        }

        /// <summary>The colours of each layer column, read from the saved sub-section.</summary>
        private static List<int[]> SavedColumnColours(SubCrossSection sub)
        {
            // Walks the layout written by SaveSubCrossSection: a 20-byte header, an int count with
            // that many 8-byte entries, then an int column count. Each column has an int layer
            // count, and each layer has an ARGB int followed by 12 + 5 * 16 = 92 skipped bytes;
            // only the colours are kept.
            MemoryStream stream = new MemoryStream();
            sub.SaveSubCrossSection(new BinaryWriter(stream));
            stream.Position = 0;
            BinaryReader r = new BinaryReader(stream);
            r.ReadBytes(5 * 4);
            r.ReadBytes(8 * r.ReadInt32());
            List<int[]> columns = new List<int[]>();
            for (int c = r.ReadInt32(); c > 0; c--)
            {
                int[] colours = new int[r.ReadInt32()];
                for (int i = 0; i < colours.Length; i++)
                {
                    colours[i] = r.ReadInt32();
                    r.ReadBytes(12 + 5 * 16);
                }
                columns.Add(colours);
            }
            return columns;
        }

        [Fact]
        public void VerticalSectionShowsTheBlocksItCrosses()
        {
            Device device = TestScene.NewDevice();
            Scene3D scene = TestScene.TwoBlocks(device);
            CrossSection section = Section(scene, 1, new PointF(-100, 200), new PointF(1100, 220));

            // The line runs from x -100 to 1100 with y near 200, so it crosses the 0..1000 by
            // 0..500 blocks in one stretch and one sub-section is made.
            Assert.Equal(1, section.CreateCrossSection(device, scene, section.crossSectionNormalizedCoordinates, TestScene.English()));
            // The section is added and the scene prepared again, as the program does after a load
            // or an import, before the sub-section fields are read.
            scene.crossSections.Add(section);
            TestScene.Prepare(scene, device);

            SubCrossSection sub = Assert.Single(section.subCrossSections);
            // The depth range spans both blocks, from the top of Sand at 0 to the bottom of Clay
            // at -200.
            Assert.Equal(0, sub.zMax, 2);
            Assert.Equal(-200, sub.zMin, 2);
            // Trimmed to where the line meets the blocks
            Assert.InRange(sub.xStart, 0, 1);
            // The ends land at the block faces x 0 and 1000, and the tolerance of 1 allows for
            // rounding.
            Assert.InRange(sub.xEnd, 999, 1000);
            List<int[]> columns = SavedColumnColours(sub);
            // There is one saved column per normalized point of the sub-section.
            Assert.Equal(sub.subCrossSectionNormalizedPoints.Count, columns.Count);
            // Every column lists Sand then Clay, since the line lies inside both blocks along its
            // whole trimmed length.
            Assert.All(columns, c => Assert.Equal(new[] { TestScene.SandColor.ToArgb(), TestScene.ClayColor.ToArgb() }, c));
            Assert.NotNull(sub.subCrossSectionTexture2D);
            // Rendering is only checked to run without throwing.
            section.RenderCrossSection(device, scene, scene.nmax.Z, scene.nmin.Z, sub.lengthSubCrossSection, 800, 600, -1.2f, 1.2f, -0.5f, 0.5f, TestScene.English());

            // Here y runs from 600 to 700, beyond the blocks' 0..500 extent, so no sub-section is
            // made.
            CrossSection miss = Section(scene, 2, new PointF(-100, 600), new PointF(1100, 700));
            Assert.Equal(0, miss.CreateCrossSection(device, scene, miss.crossSectionNormalizedCoordinates, TestScene.English()));
            Assert.Empty(miss.subCrossSections);
        }

        private static float[] Heights(Mesh mesh)
        {
            // The vertex buffer is read as PositionNormalColored vertices, one per mesh vertex,
            // and only their Z values are returned.
            CustomVertex.PositionNormalColored[] v = (CustomVertex.PositionNormalColored[])mesh.LockVertexBuffer(typeof(CustomVertex.PositionNormalColored), LockFlags.ReadOnly, mesh.NumberVertices);
            mesh.UnlockVertexBuffer();
            return v.Select(p => p.Z).ToArray();
        }

        [Fact]
        public void HorizontalSliceKeepsWhatLiesBelowThePlane()
        {
            Device device = TestScene.NewDevice();
            Scene3D scene = TestScene.TwoBlocks(device);
            // A fault of two walls, at x 200 and 800, that each scan row at the plane crosses twice
            Vector3[] walls = new[] { 200f, 800f }.SelectMany(x => new[] { new Vector3(x, 0, 0), new Vector3(x, 500, 0), new Vector3(x, 0, -200), new Vector3(x, 500, -200) }).ToArray();
            TestScene.AddFault(scene, device, walls, new[] { new Face(0, 1, 2), new Face(1, 3, 2), new Face(4, 5, 6), new Face(5, 7, 6) });
            // The private field holds one clipped mesh per object; the test reads index 0 as Sand
            // and index 1 as Clay.
            FieldInfo cutField = typeof(HorizontalCrossSection).GetField("meshCrossSection", BindingFlags.NonPublic | BindingFlags.Instance);
            // -50 in scene units lies halfway through Sand and is mapped here into the normalized
            // depth range.
            float z = GeoUTIL.NormalizeValue(-50, scene.nmax.Z, scene.nmin.Z, scene.max.Z, scene.min.Z);

            HorizontalCrossSection slice = new HorizontalCrossSection();
            slice.PrepareCrossSection(device, scene, z, 256, TestScene.Worker());
            Mesh[] cut = (Mesh[])cutField.GetValue(slice);
            // Sand is cut at the plane (its bottom and the lower part of each side, 3 triangles a
            // side); Clay lies wholly below it and stays whole
            Assert.Equal(2 + 4 * 3, cut[0].NumberFaces);
            // The cut Sand's top lies on the plane and its bottom stays at -100.
            Assert.Equal(z, Heights(cut[0]).Max(), 5);
            Assert.Equal(GeoUTIL.NormalizeValue(-100, scene.nmax.Z, scene.nmin.Z, scene.max.Z, scene.min.Z), Heights(cut[0]).Min(), 5);
            // Clay keeps all 12 triangles of its box.
            Assert.Equal(12, cut[1].NumberFaces);
            Assert.True(Heights(cut[1]).Max() < z);
            Assert.Equal(new Size(256, 256), slice.bitmapHorizontalCrossSection.Size);
            // There is one trace list for the single fault; the first X of each line, rounded to 3
            // places, must give exactly the two normalized wall positions.
            List<List<CustomVertex.PositionColored[]>> traces = (List<List<CustomVertex.PositionColored[]>>)typeof(HorizontalCrossSection).GetField("crossSectionForFaults", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(slice);
            Assert.Equal(new[] { 200f, 800f }.Select(x => Math.Round(TestScene.Normalize(scene, x, 0).X, 3)),
                Assert.Single(traces).Select(line => Math.Round(line[0].X, 3)).Distinct().OrderBy(x => x));
            Assert.NotNull(slice.renderTexture);

            // -150 lies wholly below Sand and halfway into Clay.
            float deeper = GeoUTIL.NormalizeValue(-150, scene.nmax.Z, scene.nmin.Z, scene.max.Z, scene.min.Z);
            slice.ActualizeCrossSection(device, scene, deeper, TestScene.Worker());
            cut = (Mesh[])cutField.GetValue(slice);
            // Sand lies wholly above the new plane, so no mesh is kept for it.
            Assert.Null(cut[0]);
            Assert.Equal(deeper, Heights(cut[1]).Max(), 5);
            Assert.NotNull(slice.renderTexture);

            // The effect is compiled from shader source, and rendering with identity matrices is
            // only checked not to throw.
            Effect effect = Effect.FromString(device, Shaders.ShadingBlend, null, null, ShaderFlags.None, null);
            slice.RenderHorizontalCrossSection(device, effect, Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity);
        }
    }
}
