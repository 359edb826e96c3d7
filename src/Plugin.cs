/*
 * BepInEx entry point for the mod. Awake binds every setting as a static ConfigEntry that the rest
 * of the mod reads through Plugin, registers the network messages and applies the Harmony patches.
 * Update then drives the per-frame work of the other systems in a fixed order. On the first Update
 * the plugin looks for the older mod's GUID; if it is loaded, the patches are removed, a warning
 * is shown for 60 seconds, and every later frame runs only that warning.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace JugadorMonstruo
{
    /// <summary>
    /// The Guid constant doubles as the Harmony id below, so the identity BepInEx records for this
    /// plugin and the owner of its patches are the same string.
    /// </summary>
    [BepInPlugin(Guid, Nombre, Version)]
    [BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// BepInEx keys its loaded-plugin table by this value, the same table ComprobarConflicto
        /// searches for the older mod's id.
        /// </summary>
        public const string Guid = "braneza.playermonster";
        public const string Nombre = "PlayerMonster";
        public const string Version = "1.1.0";

        /// <summary>
        /// Set in Awake. Piloto's failure sequence passes this plugin's gameObject as the owner of
        /// its post-processing overrides, so it must exist before any transformation.
        /// </summary>
        internal static Plugin Instancia;
        internal static ManualLogSource Log;

        /// <summary>
        /// A Harmony instance tied to this id, so UnpatchSelf in ComprobarConflicto removes only
        /// patches made through it and leaves other mods' patches alone.
        /// </summary>
        private readonly Harmony _harmony = new Harmony(Guid);

        // Configuración expuesta al jugador.
        internal static ConfigEntry<Key> TeclaPosesion, TeclaCambiarTipo, TeclaMatar, TeclaCamara;
        /// <summary>
        /// Read as the starting camera mode; TeclaCamara flips the view in play through
        /// Camara.Alternar.
        /// </summary>
        internal static ConfigEntry<bool> PrimeraPersona;
        internal static ConfigEntry<Key> TeclaRuido;
        internal static ConfigEntry<float> DistanciaCamara;
        internal static ConfigEntry<bool> ModoAutomatico, SoloJugadorMonstruo, ProtegerObjetos, ElegirMonstruo;
        /// <summary>
        /// Probabilidad is a percentage, clamped to 0–100 by its AcceptableValueRange;
        /// RetrasoTransformacion is the length of the failure sequence in seconds.
        /// </summary>
        internal static ConfigEntry<float> Probabilidad, RetrasoTransformacion;
        internal static ConfigEntry<bool> MonstruoAleatorio;
        /// <summary>
        /// Lock times per monster tier, in seconds, applied after dying with that monster.
        /// </summary>
        internal static ConfigEntry<float> BloqueoDificultad1, BloqueoDificultad2, BloqueoDificultad3;
        internal static ConfigEntry<bool> VozCorrupta;
        internal static ConfigEntry<float> VozTono;
        internal static ConfigEntry<bool> UsarFuria;
        /// <summary>
        /// Health fractions of the enemy's original health. For example, with the defaults and
        /// three humans on level 1 the description gives 0.5 plus 2 × 0.15 of the original health
        /// before the level and death bonuses, and the level and player growth is capped by
        /// VidaMultiplicadorMaximo.
        /// </summary>
        internal static ConfigEntry<float> VidaBase, VidaExtraPorJugador, VidaExtraPorNivel,
            VidaMultiplicadorMaximo, VidaExtraPorMuerte;
        internal static ConfigEntry<bool> UsarPresencia, AvisoCercania;
        internal static ConfigEntry<float> CercaniaLejos, CercaniaCerca, CercaniaVolumen;
        internal static ConfigEntry<bool> ReglaCamion;
        internal static ConfigEntry<float> CamionSegundos, PausaTrasGolpe;
        internal static ConfigEntry<bool> UsarOlfato;
        internal static ConfigEntry<float> OlfatoSegundos, PresenciaSegundos, PresenciaRetirada, PresenciaRadio;
        internal static ConfigEntry<bool> TeclasDePrueba;

        // Idioma de los avisos del mod.
        internal static ConfigEntry<IdiomaMod> IdiomaTextos;
        internal static ConfigEntry<bool> UsarSentidos;
        internal static ConfigEntry<float> CegueraHunter;
        internal static ConfigEntry<float> TiempoReaparicion, ProteccionReaparicion;
        internal static ConfigEntry<int> OrbesMaximos;
        internal static ConfigEntry<bool> CrearLejos, OcultarCuerpo, ReutilizarExistente,
            EvitarDerrotaEnSolitario;
        internal static ConfigEntry<TipoMonstruo> MonstruoDePrueba;
        internal static ConfigEntry<ForzarPiloto> PilotoForzado;

        // Niveles seguidos con el mismo jugador como monstruo (0 = toda la partida).
        internal static ConfigEntry<int> RondasPorMonstruo;

        /// <summary>
        /// Runs once when BepInEx creates the plugin. Every setting is bound before
        /// Mensajes.Registrar and PatchAll, so no code reached from those calls sees a null
        /// ConfigEntry.
        /// </summary>
        void Awake()
        {
            Instancia = this;
            Log = Logger;
            // Detaching the object and marking it HideAndDontSave keeps it out of the scene
            // hierarchy and out of scene saving; Update below only runs while this object stays
            // alive.
            transform.parent = null;
            gameObject.hideFlags = HideFlags.HideAndDontSave;

            // Auto picks Spanish when the system language is Spanish and English otherwise,
            // according to the description; Idioma.T chooses between the two strings passed to it.
            IdiomaTextos = Config.Bind("General", "Language", IdiomaMod.Auto,
                "On-screen text language: Auto (Spanish if your system is in Spanish, English otherwise), Spanish or English.");

            ModoAutomatico = Config.Bind("Mode", "Enabled", true,
                "At the start of each level, one player is drawn and turns into a monster.");
            Probabilidad = Config.Bind("Mode", "Chance", 100f,
                new ConfigDescription("Chance (%) that a level has a player-monster.",
                    new AcceptableValueRange<float>(0f, 100f)));
            // Limited to 0–100. Zero keeps the same player as the monster for the whole run
            // instead of meaning no rounds.
            RondasPorMonstruo = Config.Bind("Mode", "RoundsPerMonster", 1,
                new ConfigDescription("How many levels in a row the same player is the monster before " +
                    "another one is drawn. 0 = infinite: the same player for the whole run.",
                    new AcceptableValueRange<int>(0, 100)));
            SoloJugadorMonstruo = Config.Bind("Mode", "OnlyPlayerMonster", true,
                "On levels with a player-monster, the game does not spawn its own enemies.");
            RetrasoTransformacion = Config.Bind("Mode", "TransformationSeconds", 8f,
                "Length (s) of the circuit-failure sequence before the player transforms.");
            ElegirMonstruo = Config.Bind("Mode", "ChooseOnRespawn", true,
                "Show the panel to choose your next monster (left / right arrows) when respawning. The first form is always random.");
            MonstruoAleatorio = Config.Bind("Mode", "RandomMonster", true,
                "Pick a random monster among the available ones. If false and ChooseOnRespawn is also false, TestMonster is always used.");
            CrearLejos = Config.Bind("Monster", "SpawnFarAway", true,
                "The monster spawns at the point of the level farthest from the players and the truck. If false, right in front of the player.");
            OcultarCuerpo = Config.Bind("Monster", "HideRobot", true,
                "The monster player's robot disappears and counts as dead, leaving no head to revive.");
            ProtegerObjetos = Config.Bind("Monster", "ProtectValuables", true,
                "The player-monster cannot break valuables, neither by hitting nor by pushing them.");
            VozCorrupta = Config.Bind("Monster", "DistortedVoice", true,
                "The monster player's voice chat comes out of the monster, distorted (multiplayer only).");
            VozTono = Config.Bind("Monster", "VoicePitch", 0.8f,
                "Pitch of the monster's voice (1 = normal, lower = deeper).");
            VidaBase = Config.Bind("Balance", "HealthBase", 0.5f,
                "Fraction of the enemy's original health the monster has with a single human on level 1.");
            VidaExtraPorJugador = Config.Bind("Balance", "HealthPerExtraPlayer", 0.15f,
                "Health added for each human beyond the first (0.15 = +15 % of the original).");
            VidaExtraPorNivel = Config.Bind("Balance", "HealthPerLevel", 0.1f,
                "Health growth for each level beyond the first (0.1 = +10 %).");
            VidaMultiplicadorMaximo = Config.Bind("Balance", "HealthMaxMultiplier", 2.5f,
                "Cap for the health multiplier from players and level.");
            VidaExtraPorMuerte = Config.Bind("Balance", "HealthPerDeath", 0.1f,
                "Extra health each time the monster is killed on the same level (up to 3 deaths).");
            UsarFuria = Config.Bind("Balance", "RageBar", true,
                "Rage bar: limits how long the monster can keep attacking.");
            PausaTrasGolpe = Config.Bind("Balance", "HitPauseSeconds", 1.5f,
                "Seconds without attacking after a hit from the monster deals damage (hold-to-attack monsters).");
            UsarPresencia = Config.Bind("Balance", "PresenceBar", true,
                "The monster cannot stay next to the players: when the presence bar fills up, it retreats on its own.");
            PresenciaSegundos = Config.Bind("Balance", "PresenceSeconds", 75f,
                "Seconds next to the players (same room or very close) that fill the bar. Away from them it drains twice as fast.");
            PresenciaRetirada = Config.Bind("Balance", "PresenceRetreatSeconds", 10f,
                "Length (s) of the forced retreat.");
            PresenciaRadio = Config.Bind("Balance", "PresenceRadius", 8f,
                "Distance (m) to a player that counts as 'next to them' even in a different room.");
            UsarSentidos = Config.Bind("Balance", "Senses", true,
                "Each monster perceives the world with its own handicap (tunnel vision, blindness, dizziness...).");
            // Limited to 0–1, where 1 is full darkness at the edges of the Huntsman's view.
            CegueraHunter = Config.Bind("Balance", "HuntsmanDarkness", 0.95f,
                new ConfigDescription("Overall darkness of the Huntsman's view. The centre of the screen is always brighter than the edges.",
                    new AcceptableValueRange<float>(0f, 1f)));
            UsarOlfato = Config.Bind("Balance", "Scent", true,
                "If nobody has been near the monster for a while, it briefly sees a marker towards the closest player.");
            OlfatoSegundos = Config.Bind("Balance", "ScentSeconds", 60f,
                "Seconds with no player within 15 m before scent kicks in.");
            TiempoReaparicion = Config.Bind("Balance", "RespawnSeconds", 12f,
                "Seconds the monster takes to respawn after dying.");
            ProteccionReaparicion = Config.Bind("Balance", "RespawnProtectionSeconds", 3f,
                "Seconds of invulnerability after respawning.");
            OrbesMaximos = Config.Bind("Balance", "MaxOrbs", 2,
                "How many monster deaths per level drop a reward orb.");
            BloqueoDificultad1 = Config.Bind("Balance", "LockSecondsTier1", 30f,
                "Seconds a tier 1 monster stays locked after you die with it.");
            BloqueoDificultad2 = Config.Bind("Balance", "LockSecondsTier2", 75f,
                "Seconds a tier 2 monster stays locked after you die with it.");
            BloqueoDificultad3 = Config.Bind("Balance", "LockSecondsTier3", 150f,
                "Seconds a tier 3 monster stays locked after you die with it.");
            AvisoCercania = Config.Bind("Humans", "Heartbeat", true,
                "Hear a heartbeat (and see a red edge up close) when the monster is near. This is each player's own setting.");
            CercaniaLejos = Config.Bind("Humans", "HeartbeatDistance", 18f,
                "Distance (m) at which the heartbeat starts. It goes through walls.");
            CercaniaCerca = Config.Bind("Humans", "RedEdgeDistance", 8f,
                "Distance (m) at which the red edge also appears.");
            CercaniaVolumen = Config.Bind("Humans", "HeartbeatVolume", 0.7f,
                new ConfigDescription("Heartbeat volume.", new AcceptableValueRange<float>(0f, 1f)));
            ReglaCamion = Config.Bind("Humans", "TruckRule", true,
                "Inside the truck the monster cannot hurt you, unless you camp there longer than TruckSeconds.");
            CamionSegundos = Config.Bind("Humans", "TruckSeconds", 20f,
                "Seconds in a row inside the truck (with a live monster) after which it stops protecting you.");
            TeclaCamara = Config.Bind("Camera", "ToggleKey", Key.V,
                "Key to switch between first and third person as the monster.");
            PrimeraPersona = Config.Bind("Camera", "FirstPerson", false,
                "See through the monster's eyes instead of from behind.");
            DistanciaCamara = Config.Bind("Camera", "Distance", 3.5f,
                "Third-person camera distance behind the monster.");

            // Gates the four debug keys read in Update; the camera key is not affected by it.
            TeclasDePrueba = Config.Bind("Testing", "TestKeys", false,
                "Enable the test keys below (host only). Leave off for real games.");
            TeclaPosesion = Config.Bind("Testing", "PossessKey", Key.F8,
                "Test key: become / stop being the monster.");
            TeclaCambiarTipo = Config.Bind("Testing", "NextMonsterKey", Key.F9,
                "Test key: switch TestMonster to the next type.");
            TeclaMatar = Config.Bind("Testing", "KillKey", Key.F10,
                "Test key: kill the monster (to test respawning).");
            TeclaRuido = Config.Bind("Testing", "NoiseKey", Key.F11,
                "Test key: emit a noise in front of the camera (to test the Huntsman's hearing).");
            MonstruoDePrueba = Config.Bind("Testing", "TestMonster", TipoMonstruo.Runner,
                "Monster used by the test key. Internal names: Runner = Reaper, Tumbler = Chef, Hunter = Huntsman, SlowWalker = Trudge, Beamer = Clown.");
            // None leaves the normal draw in place; Host or FirstClient fixes who becomes the
            // monster.
            PilotoForzado = Config.Bind("Testing", "ForcePilot", ForzarPiloto.None,
                "Skip the draw and fix who is the monster: None (normal draw), Host or FirstClient.");
            ReutilizarExistente = Config.Bind("Testing", "ReuseExistingEnemy", false,
                "Possess the closest enemy of that type already in the level instead of spawning a new one.");
            EvitarDerrotaEnSolitario = Config.Bind("Testing", "NoDefeatWhenSolo", true,
                "Playing alone, do not fail the level when you become the monster.");

            // Registered once per game session, because Awake runs once for this plugin.
            Mensajes.Registrar();
            _harmony.PatchAll();
            Log.LogInfo("PlayerMonster v" + Version + " cargado. Por Braneza y Sollelia.");
        }

        /// <summary>
        /// Runs every frame. The first call performs the conflict check, and after that the frame
        /// either shows only the conflict warning or runs the full chain of systems.
        /// </summary>
        void Update()
        {
            // The check waits for the first frame instead of running in Awake, so other plugins
            // have been loaded into the chainloader table by the time it looks.
            if (!_conflictoComprobado)
                ComprobarConflicto();

            // Conflicto is never reset, so after a conflict is found every later frame returns
            // here. Aviso.Tick still runs so the warning queued just above can be drawn.
            if (Conflicto)
            {
                // Shown only for 60 seconds of unscaled time after detection; after that the
                // branch keeps ticking Aviso but queues nothing.
                if (Time.unscaledTime < _avisoConflictoHasta)
                    Aviso.Mostrar(Idioma.T("PLAYERMONSTER DESACTIVADO:\nquita el mod antiguo JugadorMonstruo",
                        "PLAYERMONSTER DISABLED:\nremove the old JugadorMonstruo mod"), 54f, Color.yellow);
                Aviso.Tick();
                return;
            }

            // Keyboard.current is null when no keyboard is present, so every key read below checks
            // it first.
            Keyboard teclado = Keyboard.current;

            // Teclas de desarrollo para probar la mecánica sin esperar al azar.
            bool prueba = TeclasDePrueba.Value && teclado != null;
            // wasPressedThisFrame is true only on the frame the key goes down, so holding F8
            // toggles possession once, not every frame.
            if (prueba && (teclado[TeclaPosesion.Value]).wasPressedThisFrame)
                Autoridad.Alternar();
            if (prueba && (teclado[TeclaCambiarTipo.Value]).wasPressedThisFrame)
                Autoridad.SiguienteTipo();
            if (prueba && (teclado[TeclaMatar.Value]).wasPressedThisFrame)
                Autoridad.MatarDePrueba();
            if (prueba && (teclado[TeclaRuido.Value]).wasPressedThisFrame)
                Sentidos.RuidoDePrueba();
            // Works without TestKeys, but only while Piloto.Activo, meaning this player is
            // transforming, alive as the monster or waiting to respawn.
            if (teclado != null && (teclado[TeclaCamara.Value]).wasPressedThisFrame && Piloto.Activo)
                Camara.Alternar();

            // Order matters. Piloto.EnviarEntrada reads and sends this frame's input before
            // Autoridad.Tick, and Piloto.Tick runs after Autoridad.Tick, whose state
            // (Autoridad.Actual and Autoridad.Activa) it reads. Aviso.Tick comes after the systems
            // that call Aviso.Mostrar this frame.
            RedMonstruo.Tick();
            Rotacion.Tick();
            ModoJuego.Tick();
            Piloto.EnviarEntrada();
            Autoridad.Tick();
            Piloto.Tick();
            // VigilarDerrota is called before Final.Tick each frame.
            Final.VigilarDerrota();
            Final.Tick();
            Aviso.Tick();
            Seleccion.Tick();
            Hud.Tick();
            Cercania.Tick();
            Camion.Tick();
            // The Mantener calls run every frame, even when Piloto.Tick returned early because the
            // player is not a monster.
            Olfato.Mantener();
            Sentidos.Mantener();
            Mira.Mantener();
        }

        // Conflicto con el mod antiguo: se comprueba en el primer Update.
        internal static bool Conflicto;
        /// <summary>
        /// An instance field, so the lookup happens once for the lifetime of this plugin object.
        /// </summary>
        private bool _conflictoComprobado;
        private float _avisoConflictoHasta;
        /// <summary>
        /// The GUID the older mod registers with BepInEx; only its presence in the table matters,
        /// not its version.
        /// </summary>
        private const string GuidAntiguo = "autor.jugadormonstruo";
        /// <summary>
        /// Sets Conflicto and removes this plugin's patches when the older mod is loaded alongside
        /// it; otherwise it changes nothing beyond marking the check as done.
        /// </summary>
        private void ComprobarConflicto()
        {
            // Marked done before the lookup, so a frame with no conflict does not search the table
            // again.
            _conflictoComprobado = true;
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(GuidAntiguo)) return;
            Conflicto = true;
            // Removes every patch applied by PatchAll in Awake, so the game's patched methods go
            // back to their own behaviour while the older mod is present.
            _harmony.UnpatchSelf();
            // Sets the end time of the on-screen warning that Update shows, 60 unscaled seconds
            // from now.
            _avisoConflictoHasta = Time.unscaledTime + 60f;
            Log.LogError("CONFLICTO: también está instalado el mod antiguo 'JugadorMonstruo'. " +
                "PlayerMonster se ha desactivado. Quita o desactiva 'JugadorMonstruo' en tu gestor " +
                "de mods y reinicia el juego. / CONFLICT: the old 'JugadorMonstruo' mod is also " +
                "installed. PlayerMonster has disabled itself. Remove or disable 'JugadorMonstruo' " +
                "in your mod manager and restart the game.");
        }
    }
}
