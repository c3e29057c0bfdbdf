/*
 * Checks the ticks Scene3D.PrepareGrid gives for a 1000 by 500 by 200 box at exaggerations 1 and
 * 4, which must not change them, and that RenderGrid hands back the world transform it was given;
 * a flat, thin box then checks degenerate ranges.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Geo3D.Tests
{
    public class GridTests
    {
        [Fact]
        public void GridGraduatesTheSceneExtentAtAnyExaggeration()
        {
            Device device = TestScene.NewDevice();
            Scene3D scene = new Scene3D();
            scene.objects3D.Add(TestScene.Box(device, "Sand", Color.Red, new Vector3(0, 0, -200), new Vector3(1000, 500, 0)));
            scene.NormalizeObjectCoordinate(1.0f, -1.0f);

            foreach (float superiority in new[] { 1.0f, 4.0f })
            {
                scene.PrepareGrid(device, superiority, Color.White);
                Grid grid = scene.grid;
                Assert.Equal(new[] { 0, 200, 400, 600, 800 }, grid.divisionX);
                Assert.Equal(new[] { 0, 100, 200, 300, 400 }, grid.divisionY);
                Assert.Equal(new[] { -200, -150, -100, -50 }, grid.divisionZ);
                // The expected positions centre each axis on the box and divide by 500, half its
                // longest side: x 200 gives (200 - 500) / 500 = -0.6 and z -200 gives (-200 + 100)
                // / 500 = -0.2.
                Assert.Equal(new[] { -1, -0.6, -0.2, 0.2, 0.6 }, grid.nDivisionX.Select(v => Math.Round(v, 4)));
                Assert.Equal(new[] { -0.5, -0.3, -0.1, 0.1, 0.3 }, grid.nDivisionY.Select(v => Math.Round(v, 4)));
                Assert.Equal(new[] { -0.2, -0.1, 0, 0.1 }, grid.nDivisionZ.Select(v => Math.Round(v, 4)));

                Matrix world = Matrix.Translation(1, 2, 3);
                device.Transform.World = world;
                grid.RenderGrid(device, superiority, 0);
                Assert.Equal(world, device.Transform.World);
            }

            // A flat layer and a range under two units still get whole, distinct ticks
            Scene3D flat = new Scene3D();
            flat.objects3D.Add(TestScene.Box(device, "Flat", Color.Red, new Vector3(0, 0, 5), new Vector3(1000, 1.5f, 5)));
            flat.NormalizeObjectCoordinate(1.0f, -1.0f);
            // Run on a task with a 20-second wait, so a grid loop that never ends fails the test
            // instead of hanging it.
            Assert.True(Task.Run(() => flat.PrepareGrid(device, 1.0f, Color.White)).Wait(20000));
            Assert.Equal(new[] { 0, 1 }, flat.grid.divisionY);
            Assert.Equal(new[] { 5 }, flat.grid.divisionZ);
        }
    }
}
