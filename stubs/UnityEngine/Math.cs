// Stand-in for the Unity engine (UnityEngine), which can't run here: vectors, quaternions,
// matrices, Mathf and Random, with only the members that the library, the example and the
// tests call. The maths is real; see README.md.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float _x, float _y)
        {
            x = _x;
            y = _y;
        }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);

        public static Vector2 Scale(Vector2 _a, Vector2 _b) => new Vector2(_a.x * _b.x, _a.y * _b.y);

        public static Vector2 operator +(Vector2 _a, Vector2 _b) => new Vector2(_a.x + _b.x, _a.y + _b.y);
        public static Vector2 operator *(Vector2 _a, float _d) => new Vector2(_a.x * _d, _a.y * _d);
        public static Vector2 operator /(Vector2 _a, float _d) => new Vector2(_a.x / _d, _a.y / _d);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        /// <summary>
        /// A vector too short to have a direction gives zero.
        /// </summary>
        public Vector3 normalized
        {
            get
            {
                float length = magnitude;
                return length > 1e-5f ? this / length : zero;
            }
        }

        public void Normalize()
        {
            this = normalized;
        }

        public static float Magnitude(Vector3 _vector) => _vector.magnitude;
        public static float Distance(Vector3 _a, Vector3 _b) => (_a - _b).magnitude;
        public static float Dot(Vector3 _lhs, Vector3 _rhs) => _lhs.x * _rhs.x + _lhs.y * _rhs.y + _lhs.z * _rhs.z;

        public static Vector3 Cross(Vector3 _lhs, Vector3 _rhs)
        {
            return new Vector3(_lhs.y * _rhs.z - _lhs.z * _rhs.y, _lhs.z * _rhs.x - _lhs.x * _rhs.z, _lhs.x * _rhs.y - _lhs.y * _rhs.x);
        }

        public static Vector3 Reflect(Vector3 _inDirection, Vector3 _inNormal)
        {
            return _inDirection - _inNormal * (2 * Dot(_inNormal, _inDirection));
        }

        /// <summary>
        /// Gram-Schmidt: the normal is normalised, the tangent made perpendicular to it and
        /// normalised. A tangent with nothing left after that is replaced by any perpendicular.
        /// </summary>
        public static void OrthoNormalize(ref Vector3 _normal, ref Vector3 _tangent)
        {
            _normal = _normal.normalized;
            Vector3 tangent = _tangent - _normal * Dot(_normal, _tangent);

            if (tangent.magnitude <= 1e-5f)
            {
                tangent = Cross(_normal, Math.Abs(_normal.x) < 0.9f ? new Vector3(1, 0, 0) : up);
            }

            _tangent = tangent.normalized;
        }

        public static Vector3 operator +(Vector3 _a, Vector3 _b) => new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z);
        public static Vector3 operator -(Vector3 _a, Vector3 _b) => new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z);
        public static Vector3 operator -(Vector3 _a) => new Vector3(-_a.x, -_a.y, -_a.z);
        public static Vector3 operator *(Vector3 _a, float _d) => new Vector3(_a.x * _d, _a.y * _d, _a.z * _d);
        public static Vector3 operator /(Vector3 _a, float _d) => new Vector3(_a.x / _d, _a.y / _d, _a.z / _d);
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float _x, float _y, float _z, float _w)
        {
            x = _x;
            y = _y;
            z = _z;
            w = _w;
        }

        public static Vector4 zero => new Vector4(0, 0, 0, 0);
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float _x, float _y, float _z, float _w)
        {
            x = _x;
            y = _y;
            z = _z;
            w = _w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>
        /// Degrees; the rotation about z is applied first, then x, then y.
        /// </summary>
        public static Quaternion Euler(float _x, float _y, float _z)
        {
            return AngleAxis(_y, Vector3.up) * AngleAxis(_x, new Vector3(1, 0, 0)) * AngleAxis(_z, new Vector3(0, 0, 1));
        }

        public static Quaternion FromToRotation(Vector3 _fromDirection, Vector3 _toDirection)
        {
            Vector3 from = _fromDirection.normalized;
            Vector3 to = _toDirection.normalized;
            float dot = Vector3.Dot(from, to);

            // Opposite directions: half a turn about any axis perpendicular to them.
            if (dot < -0.999999f)
            {
                Vector3 axis = Vector3.Cross(new Vector3(1, 0, 0), from);
                if (axis.magnitude < 1e-5f)
                {
                    axis = Vector3.Cross(Vector3.up, from);
                }
                return AngleAxis(180, axis);
            }

            Vector3 cross = Vector3.Cross(from, to);
            return Normalize(new Quaternion(cross.x, cross.y, cross.z, 1 + dot));
        }

        public static Quaternion operator *(Quaternion _lhs, Quaternion _rhs)
        {
            return new Quaternion(_lhs.w * _rhs.x + _lhs.x * _rhs.w + _lhs.y * _rhs.z - _lhs.z * _rhs.y,
                                  _lhs.w * _rhs.y + _lhs.y * _rhs.w + _lhs.z * _rhs.x - _lhs.x * _rhs.z,
                                  _lhs.w * _rhs.z + _lhs.z * _rhs.w + _lhs.x * _rhs.y - _lhs.y * _rhs.x,
                                  _lhs.w * _rhs.w - _lhs.x * _rhs.x - _lhs.y * _rhs.y - _lhs.z * _rhs.z);
        }

        public static Vector3 operator *(Quaternion _rotation, Vector3 _point)
        {
            Vector3 axis = new Vector3(_rotation.x, _rotation.y, _rotation.z);
            Vector3 t = Vector3.Cross(axis, _point) * 2;
            return _point + t * _rotation.w + Vector3.Cross(axis, t);
        }

        internal static Quaternion Inverse(Quaternion _rotation) => new Quaternion(-_rotation.x, -_rotation.y, -_rotation.z, _rotation.w);

        internal static Quaternion AngleAxis(float _degrees, Vector3 _axis)
        {
            float half = _degrees * (float)Math.PI / 360f;
            Vector3 axis = _axis.normalized * (float)Math.Sin(half);
            return new Quaternion(axis.x, axis.y, axis.z, (float)Math.Cos(half));
        }

        /// <summary>
        /// The rotation that turns +z to _forward, keeping +y as near to _up as it can.
        /// </summary>
        internal static Quaternion LookRotation(Vector3 _forward, Vector3 _up)
        {
            Vector3 f = _forward.normalized;
            // Unity logs a message when the viewing vector is zero before it returns identity.
            // Here identity comes back without any message.
            if (f.magnitude == 0)
            {
                return identity;
            }

            Vector3 r = Vector3.Cross(_up, f).normalized;
            if (r.magnitude == 0)
            {
                r = Vector3.Cross(new Vector3(0, 0, 1), f).normalized;
            }
            Vector3 u = Vector3.Cross(f, r);

            // Rotation matrix with columns r, u, f, turned into a quaternion.
            float trace = r.x + u.y + f.z;
            if (trace > 0)
            {
                float s = (float)Math.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float s2 = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / s2, (f.y + u.z) / s2, s2 / 4, (r.y - u.x) / s2);
        }

        static Quaternion Normalize(Quaternion _q)
        {
            float length = (float)Math.Sqrt(_q.x * _q.x + _q.y * _q.y + _q.z * _q.z + _q.w * _q.w);
            return new Quaternion(_q.x / length, _q.y / length, _q.z / length, _q.w / length);
        }
    }

    /// <summary>
    /// An affine 4x4 matrix, row-major in m[row * 4 + column].
    /// </summary>
    public struct Matrix4x4
    {
        /// <summary>
        /// A default Matrix4x4 here holds no array, so its methods throw until m is set. Unity's
        /// default is an all-zero matrix with sixteen fields.
        /// </summary>
        internal float[] m;

        /// <summary>
        /// Scale, then rotate, then translate.
        /// </summary>
        internal static Matrix4x4 TRS(Vector3 _position, Quaternion _rotation, Vector3 _scale)
        {
            Vector3 ax = _rotation * new Vector3(_scale.x, 0, 0);
            Vector3 ay = _rotation * new Vector3(0, _scale.y, 0);
            Vector3 az = _rotation * new Vector3(0, 0, _scale.z);

            return new Matrix4x4 { m = new float[] { ax.x, ay.x, az.x, _position.x,
                                                     ax.y, ay.y, az.y, _position.y,
                                                     ax.z, ay.z, az.z, _position.z,
                                                     0, 0, 0, 1 } };
        }

        /// <summary>
        /// The inverse of TRS with the same values.
        /// </summary>
        internal static Matrix4x4 InverseTRS(Vector3 _position, Quaternion _rotation, Vector3 _scale)
        {
            return TRS(Vector3.zero, Quaternion.identity, new Vector3(1 / _scale.x, 1 / _scale.y, 1 / _scale.z)) *
                   TRS(Vector3.zero, Quaternion.Inverse(_rotation), Vector3.one) *
                   TRS(-_position, Quaternion.identity, Vector3.one);
        }

        public static Matrix4x4 operator *(Matrix4x4 _lhs, Matrix4x4 _rhs)
        {
            float[] result = new float[16];
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        result[row * 4 + column] += _lhs.m[row * 4 + k] * _rhs.m[k * 4 + column];
                    }
                }
            }
            return new Matrix4x4 { m = result };
        }

        internal Vector3 MultiplyPoint3x4(Vector3 _point)
        {
            return MultiplyVector(_point) + new Vector3(m[3], m[7], m[11]);
        }

        internal Vector3 MultiplyVector(Vector3 _vector)
        {
            return new Vector3(m[0] * _vector.x + m[1] * _vector.y + m[2] * _vector.z,
                               m[4] * _vector.x + m[5] * _vector.y + m[6] * _vector.z,
                               m[8] * _vector.x + m[9] * _vector.y + m[10] * _vector.z);
        }
    }

    public struct Mathf
    {
        /// <summary>
        /// _t is clamped to 0..1.
        /// </summary>
        public static float Lerp(float _a, float _b, float _t) => _a + (_b - _a) * Clamp01(_t);
        public static float Clamp01(float _value) => Clamp(_value, 0f, 1f);
        public static float Clamp(float _value, float _min, float _max) => _value < _min ? _min : (_value > _max ? _max : _value);
        public static int Clamp(int _value, int _min, int _max) => _value < _min ? _min : (_value > _max ? _max : _value);
        public static float Pow(float _f, float _p) => (float)Math.Pow(_f, _p);

        /// <summary>
        /// Halves go to the even neighbour: 0.5 gives 0, 1.5 gives 2.
        /// </summary>
        public static float Round(float _f) => (float)Math.Round(_f, MidpointRounding.ToEven);
        public static int RoundToInt(float _f) => (int)Math.Round(_f, MidpointRounding.ToEven);
        public static float Abs(float _f) => Math.Abs(_f);
        public static float Max(float _a, float _b) => _a > _b ? _a : _b;
        public static int Max(int _a, int _b) => _a > _b ? _a : _b;
        public static float Min(float _a, float _b) => _a < _b ? _a : _b;
        public static float Cos(float _f) => (float)Math.Cos(_f);
        public static float Sin(float _f) => (float)Math.Sin(_f);
    }

    /// <summary>
    /// One shared generator: the same seed gives the same sequence.
    /// </summary>
    public static class Random
    {
        static System.Random generator = new System.Random();

        /// <summary>
        /// This seeds System.Random, so a given seed gives a different sequence from the one
        /// Unity's own generator produces.
        /// </summary>
        public static void InitState(int _seed)
        {
            generator = new System.Random(_seed);
        }

        public static float Range(float _minInclusive, float _maxInclusive)
        {
            return _minInclusive + (float)generator.NextDouble() * (_maxInclusive - _minInclusive);
        }
    }
}
