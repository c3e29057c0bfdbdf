/*
 * Holds a position-normal-color vertex array and its matching unsigned 32-bit index array.
 */
using Microsoft.DirectX.Direct3D;

namespace Geo3D
{
    public struct MeshData
    {
        public CustomVertex.PositionNormalColored[] vertices;
        public uint[] indices;
    }
}
