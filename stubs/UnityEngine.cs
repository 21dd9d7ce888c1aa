// Stand-in for the engine (UnityEngine): vectors, rotations, random points and the objects that game classes sit on.
using Il2CppInterop.Runtime.InteropTypes;
using System;

namespace UnityEngine;

public record struct Vector2(float x, float y);

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public static Vector3 Normalize(Vector3 value) => value.magnitude > 0f ? value / value.magnitude : default;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
}

// Only the direction that a rotation looks along.
public record struct Quaternion(Vector3 forward)
{
    /// <summary>
    /// Upwards is ignored here, unlike Unity, which uses it to set the roll.
    /// </summary>
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) => new Quaternion(Vector3.Normalize(forward));
}

public static class Mathf
{
    public static int RoundToInt(float f) => (int)MathF.Round(f);
}

public static class Random
{
    public static Vector2 insideUnitCircle
    {
        get
        {
            float angle = System.Random.Shared.NextSingle() * 2f * MathF.PI, radius = MathF.Sqrt(System.Random.Shared.NextSingle());
            return new Vector2(radius * MathF.Cos(angle), radius * MathF.Sin(angle));
        }
    }
}

public class GameObject { }

public class Transform
{
    public Vector3 position;
}

public class Component : Il2CppObjectBase
{
    /// <summary>
    /// Each component gets its own Transform here, unlike Unity, where the components on one
    /// GameObject share its transform.
    /// </summary>
    public Transform transform { get; } = new Transform();
}
