using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Geo3D
{
    /// <summary>
    /// The main window: one device on the viewport, one scene, and the panels and menus that
    /// start each task.
    /// </summary>
    public class MainForm : Form
    {
        public Device device;
        public Scene3D scene3D = new Scene3D();
        private WindRose windRose;
        private ResourceManager rm = Lang_EN.ResourceManager;
        private Effect shadingBlend;
        private Effect noShadingBlend;
        private PreviewBorehole previewBorehole;
        private HorizontalCrossSection horizontalCrossSection;
        private float sliceDepth; // normalized depth of the horizontal slice
        private bool loading; // the scene is filled on another thread and is not drawn meanwhile
        private Color fontColor = Color.White;
        private int colorIndex;
        public int mode; // 0 3D, 1 drill hole, 2 vertical section, 3 horizontal slice

        // Camera state, as View saves it
        private Vector2 translate;
        private Vector2 translate2D;
        private float distanceZ = 4.0f;
        private float scale2D = 1.0f;
        private Quaternion orientation = Quaternion.Identity;
        private Quaternion mouseDownOrientation = Quaternion.Identity;
        private float superiority = 1.0f;
        private Point mouseDownPoint;
        private Vector2 mouseDownTranslate;

        private MenuStrip menuStrip;
        private ToolStripMenuItem menuFile, menuOpen, menuImportObjects, menuSaveScene, menuCloseScene, menuExit;
        private ToolStripMenuItem menuView, menuSaveView;
        private ToolStripMenuItem menuOptions, menuFaultSurfaces, menuSetExaggeration, menuLanguage, menuEnglish, menuPolish;
        private ToolStrip modeStrip;
        private ToolStripButton[] modeButtons;
        private ToolStripProgressBar progressBar;
        private ToolStripLabel statusLabel;
        private Panel viewport;
        private TrackBar trackBar1;
        private TrackBar trackBar2;
        private TabControl tabs;
        private TabPage tabObjects, tabDrillHole, tabBoreholes, tabCrossSections, tabSliceMap, tabScenes, tabInfo;
        public CheckedListBox listObjects;
        public ListBox listBoreholes;
        public ListBox listCrossSections;
        public ListBox listViews;
        private ContextMenuStrip menuObjects, menuBoreholes, menuCrossSections, menuViews;
        private TextBox textBoxX, textBoxY, textBoxPoints, textBoxModelInfo, textBoxNotes;
        private Button buttonDrill, buttonCrossSection;
        private Label labelModelInfo, labelNotes;

        public MainForm()
        {
            InitializeComponent();

            PresentParameters pp = new PresentParameters();
            pp.Windowed = true;
            pp.SwapEffect = SwapEffect.Discard;
            pp.AutoDepthStencilFormat = DepthFormat.D24X8;
            pp.EnableAutoDepthStencil = true;
            // Render clears the Z-buffer every frame, so the device is created with an automatic
            // D24X8 depth-stencil on the viewport panel.
            device = new Device(0, DeviceType.Hardware, viewport, CreateFlags.HardwareVertexProcessing, pp);
            shadingBlend = Effect.FromString(device, Shaders.ShadingBlend, null, null, ShaderFlags.None, null);
            noShadingBlend = Effect.FromString(device, Shaders.NoShadingBlend, null, null, ShaderFlags.None, null);
            windRose = new WindRose(device);

            // This fits trackBar1 to the empty scene's exaggeration settings before anything is
            // loaded.
            SetSuperiorityRange();
            SetLanguage(Lang_EN.ResourceManager);
        }

        #region FILE

        /// <summary>
        /// Loads a .g3d scene in a BackgroundWorker, then normalizes it and takes its camera.
        /// Returns what LoadG3D returns.
        /// </summary>
        public int OpenScene(string filename)
        {
            // The file is loaded into a fresh Scene3D.
            CloseScene();

            // The value stays -1 if LoadG3D throws, because nothing handles the worker's error, so
            // a throw is reported like a bad file.
            int version = -1;
            statusLabel.Text = rm.GetString("other_Loading");
            // The Maximum is the file's length in bytes, and NewWorker clamps every report to it.
            progressBar.Maximum = (int)new FileInfo(filename).Length;
            BackgroundWorker bW = NewWorker();
            bW.DoWork += delegate { version = ObjectLoader.LoadG3D(device, scene3D, filename, bW); };
            // Paint skips RenderScene while loading is true, because the worker is filling scene3D
            // on another thread.
            loading = true;
            bW.RunWorkerAsync();
            // This method blocks until the worker ends. The DoEvents loop keeps the message pump
            // running so that ProgressChanged, which is posted to this thread, reaches the bar and
            // the window still repaints.
            while (bW.IsBusy)
                Application.DoEvents();
            loading = false;
            statusLabel.Text = "";

            if (version == -1)
            {
                MessageBox.Show(rm.GetString("messages_Sorry_file_errors_encountered"));
                return version;
            }

            // Normalizing and preparation run only after a successful load.
            scene3D.NormalizeObjectCoordinate(1.0f, -1.0f);
            scene3D.PrepareOthersObjects(device, superiority, fontColor);
            orientation = scene3D.orientation;
            mouseDownOrientation = orientation;
            // A stored distance of 0 or less keeps the current camera distance.
            if (scene3D.distanceZ > 0)
                distanceZ = scene3D.distanceZ;
            // The new scene may bring its own superiorityMax and superiorityJump.
            SetSuperiorityRange();
            RefreshLists();
            return version;
        }

        // Imports each file as a 3D block, or as a fault surface while Fault surfaces is checked
        public void ImportObjects(string[] filenames)
        {
            // One type applies to the whole batch of files.
            int type = menuFaultSurfaces.Checked ? OBJ_TYPE.FAULT : OBJ_TYPE.BUILDING;
            int progress = 0;
            // The total starts at 1, so it is never 0 even when every file is empty.
            progressBar.Maximum = 1;
            foreach (string filename in filenames)
                progressBar.Maximum += (int)new FileInfo(filename).Length;

            foreach (string filename in filenames)
            {
                // colorIndex advances even for a file that fails, and progress accumulates across
                // files through ref.
                Object3D obj = ObjectLoader.LoadObject(device, filename, colorIndex++, type, NewWorker(), ref progress);
                if (obj == null)
                {
                    MessageBox.Show(rm.GetString("messages_Sorry_file_errors_encountered"));
                    // A file that fails is skipped, and the remaining files are still imported.
                    continue;
                }

                scene3D.AddObjectToScene(device, obj, superiority, type, fontColor);
                scene3D.PrepareOthersObjects(device, superiority, fontColor);
            }

            progressBar.Value = 0;
            RefreshLists();
        }

        public void SaveScene(string filename)
        {
            // The camera and the notes are copied into the scene so that SaveG3D_20 writes them.
            scene3D.orientation = orientation;
            scene3D.distanceZ = distanceZ;
            scene3D.editableInfo = textBoxNotes.Text;
            ObjectLoader.SaveG3D_20(scene3D, filename);
        }

        // ClearScene frees the scene's parts; a new Scene3D drops its views, notes and settings too
        public void CloseScene()
        {
            scene3D.ClearScene();
            scene3D = new Scene3D();
            SetSuperiorityRange();
            ClearHorizontalCrossSection();
            if (previewBorehole != null)
                previewBorehole.ClearPreviewBorehole();
            previewBorehole = null;
            RefreshLists();
        }

        #endregion

        #region PANELS

        /// <summary>
        /// Makes the drill-hole preview and a borehole at a point given in model units. Returns
        /// the key of the message to show, or null.
        /// </summary>
        public string MakeBorehole(string textX, string textY)
        {
            float x, y;
            // Invariant culture means the decimal separator is always a point: "12.5" parses and
            // "12,5" fails, whatever the user's locale.
            if (!float.TryParse(textX, NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(textY, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return "messages_Wrong_borehole_coordinates";

            // The bounds are inclusive and in model units. An empty scene is rejected before its
            // min and max are used.
            if (scene3D.objects3D.Count == 0 || x < scene3D.min.X || x > scene3D.max.X || y < scene3D.min.Y || y > scene3D.max.Y)
                return "messages_Borehole_coordinates_outside_the_model";

            if (previewBorehole != null)
                previewBorehole.ClearPreviewBorehole();
            // The preview takes normalized coordinates, while the borehole below takes model
            // units.
            previewBorehole = new PreviewBorehole(NormalizeX(x), NormalizeY(y));
            previewBorehole.CreatePreviewBorehole(device, scene3D, Color.White);

            Borehole borehole = new Borehole();
            borehole.CreateBorehole(scene3D, x, y);
            scene3D.boreholes.Add(borehole);

            // Mode 1 is the drill-hole view that draws the preview.
            SetMode(1);
            RefreshLists();
            return null;
        }

        /// <summary>
        /// Cuts a vertical cross-section along the points, one "x y" pair in model units a line.
        /// Returns the key of the message to show, or null.
        /// </summary>
        public string MakeCrossSection(string text)
        {
            List<PointF> points = new List<PointF>();
            List<PointF> normalizedPoints = new List<PointF>();
            // Blank lines are dropped, and a single bad line rejects the whole input. For example,
            // "100 200\n150 250" gives two points.
            foreach (string line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                float x, y;
                if (pair.Length != 2 || !float.TryParse(pair[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    return "messages_Error";

                points.Add(new PointF(x, y));
                normalizedPoints.Add(new PointF(NormalizeX(x), NormalizeY(y)));
            }

            // Numbers continue from the last section rather than from the count, so after
            // deletions a number is not reused: sections 1, 2 and 5 make the next one 6.
            int number = scene3D.crossSections.Count == 0 ? 1 : scene3D.crossSections[scene3D.crossSections.Count - 1].number + 1;
            CrossSection crossSection = new CrossSection(number, points, normalizedPoints, rm);
            // A result of 0 means the line did not cross the model, and the section is then not
            // added.
            if (crossSection.CreateCrossSection(device, scene3D, normalizedPoints, rm) == 0)
                return "messages_Outside_the_model";

            scene3D.crossSections.Add(crossSection);
            scene3D.NormalizeObjectCoordinate(1.0f, -1.0f);
            scene3D.PrepareGrid(device, superiority, fontColor);
            RefreshLists();
            return null;
        }

        // Makes the horizontal slice at the depth that trackBar2 sets
        public void MakeHorizontalSlice()
        {
            if (scene3D.objects3D.Count == 0)
                return;

            // The multiplication comes before the division, so the expression stays in float;
            // Value / Maximum on its own would be integer division. Example: Value 25 of 100,
            // min.Z -500, max.Z 0 gives -375.
            float depth = scene3D.min.Z + (scene3D.max.Z - scene3D.min.Z) * trackBar2.Value / trackBar2.Maximum;
            statusLabel.Text = rm.GetString("other_Making_horizontal_slice_at") + depth.ToString("0.0");
            // Refresh paints the status text now, before the slice work blocks the UI thread.
            Refresh();

            ClearHorizontalCrossSection();
            // The normalized depth is kept so that ActualizeCrossSection can rebuild the slice at
            // the same place.
            sliceDepth = GeoUTIL.NormalizeValue(depth, scene3D.nmax.Z, scene3D.nmin.Z, scene3D.max.Z, scene3D.min.Z);
            horizontalCrossSection = new HorizontalCrossSection();
            progressBar.Maximum = 2 * 2000 * scene3D.objects3D.Count + 2048;
            horizontalCrossSection.PrepareCrossSection(device, scene3D, sliceDepth, 1024, NewWorker());

            progressBar.Value = 0;
            statusLabel.Text = "";
            SetMode(3);
        }

        public void SaveView()
        {
            // The same numbering rule as for cross-sections applies.
            int number = scene3D.views.Count == 0 ? 1 : scene3D.views[scene3D.views.Count - 1].number + 1;
            scene3D.views.Add(new View(number, rm.GetString("messages_View") + " " + number, translate, translate2D, distanceZ, scale2D, orientation, mouseDownOrientation, superiority, trackBar1.Value, trackBar2.Value));
            RefreshLists();
        }

        public void RestoreView(int index)
        {
            View view = scene3D.views[index];
            translate = view.translate;
            translate2D = view.translate2D;
            distanceZ = view.distanceZ;
            scale2D = view.scale2D;
            orientation = view.orientation;
            mouseDownOrientation = view.mouseDownOrientation;
            superiority = view.superiority;
            // Both track bars are clamped because a saved value may lie outside the current range,
            // and TrackBar.Value throws outside Minimum..Maximum.
            trackBar1.Value = Math.Max(trackBar1.Minimum, Math.Min(trackBar1.Maximum, view.trackBar1Value));
            trackBar2.Value = Math.Max(trackBar2.Minimum, Math.Min(trackBar2.Maximum, view.trackBar2Value));
            if (scene3D.objects3D.Count > 0)
                scene3D.PrepareGrid(device, superiority, fontColor);
            viewport.Invalidate();
        }

        public void RefreshLists()
        {
            // The lists are rebuilt in scene order. The handlers use a list's SelectedIndex
            // directly as an index into the matching scene collection, so both orders must stay
            // the same.
            listObjects.Items.Clear();
            foreach (Object3D obj in scene3D.objects3D)
                listObjects.Items.Add(obj.name, obj.visible);

            listBoreholes.Items.Clear();
            foreach (Borehole borehole in scene3D.boreholes)
                listBoreholes.Items.Add(borehole.x.ToString("0.0") + "; " + borehole.y.ToString("0.0"));

            listCrossSections.Items.Clear();
            foreach (CrossSection crossSection in scene3D.crossSections)
                listCrossSections.Items.Add(crossSection.name);

            listViews.Items.Clear();
            foreach (View view in scene3D.views)
                listViews.Items.Add(view.name);

            textBoxModelInfo.Text = scene3D.nonEditableInfo;
            // Setting the text fires TextChanged, which writes the same text back into
            // scene3D.editableInfo.
            textBoxNotes.Text = scene3D.editableInfo;
            viewport.Invalidate();
        }

        private void ClearHorizontalCrossSection()
        {
            if (horizontalCrossSection != null)
                horizontalCrossSection.ClearCrossSection();
            horizontalCrossSection = null;
        }

        private float NormalizeX(float x)
        {
            // This maps a model-unit value into the scene's normalized range, using max/min and
            // nmax/nmin.
            return GeoUTIL.NormalizeValue(x, scene3D.nmax.X, scene3D.nmin.X, scene3D.max.X, scene3D.min.X);
        }

        private float NormalizeY(float y)
        {
            return GeoUTIL.NormalizeValue(y, scene3D.nmax.Y, scene3D.nmin.Y, scene3D.max.Y, scene3D.min.Y);
        }

        private BackgroundWorker NewWorker()
        {
            BackgroundWorker bW = new BackgroundWorker();
            bW.WorkerReportsProgress = true;
            bW.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                // ProgressBar.Value throws above Maximum, so every report is clamped to the
                // Maximum the caller set.
                progressBar.Value = Math.Min(e.ProgressPercentage, progressBar.Maximum);
            };
            return bW;
        }

        #endregion

        #region OPTIONS

        // trackBar1 runs in steps of superiorityJump up to superiorityMax, never 0
        private void SetSuperiorityRange()
        {
            trackBar1.Minimum = 1;
            // Example: superiorityMax 10 and superiorityJump 0.5 give Maximum 20. A max below the
            // step still gives 1.
            trackBar1.Maximum = Math.Max(1, (int)Math.Round(scene3D.superiorityMax / scene3D.superiorityJump));
            // This snaps the current exaggeration to the nearest step: superiority 1.2 with step
            // 0.5 gives Value 2.
            trackBar1.Value = Math.Max(1, Math.Min(trackBar1.Maximum, (int)Math.Round(superiority / scene3D.superiorityJump)));
            // superiority is always a whole multiple of the step, matching trackBar1_Scroll.
            superiority = trackBar1.Value * scene3D.superiorityJump;
        }

        private void SetExaggeration()
        {
            Form dialog = new Form();
            dialog.Text = rm.GetString("exaggeration_Vertical_exaggeration_settings");
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.ClientSize = new Size(320, 100);
            NumericUpDown max = new NumericUpDown();
            NumericUpDown step = new NumericUpDown();
            max.DecimalPlaces = step.DecimalPlaces = 2;
            // A minimum of 0.01 keeps superiorityJump above 0, because SetSuperiorityRange divides
            // by it.
            max.Minimum = step.Minimum = 0.01m;
            max.Maximum = step.Maximum = 1000;
            step.Increment = 0.01m;
            // NumericUpDown.Value throws outside 0.01..1000, so the scene's stored values must lie
            // in that range.
            max.Value = (decimal)scene3D.superiorityMax;
            step.Value = (decimal)scene3D.superiorityJump;
            Label labelMax = new Label();
            labelMax.Text = rm.GetString("exaggeration_Max_vertical_exaggeration");
            Label labelStep = new Label();
            labelStep.Text = rm.GetString("exaggeration_Vertical_exaggeration_step");
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            labelMax.SetBounds(8, 10, 200, 20);
            max.SetBounds(210, 8, 100, 20);
            labelStep.SetBounds(8, 40, 200, 20);
            step.SetBounds(210, 38, 100, 20);
            ok.SetBounds(235, 68, 75, 25);
            dialog.Controls.AddRange(new Control[] { labelMax, max, labelStep, step, ok });
            dialog.AcceptButton = ok;

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                scene3D.superiorityMax = (float)max.Value;
                scene3D.superiorityJump = (float)step.Value;
                SetSuperiorityRange();
                if (scene3D.objects3D.Count > 0)
                    scene3D.PrepareGrid(device, superiority, fontColor);
                viewport.Invalidate();
            }
            // A form shown with ShowDialog is not disposed when it closes.
            dialog.Dispose();
        }

        public void SetLanguage(ResourceManager rm)
        {
            // The ResourceManager is stored so that later messages and dialogs use the chosen
            // language.
            this.rm = rm;
            Text = "Geo3D";
            menuFile.Text = rm.GetString("menu_File");
            menuOpen.Text = rm.GetString("menu_Open");
            menuImportObjects.Text = rm.GetString("menu_Import_objects");
            menuSaveScene.Text = rm.GetString("menu_Save_scene");
            menuCloseScene.Text = rm.GetString("menu_Close_scene");
            menuExit.Text = rm.GetString("menu_Exit");
            menuView.Text = rm.GetString("menu_View");
            menuSaveView.Text = rm.GetString("menu_Save_view");
            menuOptions.Text = rm.GetString("menu_Options");
            menuFaultSurfaces.Text = rm.GetString("menu_Fault_surfaces");
            menuSetExaggeration.Text = rm.GetString("menu_Set_exaggeration");
            menuLanguage.Text = rm.GetString("menu_Language");
            menuEnglish.Text = rm.GetString("menu_English");
            menuPolish.Text = rm.GetString("menu_Polish");
            modeButtons[0].Text = "3D";
            modeButtons[1].Text = rm.GetString("panel_Drill_hole");
            modeButtons[2].Text = rm.GetString("other_Cross_section");
            modeButtons[3].Text = rm.GetString("panel_Slice_map");
            tabObjects.Text = rm.GetString("panel_Objects");
            tabDrillHole.Text = rm.GetString("panel_Drill_hole");
            tabBoreholes.Text = rm.GetString("panel_Boreholes");
            tabCrossSections.Text = rm.GetString("panel_Cross_sections");
            tabSliceMap.Text = rm.GetString("panel_Slice_map");
            tabScenes.Text = rm.GetString("panel_Scenes");
            tabInfo.Text = rm.GetString("panel_Info");
            buttonDrill.Text = rm.GetString("panel_Drill_hole");
            buttonCrossSection.Text = rm.GetString("crossSection_Cross_section");
            labelModelInfo.Text = rm.GetString("info_Model_info");
            labelNotes.Text = rm.GetString("info_Notes");
            // The Items indices follow the order in which the handlers were passed to
            // NewContextMenu.
            menuObjects.Items[0].Text = rm.GetString("panelContext_Delete_object");
            menuBoreholes.Items[0].Text = rm.GetString("panelContext_Delete_borehole");
            menuBoreholes.Items[1].Text = rm.GetString("panelContext_Delete_all_boreholes");
            menuCrossSections.Items[0].Text = rm.GetString("panelContext_Delete_cross_section");
            menuCrossSections.Items[1].Text = rm.GetString("panelContext_Delete_all_cross_sections");
            menuViews.Items[0].Text = rm.GetString("panelContext_Delete_scene");
            menuViews.Items[1].Text = rm.GetString("panelContext_Delete_all_scenes");
        }

        private void SetMode(int mode)
        {
            this.mode = mode;
            for (int i = 0; i < modeButtons.Length; i++)
                modeButtons[i].Checked = i == mode;
            viewport.Invalidate();
        }

        #endregion

        #region RENDERING

        private void Render()
        {
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
            device.BeginScene();

            // Mode 2 without a selected section falls back to the scene, and nothing is drawn
            // while loading.
            if (mode == 2 && listCrossSections.SelectedIndex != -1)
                RenderSelectedCrossSection();
            else if (scene3D.objects3D.Count > 0 && !loading)
                RenderScene();

            device.EndScene();
            device.Present();
        }

        // Modes 0 and 3 look at the model in perspective; modes 1 and 2 look down on the map
        private void SetCamera()
        {
            // Max(1, Height) avoids a division by zero when the panel has no height, for example
            // while minimized.
            float aspect = (float)viewport.Width / Math.Max(1, viewport.Height);
            if (mode == 0 || mode == 3)
            {
                device.Transform.Projection = Matrix.PerspectiveFovRH((float)Math.PI / 4, aspect, 0.1f, 100.0f);
                device.Transform.View = Matrix.Translation(translate.X, translate.Y, -distanceZ);
                // Z is scaled before the rotation, so the exaggeration stretches the model's own
                // vertical axis.
                device.Transform.World = Matrix.Scaling(1.0f, 1.0f, superiority) * Matrix.RotationQuaternion(orientation);
            }
            else
            {
                // h is half the visible height: scale2D 2 gives h 0.8, a window 1.6 units tall.
                float h = 1.6f / scale2D;
                device.Transform.Projection = Matrix.OrthoOffCenterRH(translate2D.X - h * aspect, translate2D.X + h * aspect, translate2D.Y - h, translate2D.Y + h, 1.0f, 1000.0f);
                device.Transform.View = Matrix.Identity;
                // The shift to z -10 places the model between the near plane at 1 and the far
                // plane at 1000, since the view is the identity.
                device.Transform.World = Matrix.Scaling(1.0f, 1.0f, superiority) * Matrix.Translation(0.0f, 0.0f, -10.0f);
            }
        }

        private void RenderScene()
        {
            SetCamera();
            // The world matrix is saved because the wind rose overwrites World, and it is restored
            // after the rose is drawn.
            Matrix world = device.Transform.World;
            // Culling is off so that surfaces show from both sides.
            device.RenderState.CullMode = Cull.None;
            device.RenderState.Lighting = false;
            device.VertexFormat = CustomVertex.PositionNormalColored.Format;
            foreach (Object3D obj in scene3D.objects3D)
            {
                if (obj.visible)
                    obj.mesh.DrawSubset(0);
            }

            scene3D.grid.RenderGrid(device, superiority, mode);

            if (scene3D.texture != null && scene3D.visibleTexture)
                RenderTextured(noShadingBlend, world, CustomVertex.PositionTextured.Format, scene3D.texture, scene3D.textureSurface);

            foreach (CrossSection crossSection in scene3D.crossSections)
            {
                foreach (SubCrossSection sub in crossSection.subCrossSections)
                    RenderTextured(shadingBlend, world, CustomVertex.PositionNormalTextured.Format, sub.subCrossSectionTexture3D, sub.subCrossSectionNormalizeSurface);
            }

            // The rose is drawn at 0.1 scale, turns with the model, and sits 0.3 outside the nmin
            // corner.
            device.Transform.World = Matrix.Scaling(0.1f, 0.1f, 0.1f) * Matrix.RotationQuaternion(orientation) * Matrix.Translation(scene3D.nmin.X - 0.3f, scene3D.nmin.Y - 0.3f, 0.0f);
            windRose.mesh.DrawSubset(0);
            device.Transform.World = world;

            if (mode == 1 && previewBorehole != null)
                previewBorehole.RenderPreviewBorehole(device, viewport.Width, Color.FromArgb(64, 64, 64));
            if (mode == 3 && horizontalCrossSection != null)
                horizontalCrossSection.RenderHorizontalCrossSection(device, shadingBlend, device.Transform.Projection, world, device.Transform.View, Matrix.RotationQuaternion(orientation));
        }

        private void RenderTextured(Effect effect, Matrix world, VertexFormats format, Texture texture, Array surface)
        {
            effect.SetValue("Projection", device.Transform.Projection);
            effect.SetValue("World", world);
            effect.SetValue("View", device.Transform.View);
            effect.SetValue("Matrix", Matrix.RotationQuaternion(orientation));
            device.VertexFormat = format;
            device.SetTexture(0, texture);
            effect.Begin(FX.None);
            effect.BeginPass(0);
            // Two triangles make a TriangleList of six vertices, so the surface must hold at least
            // six vertices of the given format.
            device.DrawUserPrimitives(PrimitiveType.TriangleList, 2, surface);
            effect.EndPass();
            effect.End();
            // The texture is unbound so that later untextured draws do not sample it.
            device.SetTexture(0, null);
        }

        // The selected section, unfolded, with a margin of half its height above and below
        private void RenderSelectedCrossSection()
        {
            CrossSection crossSection = scene3D.crossSections[listCrossSections.SelectedIndex];
            // With no sub-sections, length stays 0 and zmax and zmin keep their starting extremes.
            float length = 0, zmax = float.MinValue, zmin = float.MaxValue;
            foreach (SubCrossSection sub in crossSection.subCrossSections)
            {
                length += sub.lengthSubCrossSection;
                zmax = Math.Max(zmax, sub.zNormalizedMax);
                zmin = Math.Min(zmin, sub.zNormalizedMin);
            }

            // Example: grid Z from -1 to 0 gives a margin of 0.5, so at scale 1 the window runs
            // from -1.5 to 0.5 (plus translate2D.Y).
            float margin = (scene3D.grid.nmax.Z - scene3D.grid.nmin.Z) / 2;
            // The window shows 10% of the length to the left of the start and 10% to the right of
            // the end.
            float left = translate2D.X - 0.1f * length / scale2D;
            float right = translate2D.X + 1.1f * length / scale2D;
            float bottom = translate2D.Y + (scene3D.grid.nmin.Z - margin) / scale2D;
            float top = translate2D.Y + (scene3D.grid.nmax.Z + margin) / scale2D;
            device.Transform.Projection = Matrix.OrthoOffCenterRH(left, right, bottom, top, 1.0f, 1000.0f);
            device.Transform.View = Matrix.Identity;
            device.RenderState.Lighting = false;
            crossSection.RenderCrossSection(device, scene3D, zmax, zmin, length, viewport.Width, viewport.Height, left, right, bottom, top, rm);
        }

        #endregion

        #region EVENTS

        private void viewport_MouseDown(object sender, MouseEventArgs e)
        {
            mouseDownPoint = e.Location;
            mouseDownOrientation = orientation;
            // The translation saved is the one the current mode pans.
            mouseDownTranslate = mode == 0 || mode == 3 ? translate : translate2D;
        }

        // Left drag turns, right drag pans
        private void viewport_MouseMove(object sender, MouseEventArgs e)
        {
            float dx = e.X - mouseDownPoint.X;
            float dy = e.Y - mouseDownPoint.Y;
            if (e.Button == MouseButtons.Left)
            {
                // The rotation is taken from the mouse-down orientation, so it does not compound
                // on every move. At 0.01 rad per pixel, a 100-pixel drag turns about one radian.
                orientation = mouseDownOrientation * Quaternion.RotationYawPitchRoll(dx * 0.01f, dy * 0.01f, 0.0f);
                viewport.Invalidate();
            }
            if (e.Button == MouseButtons.Right)
            {
                // A drag across the full panel height moves 2 units. In 2D the move is divided by
                // scale2D so the map keeps up with the cursor at any zoom.
                float scale = 2.0f / Math.Max(1, viewport.Height);
                if (mode == 0 || mode == 3)
                    translate = new Vector2(mouseDownTranslate.X + dx * scale, mouseDownTranslate.Y - dy * scale);
                else
                    translate2D = new Vector2(mouseDownTranslate.X - dx * scale / scale2D, mouseDownTranslate.Y + dy * scale / scale2D);
                viewport.Invalidate();
            }
        }

        private void viewport_MouseWheel(object sender, MouseEventArgs e)
        {
            if (mode == 0 || mode == 3)
                distanceZ = Math.Max(0.5f, distanceZ - e.Delta * 0.002f);
            else
                scale2D = Math.Max(0.1f, scale2D * (e.Delta > 0 ? 1.1f : 1 / 1.1f));
            viewport.Invalidate();
        }

        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            superiority = trackBar1.Value * scene3D.superiorityJump;
            if (scene3D.objects3D.Count > 0)
                scene3D.PrepareGrid(device, superiority, fontColor);
            viewport.Invalidate();
        }

        private void menuOpen_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = rm.GetString("fileDialog_Filter_g3d");
            if (dialog.ShowDialog(this) == DialogResult.OK)
                OpenScene(dialog.FileName);
        }

        private void menuImportObjects_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            if (dialog.ShowDialog(this) == DialogResult.OK)
                ImportObjects(dialog.FileNames);
        }

        private void menuSaveScene_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = rm.GetString("fileDialog_Save");
            dialog.Filter = rm.GetString("fileDialog_Filter_g3d");
            if (dialog.ShowDialog(this) == DialogResult.OK)
                SaveScene(dialog.FileName);
        }

        private void listObjects_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            bool visible = e.NewValue == CheckState.Checked;
            // ItemCheck fires before the check changes, so e.NewValue is used. An unchanged state
            // returns early so the slice is not rebuilt for nothing.
            if (scene3D.objects3D[e.Index].visible == visible)
                return;

            scene3D.objects3D[e.Index].visible = visible;
            // The slice is rebuilt at the stored depth so that it follows the objects' visibility.
            if (horizontalCrossSection != null)
                horizontalCrossSection.ActualizeCrossSection(device, scene3D, sliceDepth, NewWorker());
            viewport.Invalidate();
        }

        private void deleteObject_Click(object sender, EventArgs e)
        {
            int index = listObjects.SelectedIndex;
            if (index == -1)
                return;

            // A fault is confirmed with its own message.
            string question = scene3D.objects3D[index].type == OBJ_TYPE.FAULT ? "messages_Delete_fault" : "messages_Delete_object";
            if (MessageBox.Show(rm.GetString(question), "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                scene3D.RemoveObjectFromScene(device, superiority, index, fontColor);
                RefreshLists();
            }
        }

        private void buttonDrill_Click(object sender, EventArgs e)
        {
            ShowMessage(MakeBorehole(textBoxX.Text, textBoxY.Text));
        }

        private void buttonCrossSection_Click(object sender, EventArgs e)
        {
            ShowMessage(MakeCrossSection(textBoxPoints.Text));
        }

        private void ShowMessage(string key)
        {
            if (key != null)
                MessageBox.Show(rm.GetString(key));
            viewport.Invalidate();
        }

        private void listBoreholes_DoubleClick(object sender, EventArgs e)
        {
            if (listBoreholes.SelectedIndex == -1)
                return;

            // Each double-click opens another modeless profile window.
            ProfilOtworu profile = new ProfilOtworu();
            profile.SetLanguage(rm);
            profile.SetBorehole(scene3D.boreholes[listBoreholes.SelectedIndex]);
            profile.Show();
        }

        private void deleteBorehole_Click(object sender, EventArgs e)
        {
            if (listBoreholes.SelectedIndex != -1)
                scene3D.RemoveBorehole(device, superiority, listBoreholes.SelectedIndex, fontColor);
            // The lists are refreshed even when nothing was selected.
            RefreshLists();
        }

        private void deleteAllBoreholes_Click(object sender, EventArgs e)
        {
            scene3D.RemoveAllBoreholes(device, superiority, fontColor);
            RefreshLists();
        }

        private void deleteCrossSection_Click(object sender, EventArgs e)
        {
            if (listCrossSections.SelectedIndex != -1)
                scene3D.RemoveSection(device, superiority, listCrossSections.SelectedIndex, fontColor);
            RefreshLists();
        }

        private void deleteAllCrossSections_Click(object sender, EventArgs e)
        {
            scene3D.RemoveAllSections(device, superiority, fontColor);
            RefreshLists();
        }

        private void deleteView_Click(object sender, EventArgs e)
        {
            if (listViews.SelectedIndex != -1)
                scene3D.RemoveView(listViews.SelectedIndex);
            RefreshLists();
        }

        private void deleteAllViews_Click(object sender, EventArgs e)
        {
            scene3D.RemoveAllViews();
            RefreshLists();
        }

        #endregion

        private ToolStripMenuItem NewMenuItem(EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            if (click != null)
                item.Click += click;
            return item;
        }

        private ContextMenuStrip NewContextMenu(params EventHandler[] clicks)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (EventHandler click in clicks)
                menu.Items.Add(NewMenuItem(click));
            return menu;
        }

        private TabPage NewTab(params Control[] controls)
        {
            TabPage tab = new TabPage();
            tab.Controls.AddRange(controls);
            return tab;
        }

        private void InitializeComponent()
        {
            SuspendLayout();

            menuOpen = NewMenuItem(menuOpen_Click);
            menuImportObjects = NewMenuItem(menuImportObjects_Click);
            menuSaveScene = NewMenuItem(menuSaveScene_Click);
            menuCloseScene = NewMenuItem(delegate { CloseScene(); });
            menuExit = NewMenuItem(delegate { Close(); });
            menuFile = NewMenuItem(null);
            menuFile.DropDownItems.AddRange(new ToolStripItem[] { menuOpen, menuImportObjects, menuSaveScene, menuCloseScene, menuExit });
            menuSaveView = NewMenuItem(delegate { SaveView(); });
            menuView = NewMenuItem(null);
            menuView.DropDownItems.Add(menuSaveView);
            menuFaultSurfaces = NewMenuItem(null);
            menuFaultSurfaces.CheckOnClick = true;
            menuSetExaggeration = NewMenuItem(delegate { SetExaggeration(); });
            menuEnglish = NewMenuItem(delegate { SetLanguage(Lang_EN.ResourceManager); });
            menuPolish = NewMenuItem(delegate { SetLanguage(Lang_PL.ResourceManager); });
            menuLanguage = NewMenuItem(null);
            menuLanguage.DropDownItems.AddRange(new ToolStripItem[] { menuEnglish, menuPolish });
            menuOptions = NewMenuItem(null);
            menuOptions.DropDownItems.AddRange(new ToolStripItem[] { menuFaultSurfaces, menuSetExaggeration, menuLanguage });
            menuStrip = new MenuStrip();
            menuStrip.Items.AddRange(new ToolStripItem[] { menuFile, menuView, menuOptions });

            modeStrip = new ToolStrip();
            modeButtons = new ToolStripButton[4];
            for (int i = 0; i < modeButtons.Length; i++)
            {
                int buttonMode = i;
                modeButtons[i] = new ToolStripButton();
                modeButtons[i].Click += delegate { SetMode(buttonMode); };
                modeStrip.Items.Add(modeButtons[i]);
            }
            modeButtons[0].Checked = true;
            progressBar = new ToolStripProgressBar();
            statusLabel = new ToolStripLabel();
            modeStrip.Items.Add(progressBar);
            modeStrip.Items.Add(statusLabel);

            viewport = new Panel();
            viewport.Dock = DockStyle.Fill;
            viewport.BackColor = Color.Black;
            viewport.Paint += delegate { Render(); };
            viewport.Resize += delegate { viewport.Invalidate(); };
            viewport.MouseDown += new MouseEventHandler(viewport_MouseDown);
            viewport.MouseMove += new MouseEventHandler(viewport_MouseMove);
            viewport.MouseWheel += new MouseEventHandler(viewport_MouseWheel);
            viewport.MouseEnter += delegate { viewport.Focus(); };

            trackBar1 = new TrackBar();
            trackBar1.Dock = DockStyle.Right;
            trackBar1.Orientation = Orientation.Vertical;
            trackBar1.Scroll += new EventHandler(trackBar1_Scroll);

            listObjects = new CheckedListBox();
            listObjects.Dock = DockStyle.Fill;
            listObjects.ItemCheck += new ItemCheckEventHandler(listObjects_ItemCheck);
            menuObjects = NewContextMenu(deleteObject_Click);
            listObjects.ContextMenuStrip = menuObjects;

            textBoxX = new TextBox();
            textBoxX.SetBounds(8, 8, 100, 20);
            textBoxY = new TextBox();
            textBoxY.SetBounds(116, 8, 100, 20);
            buttonDrill = new Button();
            buttonDrill.SetBounds(8, 36, 208, 25);
            buttonDrill.Click += new EventHandler(buttonDrill_Click);

            listBoreholes = new ListBox();
            listBoreholes.Dock = DockStyle.Fill;
            listBoreholes.DoubleClick += new EventHandler(listBoreholes_DoubleClick);
            menuBoreholes = NewContextMenu(deleteBorehole_Click, deleteAllBoreholes_Click);
            listBoreholes.ContextMenuStrip = menuBoreholes;

            textBoxPoints = new TextBox();
            textBoxPoints.Multiline = true;
            textBoxPoints.SetBounds(8, 8, 208, 80);
            buttonCrossSection = new Button();
            buttonCrossSection.SetBounds(8, 94, 208, 25);
            buttonCrossSection.Click += new EventHandler(buttonCrossSection_Click);
            listCrossSections = new ListBox();
            listCrossSections.SetBounds(8, 126, 208, 200);
            listCrossSections.SelectedIndexChanged += delegate
            {
                if (listCrossSections.SelectedIndex != -1)
                    SetMode(2);
            };
            menuCrossSections = NewContextMenu(deleteCrossSection_Click, deleteAllCrossSections_Click);
            listCrossSections.ContextMenuStrip = menuCrossSections;

            trackBar2 = new TrackBar();
            trackBar2.Orientation = Orientation.Vertical;
            trackBar2.SetBounds(8, 8, 45, 300);
            trackBar2.Maximum = 100;
            trackBar2.MouseUp += delegate { MakeHorizontalSlice(); };

            listViews = new ListBox();
            listViews.Dock = DockStyle.Fill;
            listViews.DoubleClick += delegate
            {
                if (listViews.SelectedIndex != -1)
                    RestoreView(listViews.SelectedIndex);
            };
            menuViews = NewContextMenu(deleteView_Click, deleteAllViews_Click);
            listViews.ContextMenuStrip = menuViews;

            labelModelInfo = new Label();
            labelModelInfo.SetBounds(8, 8, 208, 20);
            textBoxModelInfo = new TextBox();
            textBoxModelInfo.Multiline = true;
            textBoxModelInfo.ReadOnly = true;
            textBoxModelInfo.SetBounds(8, 30, 208, 120);
            labelNotes = new Label();
            labelNotes.SetBounds(8, 156, 208, 20);
            textBoxNotes = new TextBox();
            textBoxNotes.Multiline = true;
            textBoxNotes.SetBounds(8, 178, 208, 120);
            textBoxNotes.TextChanged += delegate { scene3D.editableInfo = textBoxNotes.Text; };

            tabObjects = NewTab(listObjects);
            tabDrillHole = NewTab(textBoxX, textBoxY, buttonDrill);
            tabBoreholes = NewTab(listBoreholes);
            tabCrossSections = NewTab(textBoxPoints, buttonCrossSection, listCrossSections);
            tabSliceMap = NewTab(trackBar2);
            tabScenes = NewTab(listViews);
            tabInfo = NewTab(labelModelInfo, textBoxModelInfo, labelNotes, textBoxNotes);
            tabs = new TabControl();
            tabs.Dock = DockStyle.Left;
            tabs.Width = 240;
            tabs.Multiline = true;
            tabs.TabPages.AddRange(new TabPage[] { tabObjects, tabDrillHole, tabBoreholes, tabCrossSections, tabSliceMap, tabScenes, tabInfo });

            ClientSize = new Size(1024, 700);
            Controls.Add(viewport);
            Controls.Add(trackBar1);
            Controls.Add(tabs);
            Controls.Add(modeStrip);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            Name = "MainForm";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
