// The example start: plays BepInEx and Unity for the plug-in. It loads the plug-in, sets up a
// small level and runs frames, reading one line of standard input at a time:
//   <key> [seconds]      holds a key (F8, V, W, Space, Shift, Mouse0 ...) for one frame or longer
//   wait <seconds>       runs frames
//   player <name> <x> <z> [mod]   another player joins the room (mod: has this plug-in)
//   move <name> <x> <z>  moves a player        kill <name>   a player dies
//   hit <damage>         the humans hit the monster       pet   a human pets Elsa
//   struck <damage>      the monster hits this player
//   noise <x> <z>        a noise in the level            valuable <x> <z>   a valuable appears
//   lose                 the level is lost               newrun   a new run starts
//   win                  the level is completed
//   wall <x> <y> <z>     a wall (sphere) in the level    camera   prints where the camera is
//   announce <name>      that player's copy says it pilots the monster the host made
// Options: --set Section.Key=Value (written to the .cfg first), --plugin <guid> (another plug-in
// loaded), --system-language Spanish.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using JugadorMonstruo;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Ejemplo
{
    /// <summary>
    /// Drives the example from text lines. Main applies the options and builds the scene through
    /// Escenario. It then creates the plug-in, calls its private Awake by reflection and makes the
    /// first level. After that it passes each non-empty line that does not start with # to Ordenar.
    /// Ordenar either acts on the scene at once or, for any word it does not know, treats the word
    /// as a key and calls Correr. Correr steps Escenario.Cuadro at a fixed 1/30 s and calls Mostrar
    /// after each frame. Mostrar keeps its last reported values in the static dictionaries and
    /// fields and prints only what has changed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// A fixed step of 1/30 s, so "wait 1" runs 30 frames.
        /// </summary>
        const float Paso = 1f / 30f;
        /// <summary>
        /// The last text printed for each TextMeshPro component and the time it was printed, for
        /// the one-second limit in Mostrar.
        /// </summary>
        static readonly Dictionary<Component, (string texto, float en)> Mostrados = new Dictionary<Component, (string, float)>();
        /// <summary>
        /// The last reported vignette intensity in tenths; it starts at 0, so a vignette of zero is
        /// never printed at start-up.
        /// </summary>
        static int _vineta;
        /// <summary>
        /// The last reported saturation step; it starts at 0, like the vignette.
        /// </summary>
        static int _saturacion;
        /// <summary>
        /// The last printed percentage per bar name; -1 means the bar was not shown.
        /// </summary>
        static readonly Dictionary<string, int> Barras = new Dictionary<string, int>();
        /// <summary>
        /// The last state passed to Contar for each component.
        /// </summary>
        static readonly Dictionary<Component, string> Cosas = new Dictionary<Component, string>();

        /// <summary>Prints a line when what is said of this thing changes.</summary>
        static void Contar(Component cosa, string estado, string texto)
        {
            // For a component seen before, nothing is printed unless the state changed; for a new
            // one, nothing is printed only when the state is "", so "" means nothing worth
            // reporting the first time.
            if (Cosas.TryGetValue(cosa, out var antes) ? antes == estado : estado == "") return;
            Cosas[cosa] = estado;
            Console.WriteLine(texto);
        }
        /// <summary>
        /// The last currentState printed for each enemy brain.
        /// </summary>
        static readonly Dictionary<Component, string> Estados = new Dictionary<Component, string>();

        public static void Main(string[] args)
        {
            // Options are read in pairs, so a trailing lone argument is ignored; --set runs before
            // the plug-in is created, so the plug-in's config reads the written values.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--set") Configurar(args[i + 1]);
                else if (args[i] == "--plugin") Chainloader.PluginInfos[args[i + 1]] = new PluginInfo();
                else if (args[i] == "--system-language") Application.systemLanguage = Enum.Parse<SystemLanguage>(args[i + 1]);
            }
            var idioma = Application.systemLanguage;
            Escenario.Preparar();
            // Preparar forced English, so the chosen language is put back here before the plug-in
            // starts.
            Application.systemLanguage = idioma;

            var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            // Awake is private, so it is invoked by reflection; NuevoNivel comes after it so the
            // plug-in already exists when the first level appears.
            typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
            Escenario.NuevoNivel();

            string linea;
            while ((linea = Console.In.ReadLine()) != null)
            {
                var p = linea.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines starting with # are skipped and not echoed.
                if (p.Length == 0 || p[0].StartsWith("#")) continue;
                Console.WriteLine("> " + linea.Trim());
                Ordenar(p);
            }
        }

        /// <summary>
        /// The invariant culture makes "1.5" parse the same under any system locale; a malformed
        /// number throws out of Main and ends the run.
        /// </summary>
        static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// First throws when no avatar has that name.
        /// </summary>
        static PlayerAvatar Jugador(string nombre) => GameDirector.instance.PlayerList.First(a => a.playerName == nombre);

        /// <summary>
        /// Commands are matched case-insensitively and each returns; any other word falls through
        /// to Correr as a key name with optional seconds.
        /// </summary>
        static void Ordenar(string[] p)
        {
            switch (p[0].ToLowerInvariant())
            {
                case "wait": Correr(Num(p[1]), null); return;
                case "player": Escenario.AnadirJugador(p[1], new Vector3(Num(p[2]), 0f, Num(p[3])), p.Length > 4 && p[4] == "mod"); return;
                case "move":
                    var a = Jugador(p[1]);
                    a.transform.position = new Vector3(Num(p[2]), 0f, Num(p[3]));
                    // Within 3 units of the origin counts as in the truck: (2, 0, 2) has magnitude
                    // about 2.83 and is in; (3, 0, 0) is not.
                    a.RoomVolumeCheck.inTruck = a.transform.position.magnitude < 3f;
                    a.RoomVolumeCheck.CurrentRooms.Clear();
                    if (a.RoomVolumeCheck.inTruck) a.RoomVolumeCheck.CurrentRooms.Add(Escenario.Camion);
                    return;
                case "kill": Jugador(p[1]).playerHealth.Hurt(999, false); return;
                case "struck":
                    // This is the index in enemiesSpawned of the last spawned enemy, or -1 when
                    // none is spawned, and Hurt receives it as its third argument.
                    var monstruo = EnemyDirector.instance.enemiesSpawned.FindLastIndex(e => e && e.Spawned);
                    PlayerAvatar.instance.playerHealth.Hurt((int)Num(p[1]), false, monstruo);
                    Console.WriteLine($"[juego] el monstruo golpea a este jugador: vida {PlayerAvatar.instance.playerHealth.health}");
                    return;
                case "hit":
                    // Every spawned enemy takes the damage, not only one.
                    foreach (var padre in EnemyDirector.instance.enemiesSpawned.Where(e => e && e.Spawned))
                    {
                        padre.Enemy.Health.Hurt((int)Num(p[1]), Vector3.forward);
                        Console.WriteLine($"[juego] {padre.enemyName} golpeado: vida {padre.Enemy.Health.healthCurrent}/{padre.Enemy.Health.health}"
                            + (padre.Enemy.Health.spawnValuable ? ", suelta un orbe al morir" : ", sin orbe"));
                    }
                    return;
                case "pet":
                    // Only null parents are filtered here, so every Elsa brain in the list gets
                    // PetRPC, whether spawned or not.
                    foreach (var elsa in EnemyDirector.instance.enemiesSpawned.Where(e => e).Select(e => e.Enemy.GetComponent<EnemyElsa>()).Where(e => e))
                        elsa.enemy.PhotonView.RPC("PetRPC", Photon.Pun.RpcTarget.All);
                    return;
                case "noise": EnemyDirector.instance.SetInvestigate(new Vector3(Num(p[1]), 0f, Num(p[2])), 10f); return;
                case "valuable": Escenario.CrearObjetoDeValor(new Vector3(Num(p[1]), 0f, Num(p[2]))); return;
                case "lose": RunManager.instance.ChangeLevel(false, true); return;
                case "win": RunManager.instance.ChangeLevel(true, false); return;
                case "wall": new GameObject("Wall").AddComponent<SphereCollider>().transform.position = new Vector3(Num(p[1]), Num(p[2]), Num(p[3])); return;
                case "camera":
                    Console.WriteLine($"[juego] cámara en {Camera.main.transform.position}, monstruo en {EnemyDirector.instance.enemiesSpawned.LastOrDefault(e => e && e.Spawned)?.Enemy.transform.position}");
                    return;
                case "announce":
                    // What the named player's own copy of the plug-in publishes when it pilots the monster.
                    var enemigo = EnemyDirector.instance.enemiesSpawned.First(e => e && e.Spawned).Enemy;
                    // Sets jm_monstruo and jm_enemigo (the first spawned enemy's view ID) on the
                    // named player's Photon owner; First throws when no enemy is spawned.
                    Jugador(p[1]).photonView.Owner.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "jm_monstruo", true }, { "jm_enemigo", enemigo.PhotonView.ViewID } });
                    return;
                case "newrun": RunManager.instance.ResetProgress(); return;
            }
            // "w 0.5" holds W for 15 frames, and "space" with no seconds presses it for one frame.
            Correr(p.Length > 1 ? Num(p[1]) : 0f, p[0]);
        }

        /// <summary>Runs frames for the given seconds (at least one), holding the key if any.</summary>
        static void Correr(float segundos, string tecla)
        {
            // 0.01 s gives 0.3 frames, rounded to 0 and raised to the minimum of 1.
            int cuadros = Math.Max(1, (int)Math.Round(segundos / Paso));
            for (int i = 0; i < cuadros; i++)
            {
                // The key is held again before every frame and released once after the last frame.
                if (tecla != null) Sostener(tecla, true);
                Escenario.Cuadro(Paso);
                Mostrar();
            }
            if (tecla != null) Sostener(tecla, false);
        }

        static void Sostener(string tecla, bool abajo)
        {
            switch (tecla.ToLowerInvariant())
            {
                // Mouse0 and Shift go to SemiFunc.Pulsadas as game inputs instead of the keyboard.
                case "mouse0": Boton(InputKey.Interact, abajo); return;
                case "shift": Boton(InputKey.Sprint, abajo); return;
            }
            // Case-insensitive; an unknown key name throws.
            var key = Enum.Parse<Key>(tecla, true);
            // While the key is already down, only wasPressedThisFrame is cleared, so a hold counts
            // as a fresh press only in its first frame.
            if (abajo && Keyboard.current[key].isPressed) Keyboard.current[key].wasPressedThisFrame = false;
            else Keyboard.current.Pulsar(key, abajo);
            var ejes = key switch { Key.W => new Vector2(0, 1), Key.S => new Vector2(0, -1), Key.A => new Vector2(-1, 0), Key.D => new Vector2(1, 0), _ => Vector2.zero };
            // W, S, A and D set a unit direction while held and zero on release, so one direction
            // is active at a time and releasing any of them stops movement; other keys leave
            // Movimiento alone.
            if (ejes.magnitude > 0) SemiFunc.Movimiento = abajo ? ejes : Vector2.zero;
        }

        static void Boton(InputKey tecla, bool abajo)
        {
            if (abajo) SemiFunc.Pulsadas.Add(tecla);
            else SemiFunc.Pulsadas.Remove(tecla);
        }

        /// <summary>Prints what the screen shows: texts as they change (at most once a second each), the red edge and the heartbeat.</summary>
        static void Mostrar()
        {
            // A text is printed when it differs from the last one printed for that component and
            // at least a second has passed; a first appearance prints at once. Newlines are shown
            // as " | ", labelled by the parent's name or, without a parent, the component's own
            // name.
            foreach (var texto in GameObject.Escena.Where(g => g && g.activeInHierarchy).SelectMany(g => g.GetComponents<TMPro.TextMeshProUGUI>()))
            {
                if (!texto.enabled || string.IsNullOrWhiteSpace(texto.text)) continue;
                Mostrados.TryGetValue(texto, out var antes);
                if (antes.texto == texto.text || (antes.texto != null && Time.time - antes.en < 1f)) continue;
                Mostrados[texto] = (texto.text, Time.time);
                Console.WriteLine($"[pantalla {texto.transform.parent?.name ?? texto.name}] {texto.text.Replace("\n", " | ")}");
            }
            foreach (var padre in EnemyDirector.instance.enemiesSpawned.Where(e => e && e.Spawned))
            {
                // The brain is the first component with a public field named currentState; enemies
                // without one are skipped.
                var cerebro = padre.Enemy.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().GetField("currentState") != null);
                var estado = cerebro?.GetType().GetField("currentState").GetValue(cerebro).ToString();
                if (cerebro == null || (Estados.TryGetValue(cerebro, out var antes) && antes == estado)) continue;
                Estados[cerebro] = estado;
                Console.WriteLine($"[juego] {padre.enemyName}: {estado} en {padre.Enemy.transform.position}");
            }
            // Top-level objects whose names start with "PlayerMonster " count as visible when
            // active with any enabled Graphic above 0.01 alpha; visible rings are enabled Images
            // named Anillo.
            foreach (var raiz in GameObject.Escena.Where(g => g && g.name.StartsWith("PlayerMonster ") && g.transform.parent == null).ToList())
            {
                var visible = raiz.activeSelf && raiz.GetComponentsInChildren<UnityEngine.UI.Graphic>().Any(g => g.enabled && g.color.a > 0.01f);
                var anillos = raiz.GetComponentsInChildren<UnityEngine.UI.Image>().Count(i => i.name == "Anillo" && i.enabled && i.color.a > 0.01f);
                var estado = (visible ? "visible" : "oculto") + (visible && anillos > 0 ? $" ({anillos} anillos de ruido)" : "");
                // A visible state is passed to Contar as is. A hidden root that was never reported
                // passes "", which prints nothing. A hidden root reported before passes "oculto",
                // which prints once.
                Contar(raiz.transform, visible ? estado : estado == "oculto" && !Cosas.ContainsKey(raiz.transform) ? "" : estado, $"[pantalla] {raiz.name}: {estado}");
            }
            foreach (var (barra, nombre) in new[] { ("Relleno", "furia"), ("Presencia", "presencia") })
            {
                var go = GameObject.Escena.FirstOrDefault(g => g && g.name == barra && g.activeInHierarchy);
                // The fill is rounded to tenths: anchorMax.x 0.46 gives 4.6, then 5, then 50%. A
                // missing or inactive bar gives -1, which is stored silently and never printed.
                var nivel = go == null ? -1 : (int)Math.Round(go.GetComponent<RectTransform>().anchorMax.x * 10f) * 10;
                if (Barras.TryGetValue(nombre, out var antes) ? antes == nivel : nivel < 0) continue;
                Barras[nombre] = nivel;
                if (nivel >= 0) Console.WriteLine($"[pantalla HUD] barra de {nombre} {nivel}%");
            }
            foreach (var a in GameDirector.instance.PlayerList.Where(a => a))
            {
                // The voice counts as distorted while distorsionHasta is still ahead of Time.time,
                // and the pitch is shown to one decimal.
                var estado = $"{(a.gameObject.activeSelf ? "visible" : "oculto")}{(a.isDisabled ? ", caído" : "")}{(a.voiceChat.distorsionHasta > Time.time ? $", voz distorsionada a tono {a.voiceChat.Tono:0.0}" : "")}";
                Contar(a, estado, $"[juego] robot de {a.playerName}: {estado}");
            }
            foreach (var o in GameObject.Escena.Where(g => g && g.name == "Valuable").Select(g => g.GetComponent<PhysGrabObject>()))
            {
                // A valuable counts as protected while indestructibleHasta is still ahead of
                // Time.time.
                var protegido = o.indestructibleHasta > Time.time ? "protegido" : "sin proteger";
                Contar(o, protegido, $"[juego] objeto de valor en {o.transform.position}: {protegido}");
            }
            // The state is never "" here, so it prints on the first frame and again each time the
            // check flips.
            Contar(RunManager.instance, RunManager.instance.allPlayersDeadCheckDisabled ? "sin" : "con",
                $"[juego] derrota cuando caen todos: {(RunManager.instance.allPlayersDeadCheckDisabled ? "desactivada" : "activa")}");
            // Saturation is reported in steps of 20: 37 gives 1.85, then 2, then 40. Math.Round
            // rounds halves to even, so 50 gives 2.5, then 2, then 40.
            var saturacion = (int)Math.Round(PostProcessing.Instance.saturacion / 20f) * 20;
            if (saturacion != _saturacion)
            {
                _saturacion = saturacion;
                Console.WriteLine($"[pantalla] color saturado {saturacion}");
            }
            // Intensity is kept in tenths: 0.34 gives 3 and is printed as 30%.
            var vineta = (int)Math.Round(PostProcessing.Instance.vinetaIntensidad * 10f);
            if (vineta != _vineta)
            {
                _vineta = vineta;
                var c = PostProcessing.Instance.vinetaColor;
                Console.WriteLine($"[pantalla] borde de la pantalla {vineta * 10}% (color {c.r:0.0},{c.g:0.0},{c.b:0.0})");
            }
            // Each source's last clip is printed once and then cleared, so later frames report
            // only new sounds.
            foreach (var fuente in GameObject.Escena.Where(g => g).SelectMany(g => g.GetComponents<AudioSource>()).Where(f => f.ultimoClip != null))
            {
                Console.WriteLine($"[sonido] {fuente.ultimoClip.name} (volumen {fuente.ultimoVolumen:0.00})");
                fuente.ultimoClip = null;
            }
        }

        static void Configurar(string ajuste)
        {
            // The argument is split at the first '=' and the key at its last '.', so "A.B.C=1"
            // gives section "A.B", key "C" and value "1"; without '=' or '.' the slicing throws.
            var (clave, valor) = (ajuste[..ajuste.IndexOf('=')], ajuste[(ajuste.IndexOf('=') + 1)..]);
            var (seccion, nombre) = (clave[..clave.LastIndexOf('.')], clave[(clave.LastIndexOf('.') + 1)..]);
            var ruta = Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg");
            Directory.CreateDirectory(Paths.ConfigPath);
            var lineas = File.Exists(ruta) ? File.ReadAllLines(ruta).ToList() : new List<string>();
            // A missing section header is appended at the end of the file.
            int inicio = lineas.IndexOf($"[{seccion}]");
            if (inicio < 0) { lineas.Add($"[{seccion}]"); inicio = lineas.Count - 1; }
            // The key line is searched for from the header onward. It is replaced only when no
            // other header lies between the two. Otherwise a new line is inserted right after the
            // header.
            int fila = lineas.FindIndex(inicio, l => l.StartsWith(nombre + " ="));
            if (fila >= 0 && !lineas.Skip(inicio + 1).Take(fila - inicio - 1).Any(l => l.StartsWith("["))) lineas[fila] = $"{nombre} = {valor}";
            else lineas.Insert(inicio + 1, $"{nombre} = {valor}");
            File.WriteAllLines(ruta, lineas);
        }
    }
}
