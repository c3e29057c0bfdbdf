/*
 * Stores one saved camera state and writes it to or reads it from a binary stream in a fixed field
 * order. The state covers translations, zoom distance, 2D scale, two rotation quaternions, a
 * superiority value and two track bar positions. LoadView and SaveView must stay mirror images,
 * since the stream carries no field tags.
 */
using System.IO;
using Microsoft.DirectX;

namespace Geo3D
{
    public class View
    {
        public int number; //number of view
        public string name; //name of view
        public Vector2 translate; // x and y coordinates of moved
        public Vector2 translate2D;
        public float distanceZ;
        public float scale2D;
        public Quaternion orientation;
        public Quaternion mouseDownOrientation;
        public float superiority;
        public int trackBar1Value;
        public int trackBar2Value;

        public View()
        { }

        public View(int number, string name, Vector2 translate, Vector2 translate2D, float distanceZ, float scale2D, Quaternion orientation, Quaternion mouseDownOrientation, float superiority, int trackBar1Value, int trackBar2Value)
        {
            this.number = number;
            this.name = name;
            this.translate = translate;
            this.translate2D = translate2D;
            this.distanceZ = distanceZ;
            this.scale2D = scale2D;
            this.orientation = orientation;
            this.mouseDownOrientation = mouseDownOrientation;
            this.superiority = superiority;
            this.trackBar1Value = trackBar1Value;
            this.trackBar2Value = trackBar2Value;
        }

        /// <summary>
        /// Reads fields in exactly the order SaveView writes them; a change to one must be mirrored
        /// in the other.
        /// </summary>
        public void LoadView(BinaryReader bf)
        {
            number = bf.ReadInt32();

            int count = bf.ReadInt32();

            // count is a number of characters, not bytes, each decoded with the reader's encoding,
            // which must match the writer's. Characters are appended to name, so a freshly
            // constructed View with a null name ends up with exactly the stored text.
            for (int i = 0; i < count; i++)
                name += bf.ReadChar();

            translate = new Vector2(bf.ReadSingle(), bf.ReadSingle());
            translate2D = new Vector2(bf.ReadSingle(), bf.ReadSingle());

            distanceZ = bf.ReadSingle();
            scale2D = bf.ReadSingle();
            orientation = new Quaternion(bf.ReadSingle(), bf.ReadSingle(), bf.ReadSingle(), bf.ReadSingle());
            mouseDownOrientation = new Quaternion(bf.ReadSingle(), bf.ReadSingle(), bf.ReadSingle(), bf.ReadSingle());
            superiority = bf.ReadSingle();
            trackBar1Value = bf.ReadInt32();
            trackBar2Value = bf.ReadInt32();
        }

        public void SaveView(BinaryWriter bf)
        {
            bf.Write(number);

            // name must be non-null; its length goes out as a plain Int32 followed by the
            // characters one by one, the layout LoadView expects.
            int length = name.Length;

            bf.Write(length);

            for (int j = 0; j < length; j++)
                bf.Write(name[j]);

            bf.Write(translate.X);
            bf.Write(translate.Y);
            bf.Write(translate2D.X);
            bf.Write(translate2D.Y);

            bf.Write(distanceZ);
            bf.Write(scale2D);
            // Quaternions are written X, Y, Z, W, the argument order the Quaternion constructor in
            // LoadView takes.
            bf.Write(orientation.X);
            bf.Write(orientation.Y);
            bf.Write(orientation.Z);
            bf.Write(orientation.W);
            bf.Write(mouseDownOrientation.X);
            bf.Write(mouseDownOrientation.Y);
            bf.Write(mouseDownOrientation.Z);
            bf.Write(mouseDownOrientation.W);
            bf.Write(superiority);
            bf.Write(trackBar1Value);
            bf.Write(trackBar2Value);
        }
    }
}
