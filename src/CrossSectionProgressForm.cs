using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace Geo3D
{
    /// <summary>
    /// A modal dialog that builds one sub cross-section in a BackgroundWorker and closes itself when
    /// it is done; progressBar2 shows the segments done, progressBar1 the work on this one.
    /// </summary>
    public class CrossSectionProgressForm : Form
    {
        public ProgressBar progressBar1;
        public ProgressBar progressBar2;
        private Label label1;
        private BackgroundWorker backgroundWorker1;

        private Device device;
        private Scene3D scene3D;
        private SubCrossSection subCrossSection;
        private int result;
        private Exception error;

        public CrossSectionProgressForm()
        {
            InitializeComponent();
        }

        public void SetLanguage(ResourceManager rm)
        {
            Text = rm.GetString("other_Cross_section");
            label1.Text = rm.GetString("other_Making_cross_section");
        }

        public void SetData(Device device, Scene3D scene3D, SubCrossSection subCrossSection)
        {
            this.device = device;
            this.scene3D = scene3D;
            this.subCrossSection = subCrossSection;
            // One step a sampled point, then about as many for the columns
            progressBar1.Maximum = 2 * subCrossSection.subCrossSectionNormalizedPoints.Count + 1;
        }

        // Gives 1 when the segment met a layer; throws what the work threw
        public int GetData()
        {
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        private void CrossSectionProgressForm_Shown(object sender, EventArgs e)
        {
            // The worker starts on Shown rather than in SetData, so the dialog is already open
            // when RunWorkerCompleted calls Close.
            backgroundWorker1.RunWorkerAsync();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // The boxed int result is unboxed in RunWorkerCompleted.
            e.Result = subCrossSection.CreateSubCrossSection(device, scene3D, backgroundWorker1);
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressBar.Value throws above Maximum, and the reported count can run past the
            // estimate set in SetData.
            progressBar1.Value = Math.Min(e.ProgressPercentage, progressBar1.Maximum);
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Closes on failure too (the dialog has no close box); GetData reports the error
            error = e.Error;
            if (error == null)
                result = (int)e.Result;
            Close();
        }

        private void InitializeComponent()
        {
            progressBar1 = new ProgressBar();
            progressBar2 = new ProgressBar();
            label1 = new Label();
            backgroundWorker1 = new BackgroundWorker();
            SuspendLayout();

            label1.Location = new Point(12, 9);
            label1.Size = new Size(360, 20);
            progressBar1.Location = new Point(12, 32);
            progressBar1.Size = new Size(360, 20);
            progressBar2.Location = new Point(12, 58);
            progressBar2.Size = new Size(360, 20);

            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);

            ClientSize = new Size(384, 90);
            Controls.Add(label1);
            Controls.Add(progressBar1);
            Controls.Add(progressBar2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "CrossSectionProgressForm";
            Shown += new EventHandler(CrossSectionProgressForm_Shown);
            ResumeLayout(false);
        }
    }
}
