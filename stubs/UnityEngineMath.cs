// Stand-in for the Unity engine (UnityEngine): a plain in-process object model, no rendering or physics. See README.md.
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public static Vector3 back => new Vector3(0, 0, -1);
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 left => new Vector3(-1, 0, 0);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => (float)Math.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public void Normalize() => this = normalized;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
    public override int GetHashCode() => (x, y, z).GetHashCode();
    public override string ToString() => ToString("F2");
    public string ToString(string f) => $"({Mathf.F(x, f)}, {Mathf.F(y, f)}, {Mathf.F(z, f)})";

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
    public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
    public static Vector3 ClampMagnitude(Vector3 v, float max) => v.sqrMagnitude > max * max ? v.normalized * max : v;
    public static Vector3 Project(Vector3 v, Vector3 n) => Dot(n, n) < 1e-15f ? zero : n * (Dot(v, n) / Dot(n, n));
    public static Vector3 ProjectOnPlane(Vector3 v, Vector3 n) => v - Project(v, n);
    public static float SignedAngle(Vector3 a, Vector3 b, Vector3 axis) => Angle(a, b) * (Dot(axis, Cross(a, b)) < 0 ? -1 : 1);

    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDelta)
    {
        float d = Distance(current, target);
        return d <= maxDelta || d == 0 ? target : current + (target - current) / d * maxDelta;
    }

    public static float Angle(Vector3 a, Vector3 b)
    {
        float den = (float)Math.Sqrt(a.sqrMagnitude * b.sqrMagnitude);
        return den < 1e-15f ? 0 : (float)Math.Acos(Mathf.Clamp(Dot(a, b) / den, -1, 1)) * Mathf.Rad2Deg;
    }

    // Rotates the direction of a toward b, interpolating the lengths.
    public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
    {
        t = Mathf.Clamp01(t);
        float angle = Angle(a, b);
        if (a.sqrMagnitude < 1e-12f || b.sqrMagnitude < 1e-12f || angle < 1e-3f) return Lerp(a, b, t);
        Vector3 axis = Cross(a, b);
        if (axis.sqrMagnitude < 1e-12f) axis = Cross(a, Math.Abs(a.normalized.x) < 0.9f ? right : up);
        return Quaternion.AngleAxis(angle * t, axis) * a.normalized * Mathf.Lerp(a.magnitude, b.magnitude, t);
    }

    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime) =>
        SmoothDamp(current, target, ref currentVelocity, smoothTime, Mathf.Infinity, Time.deltaTime);

    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
    {
        smoothTime = Math.Max(0.0001f, smoothTime);
        float omega = 2 / smoothTime, k = omega * deltaTime, e = 1 / (1 + k + 0.48f * k * k + 0.235f * k * k * k);
        Vector3 change = ClampMagnitude(current - target, maxSpeed * smoothTime), temp = (currentVelocity + omega * change) * deltaTime;
        currentVelocity = (currentVelocity - omega * temp) * e;
        Vector3 output = current - change + (change + temp) * e;
        if (Dot(target - current, output - target) <= 0) return output;
        currentVelocity = zero;
        return target;
    }
}

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public static Vector2 zero => new Vector2(0, 0);
    public static Vector2 one => new Vector2(1, 1);
    public float magnitude => (float)Math.Sqrt(x * x + y * y);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public override bool Equals(object o) => o is Vector2 v && x == v.x && y == v.y;
    public override int GetHashCode() => (x, y).GetHashCode();
    public override string ToString() => $"({Mathf.F(x, "F2")}, {Mathf.F(y, "F2")})";
}

public struct Vector2Int
{
    public int x, y;

    public Vector2Int(int x, int y) { this.x = x; this.y = y; }

    public static Vector2Int zero => new Vector2Int(0, 0);
    public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);
    public override bool Equals(object o) => o is Vector2Int v && this == v;
    public override int GetHashCode() => (x, y).GetHashCode();
    public override string ToString() => $"({x}, {y})";
}

public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var u = new Vector3(q.x, q.y, q.z);
        Vector3 t = 2 * Vector3.Cross(u, v);
        return v + q.w * t + Vector3.Cross(u, t);
    }

    public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
    public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
    public override bool Equals(object o) => o is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w;
    public override int GetHashCode() => (x, y, z, w).GetHashCode();
    public override string ToString() => $"({Mathf.F(x, "F5")}, {Mathf.F(y, "F5")}, {Mathf.F(z, "F5")}, {Mathf.F(w, "F5")})";

    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
    static Quaternion Mul(Quaternion q, float s) => new Quaternion(q.x * s, q.y * s, q.z * s, q.w * s);
    static Quaternion Add(Quaternion a, Quaternion b) => new Quaternion(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
    public Quaternion normalized => Dot(this, this) < 1e-20f ? identity : Mul(this, 1 / (float)Math.Sqrt(Dot(this, this)));
    public static Quaternion Inverse(Quaternion q) => Mul(new Quaternion(-q.x, -q.y, -q.z, q.w), 1 / Math.Max(Dot(q, q), 1e-20f));
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

    // Unity order: Z first, then X, then Y.
    public static Quaternion Euler(float x, float y, float z) =>
        AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        Vector3 n = axis.normalized;
        double h = angle * Math.PI / 360;
        float s = (float)Math.Sin(h);
        return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
    }

    public Vector3 eulerAngles
    {
        get
        {
            Quaternion q = normalized;
            float m12 = 2 * (q.y * q.z - q.w * q.x);
            if (Math.Abs(m12) > 0.999999f)
                return N(new Vector3(m12 < 0 ? 90 : -90, Mathf.Atan2(2 * (q.w * q.y - q.x * q.z), 1 - 2 * (q.y * q.y + q.z * q.z)) * Mathf.Rad2Deg, 0));
            return N(new Vector3((float)Math.Asin(-m12), Mathf.Atan2(2 * (q.x * q.z + q.w * q.y), 1 - 2 * (q.x * q.x + q.y * q.y)),
                Mathf.Atan2(2 * (q.x * q.y + q.w * q.z), 1 - 2 * (q.x * q.x + q.z * q.z))) * Mathf.Rad2Deg);
        }
        set => this = Euler(value);
    }

    static Vector3 N(Vector3 v) => new Vector3(N(v.x), N(v.y), N(v.z));
    static float N(float d) => (d = Mathf.Repeat(d, 360)) >= 360 ? 0 : d;

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f).normalized;
        if (f == Vector3.zero) return identity;
        if (r == Vector3.zero) return FromToRotation(Vector3.forward, f);
        Vector3 u = Vector3.Cross(f, r);
        // Rotation matrix with columns right, up, forward, to a quaternion.
        float tr = r.x + u.y + f.z, s;
        if (tr > 0)
        {
            s = (float)Math.Sqrt(tr + 1) * 2;
            return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4).normalized;
        }
        if (r.x > u.y && r.x > f.z)
        {
            s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
            return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s).normalized;
        }
        if (u.y > f.z)
        {
            s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
            return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s).normalized;
        }
        s = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
        return new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s).normalized;
    }

    public static Quaternion FromToRotation(Vector3 from, Vector3 to)
    {
        Vector3 a = from.normalized, b = to.normalized, c = Vector3.Cross(a, b);
        float d = Vector3.Dot(a, b);
        if (d > -0.999999f) return new Quaternion(c.x, c.y, c.z, 1 + d).normalized;
        c = Vector3.Cross(Vector3.right, a);
        return AngleAxis(180, c.sqrMagnitude < 1e-6f ? Vector3.Cross(Vector3.up, a) : c);
    }

    public static float Angle(Quaternion a, Quaternion b)
    {
        float d = Math.Min(Math.Abs(Dot(a, b)), 1);
        return d > 0.999999f ? 0 : (float)Math.Acos(d) * 2 * Mathf.Rad2Deg;
    }

    public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
    {
        t = Mathf.Clamp01(t);
        return Add(Mul(a, 1 - t), Mul(b, Dot(a, b) < 0 ? -t : t)).normalized;
    }

    public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
    {
        t = Mathf.Clamp01(t);
        float d = Dot(a, b);
        if (d < 0) { b = Mul(b, -1); d = -d; }
        if (d > 0.9995f) return Lerp(a, b, t);
        double th = Math.Acos(d), sn = Math.Sin(th);
        return Add(Mul(a, (float)(Math.Sin((1 - t) * th) / sn)), Mul(b, (float)(Math.Sin(t * th) / sn))).normalized;
    }

    public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
    {
        float angle = Angle(from, to);
        return angle == 0 ? to : Slerp(from, to, maxDegreesDelta / angle);
    }
}

public static class Mathf
{
    public const float PI = (float)Math.PI, Deg2Rad = PI / 180, Rad2Deg = 180 / PI, Epsilon = float.Epsilon, Infinity = float.PositiveInfinity;

    internal static string F(float v, string f) => v.ToString(f, CultureInfo.InvariantCulture);
    public static float Abs(float f) => Math.Abs(f);
    public static int Abs(int v) => Math.Abs(v);
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Min(params float[] v) => v.Length == 0 ? 0 : System.Linq.Enumerable.Min(v);
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Max(params float[] v) => v.Length == 0 ? 0 : System.Linq.Enumerable.Max(v);
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0, 1);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
    public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0;
    public static float MoveTowards(float c, float target, float maxDelta) => Math.Abs(target - c) <= maxDelta ? target : c + Math.Sign(target - c) * maxDelta;
    public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0, length);
    public static float PingPong(float t, float length) => length - Math.Abs(Repeat(t, length * 2) - length);
    public static float DeltaAngle(float current, float target) { float d = Repeat(target - current, 360); return d > 180 ? d - 360 : d; }
    public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
    public static float SmoothStep(float from, float to, float t) { t = Clamp01(t); t = t * t * (3 - 2 * t); return to * t + from * (1 - t); }
    public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8);

    public static float MoveTowardsAngle(float current, float target, float maxDelta)
    {
        float d = DeltaAngle(current, target);
        return -maxDelta < d && d < maxDelta ? target : MoveTowards(current, current + d, maxDelta);
    }

    public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime) =>
        SmoothDamp(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);

    public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
    {
        var v = new Vector3(currentVelocity, 0, 0);
        float r = Vector3.SmoothDamp(new Vector3(current, 0, 0), new Vector3(target, 0, 0), ref v, smoothTime, maxSpeed, deltaTime).x;
        currentVelocity = v.x;
        return r;
    }

    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Cos(float f) => (float)Math.Cos(f);
    public static float Tan(float f) => (float)Math.Tan(f);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    public static float Asin(float f) => (float)Math.Asin(f);
    public static float Acos(float f) => (float)Math.Acos(f);
    public static float Exp(float p) => (float)Math.Exp(p);
    public static float Log(float f) => (float)Math.Log(f);
    public static float Sign(float f) => f >= 0 ? 1 : -1;
    public static float Floor(float f) => (float)Math.Floor(f);
    public static float Ceil(float f) => (float)Math.Ceiling(f);
    public static float Round(float f) => (float)Math.Round(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
}

public struct Bounds
{
    public Vector3 center, extents;

    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

    public Vector3 size { get => extents * 2; set => extents = value * 0.5f; }
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
    public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
    public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
    public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
    public bool Contains(Vector3 p) => Vector3.Min(p, min) == min && Vector3.Max(p, max) == max;
    public override string ToString() => $"Center: {center}, Extents: {extents}";
}

public struct Rect
{
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public static Color white => new Color(1, 1, 1);
    public static Color black => new Color(0, 0, 0);
    public static Color red => new Color(1, 0, 0);
    public static Color yellow => new Color(1, 0.92f, 0.016f);
    public static Color clear => new Color(0, 0, 0, 0);
}
