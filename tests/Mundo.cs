/*
 * Builds the shared world that every test runs in. The first Nuevo points BepInEx's config folder
 * at a per-process temporary directory, prepares the scene, sends log output into Log and runs the
 * plug-in's Awake. Each later call resets static state in place instead of loading again. Tests
 * then advance frames with Correr and Pulsar and read results through Dijo and Pantalla. All of
 * this state is static, so the assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using Ejemplo;
using JugadorMonstruo;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pruebas
{
    /// <summary>
    /// El plug-in cargado una vez, como lo carga BepInEx, sobre el nivel del ejemplo. Cada prueba
    /// empieza con Nuevo(): sin monstruo, ajustes por defecto, un solo jugador y un nivel nuevo.
    /// </summary>
    internal static class Mundo
    {
        /// <summary>
        /// Stays null until the first Nuevo, so it also works as the load-once flag; Awake never
        /// runs a second time.
        /// </summary>
        public static Plugin Cargado;
        public static readonly List<string> Log = new List<string>();
        public static readonly string Carpeta = Path.Combine(Path.GetTempPath(), "jm-pruebas-" + Environment.ProcessId);

        public static void Nuevo(params (string clave, object valor)[] ajustes)
        {
            if (Cargado == null)
            {
                Paths.ConfigPath = Carpeta;
                Escenario.Preparar();
                // This subscription sits inside the load-once branch; if it ran on every Nuevo,
                // each log line would be added to Log several times.
                ManualLogSource.Escrito += Log.Add;
                Cargado = Cargar();
            }
            if (Autoridad.Activa) Autoridad.Soltar("prueba");
            foreach (var campo in typeof(Plugin).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => f.GetValue(null) is ConfigEntryBase))
            {
                var entrada = campo.GetValue(null);
                // ConfigEntry<T> is generic, so Value is copied from DefaultValue by reflection,
                // which lets one loop reset entries of every type.
                entrada.GetType().GetProperty("Value").SetValue(entrada, entrada.GetType().GetProperty("DefaultValue").GetValue(entrada));
            }
            // Overrides are applied after the defaults, so they take effect. A key that matches no
            // "Section.Key" makes First throw and fails the test at once.
            foreach (var (clave, valor) in ajustes) Ajuste(clave).GetType().GetProperty("Value").SetValue(Ajuste(clave), valor);
            foreach (var otro in GameDirector.instance.PlayerList.Skip(1).ToList()) UnityEngine.Object.Destroy(otro.gameObject);
            // Index 0 is kept as the local player. The list must hold at least one entry, because
            // RemoveRange(1, -1) throws.
            GameDirector.instance.PlayerList.RemoveRange(1, GameDirector.instance.PlayerList.Count - 1);
            PhotonNetwork.CurrentRoom = null;
            PhotonNetwork.MasterClient = null;
            PhotonNetwork.LocalPlayer = GameDirector.instance.PlayerList[0].photonView.Owner;
            PlayerAvatar.instance.gameObject.SetActive(true);
            PlayerAvatar.instance.transform.position = Vector3.zero;
            // Removes any fake entry for the older mod that a conflict test registered, so the
            // next conflict check finds none.
            Chainloader.PluginInfos.Remove("autor.jugadormonstruo");
            Plugin.Conflicto = false;
            Application.systemLanguage = SystemLanguage.English;
            // Log is cleared before NuevoNivel, so Dijo sees the messages from the new level but
            // none from earlier tests.
            Log.Clear();
            Escenario.NuevoNivel();
        }

        public static Plugin Cargar()
        {
            var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            // Awake is non-public, so it is invoked by reflection on a GameObject named the way
            // BepInEx names its manager.
            typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
            return plugin;
        }

        /// <summary>Un ajuste por su nombre en el .cfg, "Seccion.Clave".</summary>
        public static ConfigEntryBase Ajuste(string clave) => typeof(Plugin).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
            .Select(f => f.GetValue(null)).OfType<ConfigEntryBase>().First(e => e.Section + "." + e.Key == clave);

        public static void Correr(float segundos)
        {
            // Steps at a fixed 30 frames per second and truncates the count, with a floor of one
            // frame: Correr(0.5f) runs 15 frames and Correr(0f) still runs one.
            for (int i = 0; i < Math.Max(1, (int)(segundos * 30f)); i++) Escenario.Cuadro(1f / 30f);
        }

        public static void Pulsar(Key tecla)
        {
            Keyboard.current.Pulsar(tecla, true);
            Escenario.Cuadro(1f / 30f);
            Keyboard.current.Pulsar(tecla, false);
        }

        /// <summary>Toma un monstruo de prueba con la tecla F8, como el jugador.</summary>
        public static Enemy Poseer(TipoMonstruo tipo)
        {
            Plugin.TeclasDePrueba.Value = true;
            Plugin.MonstruoDePrueba.Value = tipo;
            Pulsar(Key.F8);
            Assert.True(Autoridad.Actual, "no se ha poseído ningún monstruo");
            return Autoridad.Actual;
        }

        public static bool Dijo(string trozo) => Log.Any(l => l.Contains(trozo));

        /// <summary>
        /// Returns the text of the first active object with exactly this name. An inactive or
        /// absent panel gives "", so DoesNotContain checks pass once the panel is hidden.
        /// </summary>
        public static string Pantalla(string objeto) => GameObject.Escena.Where(g => g && g.activeInHierarchy && g.name == objeto)
            .SelectMany(g => g.GetComponentsInChildren<TMPro.TextMeshProUGUI>()).Select(t => t.text).FirstOrDefault() ?? "";
    }
}
