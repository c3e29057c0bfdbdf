// Stands in for Managed DirectX (Microsoft.DirectX), which cannot be had here.
// The math is real, in Direct3D's row-vector convention; nothing is drawn.
using System;
using System.IO;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public void Subtract(Vector3 v)
        {
            X -= v.X;
            Y -= v.Y;
            Z -= v.Z;
        }

        public void Normalize()
        {
            this = Normalize(this);
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>
        /// A zero-length vector gives NaN components here, since each is divided by a length of 0;
        /// D3DX's normalize returns the zero vector instead.
        /// </summary>
        public static Vector3 Normalize(Vector3 v)
        {
            float length = v.Length();
            return new Vector3(v.X / length, v.Y / length, v.Z / length);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }
    }

    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Quaternion Identity
        {
            get { return new Quaternion(0, 0, 0, 1); }
        }

        public static Quaternion RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            float sy = (float)Math.Sin(yaw / 2), cy = (float)Math.Cos(yaw / 2);
            float sp = (float)Math.Sin(pitch / 2), cp = (float)Math.Cos(pitch / 2);
            float sr = (float)Math.Sin(roll / 2), cr = (float)Math.Cos(roll / 2);
            return new Quaternion(cy * sp * cr + sy * cp * sr, sy * cp * cr - cy * sp * sr, cy * cp * sr - sy * sp * cr, cy * cp * cr + sy * sp * sr);
        }

        // a * b turns by a, then by b
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(b.W * a.X + b.X * a.W + b.Y * a.Z - b.Z * a.Y,
                                  b.W * a.Y - b.X * a.Z + b.Y * a.W + b.Z * a.X,
                                  b.W * a.Z + b.X * a.Y - b.Y * a.X + b.Z * a.W,
                                  b.W * a.W - b.X * a.X - b.Y * a.Y - b.Z * a.Z);
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get
            {
                Matrix m = new Matrix();
                m.M11 = m.M22 = m.M33 = m.M44 = 1;
                return m;
            }
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M11 = x;
            m.M22 = y;
            m.M33 = z;
            return m;
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        public static Matrix RotationX(float angle)
        {
            Matrix m = Identity;
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            m.M22 = c;
            m.M23 = s;
            m.M32 = -s;
            m.M33 = c;
            return m;
        }

        public static Matrix RotationY(float angle)
        {
            Matrix m = Identity;
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            m.M11 = c;
            m.M13 = -s;
            m.M31 = s;
            m.M33 = c;
            return m;
        }

        public static Matrix RotationQuaternion(Quaternion q)
        {
            Matrix m = Identity;
            m.M11 = 1 - 2 * (q.Y * q.Y + q.Z * q.Z);
            m.M12 = 2 * (q.X * q.Y + q.Z * q.W);
            m.M13 = 2 * (q.X * q.Z - q.Y * q.W);
            m.M21 = 2 * (q.X * q.Y - q.Z * q.W);
            m.M22 = 1 - 2 * (q.X * q.X + q.Z * q.Z);
            m.M23 = 2 * (q.Y * q.Z + q.X * q.W);
            m.M31 = 2 * (q.X * q.Z + q.Y * q.W);
            m.M32 = 2 * (q.Y * q.Z - q.X * q.W);
            m.M33 = 1 - 2 * (q.X * q.X + q.Y * q.Y);
            return m;
        }

        public static Matrix PerspectiveFovRH(float fieldOfViewY, float aspectRatio, float zNear, float zFar)
        {
            Matrix m = new Matrix();
            m.M22 = 1 / (float)Math.Tan(fieldOfViewY / 2);
            m.M11 = m.M22 / aspectRatio;
            m.M33 = zFar / (zNear - zFar);
            m.M34 = -1;
            m.M43 = zNear * zFar / (zNear - zFar);
            return m;
        }

        public static Matrix OrthoOffCenterRH(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            Matrix m = Identity;
            m.M11 = 2 / (right - left);
            m.M22 = 2 / (top - bottom);
            m.M33 = 1 / (zNear - zFar);
            m.M41 = (left + right) / (left - right);
            m.M42 = (top + bottom) / (bottom - top);
            m.M43 = zNear / (zNear - zFar);
            return m;
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Vector3 zAxis = Vector3.Normalize(at - eye);
            Vector3 xAxis = Vector3.Normalize(Vector3.Cross(up, zAxis));
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            Matrix m = Identity;
            m.M11 = xAxis.X; m.M12 = yAxis.X; m.M13 = zAxis.X;
            m.M21 = xAxis.Y; m.M22 = yAxis.Y; m.M23 = zAxis.Y;
            m.M31 = xAxis.Z; m.M32 = yAxis.Z; m.M33 = zAxis.Z;
            m.M41 = -Vector3.Dot(xAxis, eye);
            m.M42 = -Vector3.Dot(yAxis, eye);
            m.M43 = -Vector3.Dot(zAxis, eye);
            return m;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[,] x = a.ToArray(), y = b.ToArray(), r = new float[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i, j] += x[i, k] * y[k, j];
            return FromArray(r);
        }

        private float[,] ToArray()
        {
            return new float[,] { { M11, M12, M13, M14 }, { M21, M22, M23, M24 }, { M31, M32, M33, M34 }, { M41, M42, M43, M44 } };
        }

        private static Matrix FromArray(float[,] r)
        {
            Matrix m = new Matrix();
            m.M11 = r[0, 0]; m.M12 = r[0, 1]; m.M13 = r[0, 2]; m.M14 = r[0, 3];
            m.M21 = r[1, 0]; m.M22 = r[1, 1]; m.M23 = r[1, 2]; m.M24 = r[1, 3];
            m.M31 = r[2, 0]; m.M32 = r[2, 1]; m.M33 = r[2, 2]; m.M34 = r[2, 3];
            m.M41 = r[3, 0]; m.M42 = r[3, 1]; m.M43 = r[3, 2]; m.M44 = r[3, 3];
            return m;
        }
    }

    /// <summary>
    /// Bytes that Direct3D hands back, such as a saved surface.
    /// </summary>
    public class GraphicsStream : MemoryStream
    {
        public GraphicsStream(byte[] data) : base(data)
        {
        }
    }
}
