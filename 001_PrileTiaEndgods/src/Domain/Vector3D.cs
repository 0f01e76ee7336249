using System;
using Newtonsoft.Json;

namespace PrileTia.Endgods.Domain
{
    /// <summary>
    /// Battle-side 3D vector, independent of any engine. A struct with public fields, so the
    /// components can be passed by ref to the serializers and Json.NET reads and writes them as
    /// plain X, Y, Z members. The battle runs on the XZ plane with Y up.
    /// </summary>
    public struct Vector3D
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly Vector3D Zero = new Vector3D(0f, 0f, 0f);

        public Vector3D(float x, float y, float z = 0f)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3D(Vector3D other)
        {
            X = other.X;
            Y = other.Y;
            Z = other.Z;
        }

        #region Properties

        [JsonIgnore]
        public float LengthSquare
        {
            get { return X * X + Y * Y + Z * Z; }
        }

        [JsonIgnore]
        public float Length
        {
            get { return (float)Math.Sqrt(LengthSquare); }
        }

        #endregion

        #region Methods

        public static float Dot(Vector3D a, Vector3D b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static Vector3D CrossProduct(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.Y * b.Z - a.Z * b.Y,
                                a.Z * b.X - a.X * b.Z,
                                a.X * b.Y - a.Y * b.X);
        }

        /// <summary>
        /// Same direction with length 1. A zero vector has no direction and stays zero, so a
        /// hero standing still never gets NaN coordinates.
        /// </summary>
        public Vector3D Unit()
        {
            var length = Length;
            if (length <= float.Epsilon)
                return Zero;

            return new Vector3D(X / length, Y / length, Z / length);
        }

        /// <summary>
        /// Signed length of this vector along the direction of onto. A zero onto gives 0.
        /// </summary>
        public float ScalarProject(Vector3D onto)
        {
            var length = onto.Length;
            if (length <= float.Epsilon)
                return 0f;

            return Dot(this, onto) / length;
        }

        /// <summary>
        /// The part of this vector that lies along onto. A zero onto gives Zero.
        /// </summary>
        public Vector3D Project(Vector3D onto)
        {
            var lengthSquare = onto.LengthSquare;
            if (lengthSquare <= float.Epsilon)
                return Zero;

            return onto * (Dot(this, onto) / lengthSquare);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3D && this == (Vector3D)obj;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = X.GetHashCode();
                hash = hash * 397 ^ Y.GetHashCode();
                hash = hash * 397 ^ Z.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
        }

        #endregion

        #region Operators

        public static Vector3D operator +(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3D operator -(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3D operator *(Vector3D v, float f)
        {
            return new Vector3D(v.X * f, v.Y * f, v.Z * f);
        }

        public static Vector3D operator /(Vector3D v, float f)
        {
            return new Vector3D(v.X / f, v.Y / f, v.Z / f);
        }

        /// <summary>
        /// Exact component equality, so default(Vector3D) and Zero compare equal.
        /// </summary>
        public static bool operator ==(Vector3D a, Vector3D b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3D a, Vector3D b)
        {
            return !(a == b);
        }

        #endregion
    }
}
