// Stand-in for BepInEx, the mod loader: a plugin's attributes and its logger.
using System;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public readonly string Name;

        /// <summary>
        /// This stub keeps only the name and drops the GUID and version, which BepInEx's attribute
        /// also exposes.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) => Name = name;
    }

    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { SoftDependency }

        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin() =>
            Logger = new Logging.ManualLogSource(((BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))).Name);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string m_name;

        public ManualLogSource(string name) => m_name = name;

        public void LogInfo(object data) => Console.WriteLine("[Info   :" + m_name + "] " + data);

        public void LogWarning(object data) => Console.WriteLine("[Warning:" + m_name + "] " + data);
    }
}
