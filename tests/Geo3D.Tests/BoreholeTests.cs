/*
 * Checks drill holes on the two-block test scene, whose layers the assertions place at 0 to -100
 * for Sand and -100 to -200 for Clay at x 300, y 400. A preview there gets one label per layer
 * top, and a preview that meets nothing renders without changing the device state. A Borehole
 * keeps each layer's name, colour, top and bottom. The profile window is then shown and closed
 * with that borehole, and finally the preview is updated against an emptied scene.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Geo3D.Tests
{
    public class BoreholeTests
    {
        [Fact]
        public void DrillHoleGivesEachLayerInModelUnits()
        {
            Device device = TestScene.NewDevice();
            Scene3D scene = TestScene.TwoBlocks(device);

            // PreviewBorehole is given the point after TestScene.Normalize, while
            // Borehole.CreateBorehole below takes the model coordinates 300, 400 directly.
            PointF at = TestScene.Normalize(scene, 300, 400);
            PreviewBorehole preview = new PreviewBorehole(at.X, at.Y);
            preview.CreatePreviewBorehole(device, scene, Color.Gray);
            // The labels sit in a private field read by reflection, so renaming that field breaks
            // this test.
            List<float> labels = (List<float>)typeof(PreviewBorehole).GetField("verticalBoreholeFloatDescription", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(preview);
            // One label a layer, at its top
            Assert.Equal(new[] { 0.0, -100.0 }, labels.Select(z => Math.Round(z, 2)));

            // A preview that met no layer draws nothing and leaves the caller's transform and lighting
            PreviewBorehole empty = new PreviewBorehole(5, 5);
            empty.CreatePreviewBorehole(device, scene, Color.Gray);
            Matrix world = Matrix.Translation(1, 2, 3);
            device.Transform.World = world;
            empty.RenderPreviewBorehole(device, 800, Color.Gray);
            Assert.Equal(world, device.Transform.World);
            Assert.True(device.RenderState.Lighting);

            Borehole borehole = new Borehole();
            borehole.CreateBorehole(scene, 300, 400);
            Assert.Equal(new[] { "Sand", "Clay" }, borehole.layers.Select(l => l.name));
            Assert.Equal(new[] { TestScene.SandColor.ToArgb(), TestScene.ClayColor.ToArgb() }, borehole.layers.Select(l => l.color.ToArgb()));
            Assert.Equal(new[] { 0.0, -100.0 }, borehole.layers.Select(l => Math.Round(l.top, 2)));
            Assert.Equal(new[] { -100.0, -200.0 }, borehole.layers.Select(l => Math.Round(l.bottom, 2)));

            Borehole outside = new Borehole();
            // x 1200 lies beyond the blocks, so the hole crosses no layer and its list stays
            // empty.
            outside.CreateBorehole(scene, 1200, 400);
            Assert.Empty(outside.layers);

            ProfilOtworu profile = new ProfilOtworu();
            profile.SetLanguage(TestScene.English());
            profile.SetBorehole(borehole);
            // What the window's handlers throw goes to Application.ThreadException
            Exception thrown = null;
            ThreadExceptionEventHandler record = (sender, e) => thrown = e.Exception;
            Application.ThreadException += record;
            profile.Show();
            profile.Close();
            Application.ThreadException -= record;
            Assert.Null(thrown);
            // The window has made its own device by the time it has been shown.
            Assert.NotNull(profile.device);

            // Updated where no layer is left, the preview keeps none of its freed label meshes
            scene.objects3D.Clear();
            preview.UpdatePreviewBorehole(device, scene, Color.Gray);
            Assert.Empty((List<Mesh>)typeof(PreviewBorehole).GetField("verticalBoreholeMeshDescription", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(preview));
        }
    }
}
