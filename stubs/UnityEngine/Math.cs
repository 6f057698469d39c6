// Stand-in for the Unity engine's math types: Mathf, Random, Vector2, Vector3, Quaternion (Euler angles in
// the engine's Z-X-Y order), Color and Color32.
using System;
using System.Globalization;

namespace UnityEngine
{
   /// <summary>
   /// Math helpers and small value types for the rest of the engine code: Euler builds a rotation
   /// as the product qy * qx * qz of half-angle axis quaternions, eulerAngles reads the three
   /// angles back in degrees wrapped into 0..360 (a value within 0.0001 of 360 becomes 0), and
   /// Color and Color32 convert into each other implicitly, clamping each channel to 0..1 and
   /// rounding it to a 0..255 byte one way, dividing by 255 the other way.
   /// </summary>
   public static class Mathf
   {
      public static float Abs(float f) => Math.Abs(f);
      public static float Max(float a, float b) => a > b ? a : b;
      public static int Max(int a, int b) => a > b ? a : b;
      public static float Min(float a, float b) => a < b ? a : b;
      public static int Min(int a, int b) => a < b ? a : b;
      public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
      public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
      public static float Clamp01(float value) => Clamp(value, 0f, 1f);
      public static float Sin(float f) => (float)Math.Sin(f);
   }

   public static class Random
   {
      private static readonly System.Random random = new System.Random();

      /// <summary>A random number in [0, 1].</summary>
      public static float value => (float)random.NextDouble();
   }

   public struct Vector2
   {
      public float x;
      public float y;

      public Vector2(float x, float y)
      {
         this.x = x;
         this.y = y;
      }

      public static Vector2 zero => new Vector2(0f, 0f);
      public static Vector2 one => new Vector2(1f, 1f);

      public void Scale(Vector2 scale)
      {
         x *= scale.x;
         y *= scale.y;
      }

      public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
      public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

      public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
   }

   public struct Vector3
   {
      public float x;
      public float y;
      public float z;

      public Vector3(float x, float y, float z)
      {
         this.x = x;
         this.y = y;
         this.z = z;
      }

      public Vector3(float x, float y) : this(x, y, 0f) { }

      public static Vector3 zero => new Vector3(0f, 0f, 0f);

      public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
      public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
      public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

      public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
   }

   public struct Quaternion
   {
      public float x;
      public float y;
      public float z;
      public float w;

      public Quaternion(float x, float y, float z, float w)
      {
         this.x = x;
         this.y = y;
         this.z = z;
         this.w = w;
      }

      public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

      /// <summary>Rotation by z degrees about the z axis, then x about x, then y about y.</summary>
      public static Quaternion Euler(float x, float y, float z)
      {
         Quaternion qx = Axis(x, 1, 0, 0), qy = Axis(y, 0, 1, 0), qz = Axis(z, 0, 0, 1);
         return qy * qx * qz;
      }

      public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

      private static Quaternion Axis(float degrees, float ax, float ay, float az)
      {
         double h = degrees * Math.PI / 360.0;
         float s = (float)Math.Sin(h);
         return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(h));
      }

      /// <summary>The Euler angles (degrees, 0..360) in the order that Euler takes them.</summary>
      public Vector3 eulerAngles
      {
         get
         {
            double m12 = 2.0 * (y * z - w * x), m02 = 2.0 * (x * z + w * y), m22 = 1.0 - 2.0 * (x * x + y * y);
            double cx = Math.Sqrt(m02 * m02 + m22 * m22);
            double ex = Math.Atan2(-m12, cx), ey, ez = 0;
            if (cx > 1e-5)
            {
               ey = Math.Atan2(m02, m22);
               ez = Math.Atan2(2.0 * (x * y + w * z), 1.0 - 2.0 * (x * x + z * z));
            }
            else
            {
               ey = Math.Atan2(-2.0 * (x * z - w * y), 1.0 - 2.0 * (y * y + z * z));
            }
            return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
         }
      }

      private static float Wrap(double radians)
      {
         double d = radians * 180.0 / Math.PI % 360.0;
         if (d <= 0) d += 360.0;
         return d >= 359.9999 ? 0f : (float)d;
      }

      public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

      public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
         a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
         a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
         a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
         a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

      public static Vector3 operator *(Quaternion q, Vector3 v)
      {
         // v + 2w(q x v) + 2 q x (q x v)
         float cx = q.y * v.z - q.z * v.y, cy = q.z * v.x - q.x * v.z, cz = q.x * v.y - q.y * v.x;
         return new Vector3(
            v.x + 2f * (q.w * cx + q.y * cz - q.z * cy),
            v.y + 2f * (q.w * cy + q.z * cx - q.x * cz),
            v.z + 2f * (q.w * cz + q.x * cy - q.y * cx));
      }

   }

   public struct Color
   {
      public float r;
      public float g;
      public float b;
      public float a;

      public Color(float r, float g, float b, float a)
      {
         this.r = r;
         this.g = g;
         this.b = b;
         this.a = a;
      }

      public static Color white => new Color(1f, 1f, 1f, 1f);

      public static implicit operator Color32(Color c) => new Color32(To8(c.r), To8(c.g), To8(c.b), To8(c.a));

      private static byte To8(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

      public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
   }

   public struct Color32
   {
      public byte r;
      public byte g;
      public byte b;
      public byte a;

      public Color32(byte r, byte g, byte b, byte a)
      {
         this.r = r;
         this.g = g;
         this.b = b;
         this.a = a;
      }

      public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

      public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
   }
}
