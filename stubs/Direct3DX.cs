// Stands in for Managed DirectX (Microsoft.DirectX.Direct3DX), which cannot be had here.
// Scene3D names the namespace but uses none of its types; this marker only lets it exist.
namespace Microsoft.DirectX.Direct3DX
{
    public static class Direct3DX
    {
    }
}
