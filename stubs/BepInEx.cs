// Stand-in for BepInEx: plug-in attributes, a config file that is really read and written
// (Section/Key = Value, as BepInEx writes it), console logging and the loaded plug-in list.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// Imitates the BepInEx pieces the plug-in uses: a plug-in base that reads its attribute,
    /// registers itself and opens its own ConfigFile, a ConfigFile whose Bind applies read values
    /// and rewrites the file, and a console logger.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string nombre, string version) { GUID = guid; Name = nombre; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        /// <summary>
        /// The flags argument is dropped here; the real BepInDependency keeps it in its Flags
        /// property.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { DependencyGUID = guid; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public BaseUnityPlugin Instance;
    }

    public static class Paths
    {
        /// <summary>Carpeta de los .cfg; el anfitrión la cambia.</summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo { Metadata = meta, Instance = this };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
            Bootstrap.Chainloader.PluginInfos[meta.GUID] = Info;
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        /// <summary>Cada línea escrita, para quien la quiera leer además de la consola.</summary>
        public static event Action<string> Escrito;
        public string SourceName { get; }
        public ManualLogSource(string nombre) { SourceName = nombre; }

        void Log(string nivel, object dato)
        {
            var linea = $"[{nivel,-7}:{SourceName,10}] {dato}";
            Console.WriteLine(linea);
            Escrito?.Invoke(linea);
        }

        public void LogInfo(object dato) => Log("Info", dato);
        public void LogWarning(object dato) => Log("Warning", dato);
        public void LogError(object dato) => Log("Error", dato);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object valor);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T min, T max) { MinValue = min; MaxValue = max; }
        public override object Clamp(object valor) =>
            MinValue.CompareTo(valor) > 0 ? MinValue : MaxValue.CompareTo(valor) < 0 ? MaxValue : valor;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string descripcion, AcceptableValueBase valores = null)
        {
            Description = descripcion;
            AcceptableValues = valores;
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section, Key;
        public ConfigDescription Description;
        public abstract string Texto();
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile _archivo;
        T _valor;
        public T DefaultValue { get; }

        internal ConfigEntry(ConfigFile archivo, string seccion, string clave, T defecto, ConfigDescription desc)
        {
            _archivo = archivo;
            Section = seccion;
            Key = clave;
            DefaultValue = defecto;
            Description = desc;
            _valor = Limitar(defecto);
        }

        T Limitar(T v) => Description?.AcceptableValues == null ? v : (T)Description.AcceptableValues.Clamp(v);

        public T Value
        {
            get => _valor;
            set { _valor = Limitar(value); _archivo.Save(); }
        }

        internal void Leer(string texto)
        {
            try { _valor = Limitar((T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, texto.Trim())); }
            catch (Exception) { _valor = Limitar(DefaultValue); }
        }

        public override string Texto() => Convert.ToString(_valor, CultureInfo.InvariantCulture);
    }

    public class ConfigFile
    {
        readonly Dictionary<(string, string), string> _leidos = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> _entradas = new List<ConfigEntryBase>();
        public string ConfigFilePath { get; }

        public ConfigFile(string ruta)
        {
            ConfigFilePath = ruta;
            if (!File.Exists(ruta)) return;
            var seccion = "";
            foreach (var bruta in File.ReadAllLines(ruta))
            {
                var linea = bruta.Trim();
                if (linea.StartsWith("#") || linea.Length == 0) continue;
                if (linea.StartsWith("[") && linea.EndsWith("]")) { seccion = linea[1..^1]; continue; }
                var igual = linea.IndexOf('=');
                if (igual > 0) _leidos[(seccion, linea[..igual].Trim())] = linea[(igual + 1)..];
            }
        }

        public ConfigEntry<T> Bind<T>(string seccion, string clave, T defecto, string descripcion) =>
            Bind(seccion, clave, defecto, new ConfigDescription(descripcion));

        public ConfigEntry<T> Bind<T>(string seccion, string clave, T defecto, ConfigDescription descripcion)
        {
            var entrada = new ConfigEntry<T>(this, seccion, clave, defecto, descripcion);
            if (_leidos.TryGetValue((seccion, clave), out var texto)) entrada.Leer(texto);
            _entradas.Add(entrada);
            Save();
            return entrada;
        }

        public void Save()
        {
            var texto = new StringBuilder();
            foreach (var grupo in _entradas.GroupBy(e => e.Section))
            {
                // This stub writes only the section header and a description line before each key;
                // real BepInEx files also carry a file header and setting-type and default-value
                // comment lines.
                texto.Append('[').Append(grupo.Key).AppendLine("]").AppendLine();
                foreach (var e in grupo)
                    texto.Append("## ").AppendLine(e.Description?.Description)
                        .Append(e.Key).Append(" = ").AppendLine(e.Texto()).AppendLine();
            }
            var carpeta = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(carpeta)) Directory.CreateDirectory(carpeta);
            File.WriteAllText(ConfigFilePath, texto.ToString());
        }
    }
}
