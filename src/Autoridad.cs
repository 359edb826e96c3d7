/*
 * Runs on the host and turns a pilot player into a game enemy. Iniciar either takes over the
 * nearest existing enemy of the requested kind or spawns a new one, then rescales its health. Tick
 * runs each frame: it checks the level and that the pilot is present, finishes the timed
 * transformation, feeds the pilot's input to the body and keeps it from despawning. On death,
 * Morir counts the death and TickEsperando later calls Iniciar again, while Soltar ends every
 * phase. All state sits in static fields, and most changes end in PublicarEstado, which sends the
 * phase, health and timers through Mensajes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>
    /// Lado autoritario del monstruo del jugador: lo crea o reutiliza, lo vigila cada cuadro, lo
    /// hace reaparecer al morir y publica su estado. La única entrada de movimiento es
    /// <see cref="Entrada"/>.
    /// </summary>
    internal static class Autoridad
    {
        /// <summary>
        /// Received input older than this many unscaled seconds is dropped. For example, input
        /// stored at 10.0 is still used by Tick at 10.4, but at 10.6 Tick replaces it with default.
        /// </summary>
        private const float CaducidadEntrada = 0.5f;

        /// <summary>
        /// Rebuilt by Tick every frame from the last received input and then filtered by Furia.
        /// Iniciar resets it to default so a new body starts with no input.
        /// </summary>
        public static EntradaMonstruo Entrada;
        /// <summary>
        /// Starts at negative infinity so the freshness check in Tick fails until RecibirEntrada
        /// has been called. Iniciar resets it the same way.
        /// </summary>
        static float _entradaRecibidaEn = float.NegativeInfinity;
        static EntradaMonstruo _entradaRecibida;

        /// <summary>
        /// Each monster kind maps to the component type that identifies it. The type is used to
        /// find an existing enemy, to find the setup whose prefab contains it, and to find the
        /// prefab that holds the base health. Looking up a kind that is missing here throws
        /// KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<TipoMonstruo, Type> Cerebros = new Dictionary<TipoMonstruo, Type>
        {
            { TipoMonstruo.Animal,     typeof(EnemyAnimal) },
            { TipoMonstruo.Runner,     typeof(EnemyRunner) },
            { TipoMonstruo.Tumbler,    typeof(EnemyTumbler) },
            { TipoMonstruo.Bowtie,     typeof(EnemyBowtie) },
            { TipoMonstruo.Hunter,     typeof(EnemyHunter) },
            { TipoMonstruo.Tick,       typeof(EnemyTick) },
            { TipoMonstruo.Robe,       typeof(EnemyRobe) },
            { TipoMonstruo.SlowWalker, typeof(EnemySlowWalker) },
            { TipoMonstruo.Beamer,     typeof(EnemyBeamer) },
            { TipoMonstruo.Elsa,       typeof(EnemyElsa) },
        };

        // Preferencia del piloto para su próxima vida (null = al azar).
        static TipoMonstruo? _eleccionPiloto;

        /// <summary>
        /// Iniciar sets this to 8 seconds ahead. Until then an enemy that has not spawned yet is
        /// kept waiting. It also sets when spawn protection switches to its timed form.
        /// </summary>
        static float _margenAparicionHasta;
        /// <summary>
        /// Set by MantenerPartida, so Soltar knows it has to turn the all-players-dead check back
        /// on.
        /// </summary>
        static bool _derrotaBloqueada;
        /// <summary>
        /// Only enemies spawned by Crear are destroyed when control ends. Enemies reused from the
        /// level are left in place.
        /// </summary>
        static bool _creadoPorNosotros;
        /// <summary>
        /// Incarnation counter sent in the published state. Iniciar and DejarEnemigo each increase
        /// it, so receivers can tell a new body from the previous one.
        /// </summary>
        static int _serie;

        static bool _transformando;
        static float _transformarDesde;
        static float _transformarDuracion;
        /// <summary>
        /// Deaths in the current level. Iniciar resets it for a fresh monster but not for a
        /// respawn, and AjustarVida reads it for extra health and for the valuable-drop cutoff.
        /// </summary>
        static int _muertes;
        static bool _esperandoReaparicion;
        static float _reaparecerEn;
        /// <summary>
        /// Set only for a respawn. While it is set, Tick applies damage resistance every frame
        /// until the timed protection starts.
        /// </summary>
        static bool _protegerAlAparecer;
        static float _proteccionHasta;
        /// <summary>
        /// Updated only while the body is spawned, so after a death the published state still
        /// carries the last known position.
        /// </summary>
        static Vector3 _ultimaPosicion;

        public static Enemy Actual { get; private set; }
        public static TipoMonstruo TipoActual { get; private set; }
        public static bool Activa => Actual != null || _esperandoReaparicion || _transformando;

        /// <summary>Piloto de esta encarnación (actor de Photon).</summary>
        public static int PilotoActor { get; private set; }
        /// <summary>
        /// True in single player, when there is no local Photon player, or when the pilot's actor
        /// number is the local player's.
        /// </summary>
        public static bool PilotoEsLocal =>
            !SemiFunc.IsMultiplayer() || PhotonNetwork.LocalPlayer == null
            || PilotoActor == PhotonNetwork.LocalPlayer.ActorNumber;

        public static bool EstaPoseido(Enemy enemy) => Actual != null && Actual == enemy;
        /// <summary>
        /// Possession alone is not enough: while Presencia reports a retreat, this returns false.
        /// </summary>
        public static bool Controla(Enemy enemy) => EstaPoseido(enemy) && !Presencia.EnRetirada;

        /// <summary>
        /// Stores only the raw input and its unscaled arrival time. Tick decides each frame whether
        /// it is still fresh enough to use.
        /// </summary>
        public static void RecibirEntrada(EntradaMonstruo entrada)
        {
            _entradaRecibida = entrada;
            _entradaRecibidaEn = Time.unscaledTime;
        }

        /// <summary>Preferencia del piloto para su próxima vida.</summary>
        public static void RecibirEleccion(TipoMonstruo? tipo)
        {
            // Logs only when the preference changes, so repeated identical messages add no log
            // lines.
            if (tipo != _eleccionPiloto)
            {
                Plugin.Log.LogInfo("Selección: el piloto pide "
                    + (tipo.HasValue ? tipo.Value.ToString() : "al azar") + ".");
            }
            _eleccionPiloto = tipo; // lo consume el anfitrión al crear su próxima vida
        }

        /// <summary>
        /// When inactive, the pilot comes from ModoJuego and the configured test monster starts at
        /// once, with no transformation phase.
        /// </summary>
        public static void Alternar()
        {
            if (Activa) Soltar("tecla");
            else
            {
                PilotoActor = ModoJuego.PilotoDeLaTecla();
                Iniciar(Plugin.MonstruoDePrueba.Value);
            }
        }

        public static void SiguienteTipo()
        {
            if (Activa) { Plugin.Log.LogInfo("Autoridad: deja de ser monstruo (tecla de posesión) antes de cambiar de tipo."); return; }
            var tipos = (TipoMonstruo[])Enum.GetValues(typeof(TipoMonstruo));
            // Steps to the next enum value and wraps with the modulo. The last kind goes back to
            // the first one, and a value not found in the array (IndexOf gives -1) gives the first
            // kind.
            var siguiente = (Array.IndexOf(tipos, Plugin.MonstruoDePrueba.Value) + 1) % tipos.Length;
            Plugin.MonstruoDePrueba.Value = tipos[siguiente];
            Plugin.Log.LogInfo($"Autoridad: monstruo de prueba = {tipos[siguiente]}.");
        }

        /// <summary>Muerte de prueba: inflige un daño letal al monstruo poseído.</summary>
        public static void MatarDePrueba()
        {
            // Checks both the C# reference and Unity's destroyed-object test before applying a
            // blow large enough to be lethal.
            if (Actual != null && Actual && Actual.HasHealth && Actual.EnemyParent.Spawned)
            {
                Actual.Health.Hurt(999999, Vector3.up);
            }
        }

        public static void EmpezarTransformacion(int pilotoActor, float duracion)
        {
            // Ignored while any phase is already active, on a non-host, or outside a level.
            if (Activa || !Mensajes.SoyAutoridad || !SemiFunc.RunIsLevel()) return;
            PilotoActor = pilotoActor;
            _transformando = true;
            _transformarDesde = Time.time;
            // Kept at 0.1 seconds or more, so the progress division in PublicarEstado never
            // divides by zero or by a negative number.
            _transformarDuracion = Mathf.Max(0.1f, duracion);
            // La preferencia se vuelve a pedir para esta vida.
            _eleccionPiloto = null;
            Plugin.Log.LogInfo($"Autoridad: empieza la transformación del piloto (actor {pilotoActor}{(PilotoEsLocal ? ", local" : ", remoto")}).");
            PublicarEstado();
        }

        public static bool Iniciar(TipoMonstruo tipo)
        {
            if (!SemiFunc.RunIsLevel())
            {
                Plugin.Log.LogInfo("Autoridad: solo disponible dentro de un nivel.");
                return false;
            }
            if (!Mensajes.SoyAutoridad)
            {
                Plugin.Log.LogInfo("Autoridad: solo el anfitrión puede crear al monstruo.");
                return false;
            }

            // ¿Renace tras morir?
            var renace = _esperandoReaparicion;
            if (!renace) _muertes = 0;   // un monstruo nuevo en el nivel empieza sin muertes

            var cerebro = Cerebros[tipo];
            // A respawn always gets a newly created body. Reuse is tried only for a fresh monster
            // and only when the option is on.
            var enemigo = Plugin.ReutilizarExistente.Value && !renace ? BuscarCercano(cerebro) : null;
            var creado = false;
            if (enemigo == null)
            {
                enemigo = Crear(cerebro);
                creado = true;
            }
            if (enemigo == null)
            {
                Plugin.Log.LogWarning($"Autoridad: no encontré ni pude crear un {tipo}.");
                return false;
            }

            Actual = enemigo;
            TipoActual = tipo;
            _serie++;
            _esperandoReaparicion = false;
            // Solo se protege la aparición de quien renace.
            _protegerAlAparecer = renace;
            _creadoPorNosotros = creado;
            // Gives the body 8 seconds to reach the spawned state. After that, Tick treats it as a
            // death.
            _margenAparicionHasta = Time.time + 8f;
            _ultimaPosicion = enemigo.transform.position;
            // Drops any input left from the previous body so the new one does not act on it.
            _entradaRecibidaEn = float.NegativeInfinity;
            Entrada = default;

            ProteccionObjetos.Activar(enemigo);
            Furia.Reiniciar();
            Presencia.Reiniciar();
            AjustarVida(enemigo);

            Plugin.Log.LogInfo($"Autoridad: el piloto controla a '{enemigo.EnemyParent.enemyName}' ({(creado ? "recién creado" : "ya estaba en el nivel")}).");
            PublicarEstado();
            return true;
        }

        /// <summary>
        /// Escala la vida del monstruo según cuántos humanos hay, por qué nivel va y cuántas
        /// veces ha muerto, sobre la vida base de su prefab.
        /// </summary>
        static void AjustarVida(Enemy enemigo)
        {
            // No rescaling for enemies without health or for the Tick kind.
            if (!enemigo.HasHealth || TipoActual == TipoMonstruo.Tick) return;

            // La base es la del prefab: un enemigo del nivel tomado antes ya trae la vida escalada.
            var prefab = SetupDe(TipoActual)?.spawnObjects.Select(o => o?.Prefab)
                .FirstOrDefault(p => p != null && p.GetComponentInChildren(Cerebros[TipoActual], true) != null);
            // Uses the prefab's health when a prefab was found. Otherwise it falls back to the
            // enemy's current health value.
            var vidaOriginal = prefab != null ? prefab.GetComponentInChildren<EnemyHealth>(true).health : enemigo.Health.health;
            // The player count minus one, but never below 1. For example, 4 players gives 3.
            var humanos = Mathf.Max(1, GameDirector.instance.PlayerList.Count - 1);
            var nivel = RunManager.instance.levelsCompleted + 1;
            var multiplicador = Plugin.VidaBase.Value + Plugin.VidaExtraPorJugador.Value * (humanos - 1);
            var multNivel = 1f + Plugin.VidaExtraPorNivel.Value * (nivel - 1);
            // Example with base 1, +0.5 per extra human, 3 humans and +0.1 per level on level 3:
            // (1 + 0.5×2) × (1 + 0.1×2) = 2 × 1.2 = 2.4. That value is then clamped between 0.3
            // and the configured maximum.
            var multFinal = Mathf.Clamp(multiplicador * multNivel, 0.3f, Plugin.VidaMultiplicadorMaximo.Value);
            // Cada muerte suma vida extra, contando como mucho tres muertes.
            multFinal *= 1f + Plugin.VidaExtraPorMuerte.Value * Mathf.Min(_muertes, 3);

            // With 2 deaths and +0.25 per death, 2.4 becomes 2.4 × 1.5 = 3.6, so a base of 100
            // gives 360. The result is never below 1.
            var vidaNueva = Mathf.Max(1, Mathf.RoundToInt(vidaOriginal * multFinal));
            // Maximum and current health are both set, so the body starts at full health.
            enemigo.Health.health = vidaNueva;
            enemigo.Health.healthCurrent = vidaNueva;

            // A partir de cierto número de muertes ya no suelta objeto de valor.
            if (_muertes >= Plugin.OrbesMaximos.Value) enemigo.Health.spawnValuable = false;

            Plugin.Log.LogInfo($"Vida: {vidaOriginal} -> {vidaNueva} (x{multFinal:0.00}; humanos={humanos}, nivel={nivel}, muertes={_muertes}).");
        }

        /// <summary>
        /// Clears the body and both waiting phases. It turns the defeat check back on only if this
        /// class disabled it, then publishes the Humano phase.
        /// </summary>
        public static void Soltar(string motivo)
        {
            Plugin.Log.LogInfo($"Autoridad: terminada ({motivo}).");
            DejarEnemigo();
            _esperandoReaparicion = false;
            _transformando = false;
            if (_derrotaBloqueada && RunManager.instance != null)
            {
                RunManager.instance.allPlayersDeadCheckDisabled = false;
                _derrotaBloqueada = false;
            }
            PublicarEstado();
        }

        /// <summary>
        /// Actual is cleared and _serie is increased before the destroy, so nothing keeps acting on
        /// the old body.
        /// </summary>
        static void DejarEnemigo()
        {
            var viejo = Actual;

            Actual = null;
            _serie++;
            ProteccionObjetos.Desactivar();
            // Only a body this class created, and one that still exists, is destroyed.
            if (_creadoPorNosotros && viejo) Eliminar(viejo.EnemyParent);
            _creadoPorNosotros = false;
        }

        public static void Tick()
        {
            if (!Activa) return;

            // Actual != null together with !Actual means the Unity object has been destroyed while
            // the reference is still held.
            if (!SemiFunc.RunIsLevel() || (Actual != null && !Actual))
            {
                Soltar("el nivel terminó o el enemigo ya no existe");
                return;
            }
            // Si el piloto se fue de la sala, termina.
            if (!PilotoPresente())
            {
                Soltar("el piloto ya no está en la sala");
                return;
            }

            // Transformación pedida: dura un instante y acaba apareciendo el monstruo real.
            if (_transformando)
            {
                // While the transformation runs, only its progress is published. When it ends, the
                // pilot's choice is turned into a kind and Iniciar is called.
                if (Time.time < _transformarDesde + _transformarDuracion)
                {
                    PublicarEstado();
                    return;
                }
                _transformando = false;
                if (!Iniciar(Seleccion.Resolver(_eleccionPiloto))) Soltar("no se pudo transformar");
                return;
            }

            // Runs before the respawn wait so the defeat check stays disabled while the monster is
            // dead too.
            MantenerPartida();

            if (_esperandoReaparicion)
            {
                TickEsperando();
                PublicarEstado();
                return;
            }

            var enemigo = Actual;
            var padre = enemigo.EnemyParent;

            // Within the grace time, the despawn timer is held at zero to keep the body appearing.
            // After the grace time, it counts as a death.
            if (!padre.Spawned)
            {
                if (Time.time >= _margenAparicionHasta) { Morir(); return; }
                padre.DespawnedTimerSet(0f, false); // sigue apareciendo
            }
            else
            {
                _ultimaPosicion = enemigo.transform.position;
                // The check passes 0.5 seconds after Iniciar (8 − 7.5) once the body is spawned.
                // Protection then switches to a fixed window of ProteccionReaparicion seconds.
                if (_protegerAlAparecer && Time.time > _margenAparicionHasta - 7.5f)
                {
                    _protegerAlAparecer = false;
                    _proteccionHasta = Time.time + Plugin.ProteccionReaparicion.Value;
                }
            }

            // Uses the stored input only if it is no older than CaducidadEntrada. Otherwise the
            // body gets neutral input.
            Entrada = Time.unscaledTime - _entradaRecibidaEn <= CaducidadEntrada ? _entradaRecibida : default;
            Furia.Filtrar(ref Entrada, TipoActual);
            // Refreshed every frame, so it keeps pausing the spawned timer for as long as the
            // pilot controls the body.
            padre.SpawnedTimerPause(1f);

            if (_protegerAlAparecer || Time.time < _proteccionHasta)
            {
                // Renewed every frame while either the spawn flag or the timed window is active.
                if (enemigo.HasHealth) enemigo.Health.OverrideDamageResistance(1f, 0.2f);
            }

            ProteccionObjetos.Tick(enemigo);

            // Presencia works only on a spawned body.
            if (padre.Spawned) Presencia.Tick(enemigo, TipoActual);

            PublicarEstado();
        }

        /// <summary>
        /// Applies only with the option on and exactly one player in the list. Once set, the flag
        /// is cleared only by Soltar.
        /// </summary>
        static void MantenerPartida()
        {
            if (Plugin.EvitarDerrotaEnSolitario.Value && GameDirector.instance.PlayerList.Count == 1)
            {
                RunManager.instance.allPlayersDeadCheckDisabled = true;
                _derrotaBloqueada = true;
            }
        }

        /// <summary>
        /// Counts the death, passes the dead kind to Seleccion.Bloquear and releases the body. It
        /// then starts the respawn wait, which lasts at least one second.
        /// </summary>
        static void Morir()
        {
            _muertes++;
            Seleccion.Bloquear(TipoActual);
            DejarEnemigo();
            _esperandoReaparicion = true;
            _eleccionPiloto = null; // la próxima vida pide personalidad de nuevo
            _reaparecerEn = Time.time + Mathf.Max(1f, Plugin.TiempoReaparicion.Value);
            Plugin.Log.LogInfo($"Autoridad: el monstruo ha muerto ({_muertes} en este nivel). Reaparece en {Plugin.TiempoReaparicion.Value:0.#} s.");
            PublicarEstado();
        }

        /// <summary>
        /// Once the wait is over, picks the kind from the pilot's preference and starts it. If that
        /// fails, everything ends.
        /// </summary>
        static void TickEsperando()
        {
            if (Time.time < _reaparecerEn) return;
            var tipo = Seleccion.Resolver(_eleccionPiloto);
            Plugin.Log.LogInfo($"Selección: reaparece como {tipo} (el piloto pidió {(_eleccionPiloto.HasValue ? _eleccionPiloto.Value.ToString() : "al azar")}).");
            if (!Iniciar(tipo)) Soltar("no se pudo reaparecer");
        }

        /// <summary>
        /// Builds the state sent to everyone. The phase order is: not active → Humano, then
        /// transforming, then waiting, then alive. For the Elsa kind, the presence value comes from
        /// IraElsa instead of Presencia.
        /// </summary>
        static void PublicarEstado()
        {
            var estado = new EstadoMonstruo
            {
                Fase = !Activa ? FaseMonstruo.Humano
                    : _transformando ? FaseMonstruo.Transformando
                    : _esperandoReaparicion ? FaseMonstruo.Esperando
                    : FaseMonstruo.Vivo,
                Tipo = TipoActual,
                Serie = _serie,
                Furia = Furia.Nivel,
                Agotado = Furia.Agotado,
                Presencia = TipoActual == TipoMonstruo.Elsa ? IraElsa.Nivel : Presencia.Nivel,
                Retirada = Actual != null && Presencia.EnRetirada,
                UltimaPosicion = _ultimaPosicion,
            };
            var vivo = Actual;
            if (vivo != null && vivo)
            {
                // Sends ViewID 0 when the enemy has no PhotonView.
                estado.EnemigoViewId = vivo.PhotonView ? vivo.PhotonView.ViewID : 0;
                if (vivo.HasHealth)
                {
                    estado.Vida = vivo.Health.healthCurrent;
                    estado.VidaMaxima = vivo.Health.health;
                }
            }
            if (_esperandoReaparicion)
                estado.SegundosParaReaparecer = Mathf.Max(0f, _reaparecerEn - Time.time);
            // For example, 0.5 seconds into a 2-second transformation gives 0.25. The value is
            // clamped to the range 0 to 1.
            if (_transformando)
                estado.Progreso = Mathf.Clamp01((Time.time - _transformarDesde) / _transformarDuracion);
            // Las opciones viajan solo mientras el piloto elige; en el resto de fases se omite.
            if (_transformando || _esperandoReaparicion) estado.Opciones = Seleccion.Disponibilidad();
            Mensajes.EnviarEstado(estado);
        }

        /// <summary>Reenvía un ruido del nivel cuando el monstruo poseído es el cazador.</summary>
        public static void RuidoEnElNivel(Vector3 posicion, float radio)
        {
            // Only the host forwards the noise, and only while a living body of the Hunter kind is
            // possessed.
            if (Mensajes.SoyAutoridad && Actual != null && Actual && TipoActual == TipoMonstruo.Hunter)
                Mensajes.EnviarRuido(posicion, radio);
        }

        /// <summary>
        /// A remote pilot counts as present only while the current room still has a player with
        /// that actor number.
        /// </summary>
        static bool PilotoPresente() =>
            PilotoEsLocal
            || (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.GetPlayer(PilotoActor) != null);

        /// <summary>
        /// Looks up a remote pilot's avatar by Photon owner. It falls back to the local avatar when
        /// the pilot is local or no match is found.
        /// </summary>
        static PlayerAvatar AvatarDelPiloto()
        {
            if (!PilotoEsLocal && GameDirector.instance)
            {
                foreach (var avatar in GameDirector.instance.PlayerList)
                {
                    if (avatar && avatar.photonView && avatar.photonView.Owner != null
                        && avatar.photonView.Owner.ActorNumber == PilotoActor) return avatar;
                }
            }
            return PlayerAvatar.instance;
        }

        /// <summary>
        /// Removes the parent from the director's spawned list before destroying it. In multiplayer
        /// it is destroyed through Photon so every client loses it.
        /// </summary>
        static void Eliminar(EnemyParent padre)
        {
            if (!padre) return;
            EnemyDirector.instance.enemiesSpawned.Remove(padre);
            if (SemiFunc.IsMultiplayer()) PhotonNetwork.Destroy(padre.gameObject);
            else UnityEngine.Object.Destroy(padre.gameObject);
        }

        /// <summary>
        /// Returns the spawned enemy with the identifying component that is closest to the pilot's
        /// avatar, or null if there is none.
        /// </summary>
        static Enemy BuscarCercano(Type cerebro)
        {
            var origen = AvatarDelPiloto().transform.position;
            return EnemyDirector.instance.enemiesSpawned
                .Where(p => p && p.Spawned && p.Enemy && p.Enemy.GetComponent(cerebro))
                .Select(p => p.Enemy)
                .OrderBy(e => Vector3.Distance(e.transform.position, origen))
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns null when no setup contains the component or the spawn returns nothing.
        /// Otherwise it returns the first Enemy found in the spawned objects.
        /// </summary>
        static Enemy Crear(Type cerebro)
        {
            var setup = SetupDe(cerebro);
            if (setup == null) return null;

            var spawneados = Enemies.SpawnEnemy(setup, PuntoDeAparicion(), Quaternion.identity, false);
            return spawneados?.Select(p => p.GetComponentInChildren<Enemy>(true)).FirstOrDefault(e => e != null);
        }

        /// <summary>
        /// Returns the first registered setup whose spawn prefabs contain the given component type.
        /// </summary>
        static EnemySetup SetupDe(Type cerebro) => Enemies.AllEnemies.FirstOrDefault(s =>
            s != null && s.spawnObjects.Any(o => o != null && o.Prefab != null && o.Prefab.GetComponentInChildren(cerebro, true) != null));

        public static EnemySetup SetupDe(TipoMonstruo tipo) => SetupDe(Cerebros[tipo]);

        /// <summary>
        /// Spawns 2.5 units in front of the pilot unless CrearLejos is on. In that case it picks
        /// the path point that is farthest from every active player and from every truck point.
        /// </summary>
        static Vector3 PuntoDeAparicion()
        {
            var personaje = AvatarDelPiloto().transform;
            if (!Plugin.CrearLejos.Value) return personaje.position + personaje.forward * 2.5f;

            var humanos = new List<Vector3>();
            foreach (var avatar in GameDirector.instance.PlayerList)
                if (avatar && !avatar.isDisabled) humanos.Add(avatar.transform.position);
            // If no player is active, the pilot's own position is used as the only point to stay
            // away from.
            if (humanos.Count == 0) humanos.Add(personaje.position);

            // Los puntos del camión también cuentan como sitios de los que alejarse.
            foreach (var punto in LevelGenerator.Instance.LevelPathPoints)
                if (punto && (punto.Truck || (punto.Room && punto.Room.Truck))) humanos.Add(punto.transform.position);

            // Maximin choice: each non-truck point is scored by its distance to the nearest
            // avoided position, and the highest score wins. For example, a point whose nearest
            // player is 25 away beats one at 10.
            LevelPoint mejor = null;
            var mejorDistancia = -1f;
            foreach (var punto in LevelGenerator.Instance.LevelPathPoints)
            {
                if (!punto || punto.Truck || (punto.Room && punto.Room.Truck)) continue;
                var cercania = float.MaxValue;
                foreach (var humano in humanos)
                    cercania = Mathf.Min(cercania, Vector3.Distance(punto.transform.position, humano));
                if (cercania > mejorDistancia) { mejorDistancia = cercania; mejor = punto; }
            }
            // Falls back to 2.5 units ahead of the pilot when no usable path point exists.
            return mejor ? mejor.transform.position : personaje.position + personaje.forward * 2.5f;
        }
    }
}
