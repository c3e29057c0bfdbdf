using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Geo3D
{
    /// <summary>
    /// One layer met by a borehole: its block's name and colour, and its top and bottom in model
    /// units.
    /// </summary>
    public class BoreholeLayer
    {
        public string name;
        public Color color;
        public float top;
        public float bottom;
    }

    /// <summary>
    /// A drill column at a map point (model units), with the layers of the 3D blocks that a
    /// vertical ray meets there, from the top down.
    /// </summary>
    public class Borehole
    {
        public bool visible;
        public float x;
        public float y;
        public List<BoreholeLayer> layers = new List<BoreholeLayer>();

        /// <summary>
        /// Casts a ray down from z = 2 at the normalized point, as PreviewBorehole does; each block
        /// is entered and left in turn, so its hits pair up into layers. NormalizeObjectCoordinate
        /// must have run.
        /// </summary>
        public void CreateBorehole(Scene3D scene3D, float x, float y)
        {
            this.x = x;
            this.y = y;
            visible = true;
            layers.Clear();

            Vector3 p = new Vector3(GeoUTIL.NormalizeValue(x, scene3D.nmax.X, scene3D.nmin.X, scene3D.max.X, scene3D.min.X),
                                    GeoUTIL.NormalizeValue(y, scene3D.nmax.Y, scene3D.nmin.Y, scene3D.max.Y, scene3D.min.Y), 2.0f);
            IntersectInformation[] allHits;

            for (int i = 0; i < scene3D.objects3D.Count; i++)
            {
                Object3D obj = scene3D.objects3D[i];
                if (obj.type != OBJ_TYPE.BUILDING || !obj.mesh.Intersect(p, new Vector3(0.0f, 0.0f, -1.0f), out allHits))
                    continue;

                float[] heights = new float[allHits.Length];
                for (int j = 0; j < allHits.Length; j++)
                    heights[j] = GeoUTIL.NormalizeValue(2.0f - allHits[j].Dist, scene3D.max.Z, scene3D.min.Z, scene3D.nmax.Z, scene3D.nmin.Z);
                Array.Sort(heights);

                for (int j = heights.Length - 1; j > 0; j -= 2)
                {
                    BoreholeLayer layer = new BoreholeLayer();
                    layer.name = obj.name;
                    layer.color = obj.color;
                    layer.top = heights[j];
                    layer.bottom = heights[j - 1];
                    layers.Add(layer);
                }
            }

            layers.Sort((a, b) => b.top.CompareTo(a.top));
        }

        public void ClearBorehole()
        {
            layers.Clear();
        }

        /// <summary>
        /// Reads what SaveBorehole writes, in the same order.
        /// </summary>
        public void LoadBorehole(BinaryReader bf)
        {
            x = bf.ReadSingle();
            y = bf.ReadSingle();

            int count = bf.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                BoreholeLayer layer = new BoreholeLayer();
                int length = bf.ReadInt32();
                for (int j = 0; j < length; j++)
                    layer.name += bf.ReadChar();

                layer.color = Color.FromArgb(bf.ReadInt32());
                layer.top = bf.ReadSingle();
                layer.bottom = bf.ReadSingle();
                layers.Add(layer);
            }
        }

        public void SaveBorehole(BinaryWriter bf)
        {
            bf.Write(x);
            bf.Write(y);

            bf.Write(layers.Count);
            for (int i = 0; i < layers.Count; i++)
            {
                bf.Write(layers[i].name.Length);
                for (int j = 0; j < layers[i].name.Length; j++)
                    bf.Write(layers[i].name[j]);

                bf.Write(layers[i].color.ToArgb());
                bf.Write(layers[i].top);
                bf.Write(layers[i].bottom);
            }
        }

        /// <summary>
        /// Draws a coloured bar a layer in the fixed 320 x 480 orthographic space of ProfilOtworu,
        /// the column running from 440 down to 40, with its texts placed in window pixels.
        /// </summary>
        public void RenderBorehole(Device device, int width, int height, ResourceManager rm)
        {
            Microsoft.DirectX.Direct3D.Font font = new Microsoft.DirectX.Direct3D.Font(device, new System.Drawing.Font("Courier New", 8.0F, FontStyle.Bold));
            font.DrawText(null, rm.GetString("borehole_Location") + " " + x.ToString("0.0") + " " + y.ToString("0.0"), 10, 10, Color.White);

            if (layers.Count == 0)
                return;

            float top = layers[0].top;
            float depth = top - layers[layers.Count - 1].bottom;

            for (int i = 0; i < layers.Count; i++)
            {
                float y1 = 440 - (top - layers[i].top) / depth * 400;
                float y2 = 440 - (top - layers[i].bottom) / depth * 400;
                device.DrawUserPrimitives(PrimitiveType.TriangleList, 2, GeoUTIL.MakePolygon2D(20, y1, 1, 60, y2, 1, layers[i].color.ToArgb()));

                string text = rm.GetString("borehole_Layer") + ": " + layers[i].name + ", " + rm.GetString("borehole_Thickness") + ": " + (layers[i].top - layers[i].bottom).ToString("0.0");
                font.DrawText(null, text, 70 * width / 320, (int)((480 - (y1 + y2) / 2) * height / 480), Color.White);
            }

            font.DrawText(null, rm.GetString("borehole_Total_depth") + ": " + depth.ToString("0.0"), 10, 460 * height / 480, Color.White);
        }
    }
}
