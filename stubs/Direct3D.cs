// Stands in for Managed DirectX (Microsoft.DirectX.Direct3D), which cannot be had here.
// The device keeps the states and transforms it is given and draws nothing.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware = 1, Reference = 2 }
    [Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }
    public enum SwapEffect { Discard = 1, Flip = 2, Copy = 3 }
    public enum DepthFormat { Unknown = 0, D16 = 80, D24X8 = 77 }
    public enum Format { Unknown = 0, A8R8G8B8 = 21 }
    public enum Pool { Default = 0, Managed = 1 }
    [Flags] public enum Usage { None = 0 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    [Flags] public enum LockFlags { None = 0, ReadOnly = 16 }
    [Flags] public enum MeshFlags { Use32Bit = 1, Managed = 0x220 }
    [Flags] public enum VertexFormats { None = 0, Position = 2, Normal = 16, Diffuse = 64, Texture1 = 256 }
    public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5 }
    public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }
    public enum FillMode { Point = 1, WireFrame = 2, Solid = 3 }
    public enum Blend { SourceAlpha = 5, InvSourceAlpha = 6 }
    public enum TextureFilter { None = 0, Point = 1, Linear = 2, Anisotropic = 3 }
    public enum TextureAddress { Wrap = 1, Clamp = 3 }
    public enum Filter { None = 1 }
    [Flags] public enum FX { None = 0 }
    [Flags] public enum ShaderFlags { None = 0 }
    public enum ImageFileFormat { Bmp = 0, Jpg = 1, Png = 3 }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public DepthFormat AutoDepthStencilFormat;
        public bool EnableAutoDepthStencil;
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
    }

    public class RenderStates
    {
        public bool Lighting;
        public Cull CullMode;
        public FillMode FillMode;
        public bool AlphaBlendEnable;
        public Blend SourceBlend;
        public Blend DestinationBlend;
    }

    public class Sampler
    {
        public int MaxAnisotropy;
        public float MipMapLevelOfDetailBias;
        public TextureFilter MinFilter;
        public TextureFilter MagFilter;
        public TextureFilter MipFilter;
        public TextureAddress AddressU;
        public TextureAddress AddressV;
    }

    public class SamplerStateManagerCollection
    {
        private readonly Sampler[] samplers = { new Sampler(), new Sampler(), new Sampler(), new Sampler() };

        public Sampler this[int index]
        {
            get { return samplers[index]; }
        }
    }

    public struct Material
    {
        public Color Diffuse;
        public Color Emissive;
    }

    public class Device : IDisposable
    {
        public Transforms Transform = new Transforms();
        public RenderStates RenderState = new RenderStates();
        public SamplerStateManagerCollection SamplerState = new SamplerStateManagerCollection();
        public Material Material;
        public VertexFormats VertexFormat;

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        public void Present()
        {
        }

        public void SetTexture(int stage, BaseTexture texture)
        {
        }

        public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData)
        {
        }

        public void Dispose()
        {
        }
    }

    public class BaseTexture : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Texture : BaseTexture
    {
        private readonly int width;
        private readonly int height;

        public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
        {
            this.width = width;
            this.height = height;
        }

        public Texture(Device device, Bitmap image, Usage usage, Pool pool) : this(device, image.Width, image.Height, 1, usage, Format.A8R8G8B8, pool)
        {
        }

        public Surface GetSurfaceLevel(int level)
        {
            // Deep levels can come out 0 wide or high, where real Direct3D mip levels never shrink
            // below one texel.
            return new Surface(width >> level, height >> level);
        }
    }

    public class Surface : IDisposable
    {
        public readonly int Width;
        public readonly int Height;

        public Surface(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public void Dispose()
        {
        }
    }

    public class RenderToSurface : IDisposable
    {
        public RenderToSurface(Device device, int width, int height, Format format, bool depthStencil, DepthFormat depthStencilFormat)
        {
        }

        public void BeginScene(Surface surface)
        {
        }

        public void EndScene(Filter mipFilter)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Nothing is rasterized, so a saved surface is a blank image of the surface's size.
    /// </summary>
    public static class SurfaceLoader
    {
        public static GraphicsStream SaveToStream(ImageFileFormat format, Surface surface)
        {
            using (Bitmap bitmap = new Bitmap(surface.Width, surface.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                bitmap.Save(stream, format == ImageFileFormat.Png ? System.Drawing.Imaging.ImageFormat.Png
                    : format == ImageFileFormat.Jpg ? System.Drawing.Imaging.ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Bmp);
                return new GraphicsStream(stream.ToArray());
            }
        }
    }

    public class Sprite
    {
    }

    public class Font : IDisposable
    {
        public Font(Device device, System.Drawing.Font font)
        {
        }

        public int DrawText(Sprite sprite, string text, int x, int y, Color color)
        {
            // Nothing is drawn and 0 is returned, where the real DrawText returns the height of
            // the drawn text.
            return 0;
        }

        public void Dispose()
        {
        }
    }

    public class Include
    {
    }

    public class EffectPool
    {
    }

    public class Effect : IDisposable
    {
        private Effect()
        {
        }

        public static Effect FromString(Device device, string sourceData, Include includeFile, string skipConstants, ShaderFlags flags, EffectPool pool)
        {
            // The source is never compiled, so a bad effect raises no error here, as it would in
            // Direct3D.
            return new Effect();
        }

        public void SetValue(string parameter, Matrix value)
        {
        }

        public int Begin(FX flags)
        {
            // This always reports one pass, whatever the effect source; the real Begin returns the
            // technique's pass count.
            return 1;
        }

        public void BeginPass(int pass)
        {
        }

        public void EndPass()
        {
        }

        public void End()
        {
        }

        public void Dispose()
        {
        }
    }
}
