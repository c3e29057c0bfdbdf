/*
 * A top-most form that owns a Direct3D device and draws a Borehole into it. The device is created
 * on Load and disposed on FormClosed. Load, and then every Paint once the device exists, calls
 * Render. Render clears the target, sets an orthographic view and hands the device, form size and
 * resource manager to the borehole. SetBorehole and SetLanguage supply the borehole and the
 * localized title.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Resources;

namespace Geo3D
{
	public class ProfilOtworu : System.Windows.Forms.Form
	{
    public Device device;
    private Borehole borehole;

    public delegate void BoreholeRefresh();
    public event BoreholeRefresh OnBoreholeRefresh;
    private ResourceManager rm;

    private System.ComponentModel.IContainer components;

    public ProfilOtworu()
    {
      InitializeComponent();
    }

    public void SetLanguage(ResourceManager rm)
    {
      // The resource manager is kept for Render, which passes it on to the borehole.
      this.rm = rm;
      this.Text = this.rm.GetString("borehole_Well_profile");
    }

    private void ProfilOtworu_Load(object sender, System.EventArgs e)
    {
            InitializeDirectX();
            Render();
    }

    private void ProfilOtworu_Resize(object sender, System.EventArgs e)
    {
            // Invalidate queues a Paint, which redraws at the new size.
            Invalidate();
    }

    private void ProfilOtworu_Paint(object sender, PaintEventArgs e)
    {
            // Paint can arrive before Load has created the device, so drawing is skipped then.
            if (device != null)
            {
                this.Update();
                Render();
            }
    }

    private void ProfilOtworu_FormClosed(object sender, FormClosedEventArgs e)
    {
            device.Dispose();
    }

    private void ProfilOtworu_Move(object sender, EventArgs e)
    {

    }

    private void InitializeDirectX()
    {
      PresentParameters pp = new PresentParameters();
			pp.Windowed = true;
			pp.SwapEffect = SwapEffect.Discard;
			pp.AutoDepthStencilFormat = DepthFormat.D24X8;
			pp.EnableAutoDepthStencil = true;
      // The device renders into this form's window with an automatically allocated 24-bit depth
      // buffer.
      device = new Device(0, DeviceType.Hardware, this, CreateFlags.HardwareVertexProcessing, pp);
    }

    public void SetBorehole(Borehole borehole)
    {
      this.borehole = borehole;
    }

    public void Render()
    {
			device.RenderState.Lighting = false;
			device.RenderState.CullMode = Cull.None;
			device.RenderState.FillMode = FillMode.Solid;

			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.FromArgb(0,0,0), 1.0f, 0);
			// An orthographic view 320 units wide and 480 high with the origin at the bottom left.
			// It is right-handed, so the identity view looks down -Z and the world shift to z = -3
			// falls inside the 1 to 1000 depth range.
			device.Transform.Projection = Matrix.OrthoOffCenterRH(0.0f, 320.0f, 0.0f, 480.0f, 1.0f, 1000.0f);
			device.Transform.World = Matrix.Translation(0.0f, 0.0f, -3.0f);
			device.BeginScene();

			device.VertexFormat = CustomVertex.PositionColored.Format;

      // Without a borehole, the form shows only the cleared black background.
      if (borehole != null) borehole.RenderBorehole(device, Width, Height, rm);

			device.EndScene();
			device.Present();
    }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
    {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(ProfilOtworu));
            SuspendLayout();
            // 
            // ProfilOtworu
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "ProfilOtworu";
            TopMost = true;
            this.FormClosed += new FormClosedEventHandler(ProfilOtworu_FormClosed);
            this.Load += new EventHandler(ProfilOtworu_Load);
            this.Paint += new PaintEventHandler(this.ProfilOtworu_Paint);
            this.Move += new System.EventHandler(this.ProfilOtworu_Move);
            this.Resize += new System.EventHandler(this.ProfilOtworu_Resize);
            ResumeLayout(false);
		}
	}
}
