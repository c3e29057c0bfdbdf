/*
 * Drives MainForm on the two-block scene saved with SaveG3D_20 and opened in a shown form,
 * checking the object list, that a saved view comes back once after save, close and reopen, and
 * the messages that bad borehole and cross-section input return.
 */
using System.IO;
using Xunit;

namespace Geo3D.Tests
{
    public class MainFormTests
    {
        private static MainForm OpenTwoBlocks()
        {
            string path = TestScene.TempPath(".g3d");
            ObjectLoader.SaveG3D_20(TestScene.TwoBlocks(TestScene.NewDevice()), path);

            MainForm form = new MainForm();
            form.Show();
            // 2 is what opening a file written by SaveG3D_20 returns.
            Assert.Equal(2, form.OpenScene(path));
            File.Delete(path);
            return form;
        }

        [Fact]
        public void OpenSceneFillsTheObjectList()
        {
            using (MainForm form = OpenTwoBlocks())
            {
                Assert.Equal(new object[] { "Sand", "Clay" }, new object[] { form.listObjects.Items[0], form.listObjects.Items[1] });
                Assert.True(form.listObjects.GetItemChecked(0));
                Assert.NotNull(form.scene3D.grid);
            }
        }

        [Fact]
        public void SavedSceneReopensWithItsViewsOnce()
        {
            string path = TestScene.TempPath(".g3d");
            using (MainForm form = OpenTwoBlocks())
            {
                form.SaveView();
                form.SaveScene(path);
                form.CloseScene();
                Assert.Empty(form.listViews.Items);

                Assert.Equal(2, form.OpenScene(path));
                Assert.Equal(new object[] { "View 1" }, new object[] { form.listViews.Items[0] });
                // Single guards against the reopened view being listed twice.
                Assert.Single(form.listViews.Items);
            }
            File.Delete(path);
        }

        [Fact]
        public void DrillHoleAndCrossSectionInputsAreChecked()
        {
            using (MainForm form = OpenTwoBlocks())
            {
                // Unparsable text, then a point beyond the model, give message keys; a valid point
                // returns null, adds one borehole and sets mode to 1.
                Assert.Equal("messages_Wrong_borehole_coordinates", form.MakeBorehole("abc", "100"));
                Assert.Equal("messages_Borehole_coordinates_outside_the_model", form.MakeBorehole("1500", "100"));
                Assert.Null(form.MakeBorehole("300.5", "210.3"));
                Assert.Single(form.listBoreholes.Items);
                Assert.Equal(1, form.mode);

                // A line with three numbers is an error, and a single point is answered like
                // points outside the model; none of these adds a section.
                Assert.Equal("messages_Error", form.MakeCrossSection("100 50 7\n900 400"));
                Assert.Equal("messages_Outside_the_model", form.MakeCrossSection("100 50"));
                Assert.Equal("messages_Outside_the_model", form.MakeCrossSection("2000 3000\n2500 3300"));
                Assert.Empty(form.scene3D.crossSections);
            }
        }
    }
}
