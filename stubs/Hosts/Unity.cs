// Stand-in for the Unity engine: only what the plugin, the other stand-ins and the start use.
using System;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Object
    {
        bool m_destroyed;

        public static void Destroy(Object obj) => obj.m_destroyed = true;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) =>
            a is null || a.m_destroyed ? b is null || b.m_destroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public class MonoBehaviour : Object
    {
        // The engine calls a behaviour's Awake and Update by name, private as they are.
        public void SendMessage(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
    }

    public struct Vector3
    {
        public float x, z;
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color black => new Color { a = 1f };

        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public static class Time
    {
        // The host moves it on between frames.
        public static float unscaledTime;
    }

    public static class SystemInfo
    {
        // A dedicated server is started with -nographics and so has no graphics device.
        public static GraphicsDeviceType graphicsDeviceType =
            Array.IndexOf(Environment.GetCommandLineArgs(), "-nographics") < 0 ? GraphicsDeviceType.Vulkan : GraphicsDeviceType.Null;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null, Vulkan }
}
