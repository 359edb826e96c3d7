/*
 * Runs one end-to-end test for each job of the plug-in, with the plug-in loaded as in the game.
 * The jobs covered are config saving and patching, the old-mod conflict, automatic transformation,
 * possession and movement, test keys, the camera, death and respawn, the form panel, the HUD,
 * rage, presence, the senses, the human side, the truck, valuables, win and loss, and language.
 * Most tests possess a monster through Mundo.Poseer and move time forward with Mundo.Correr. They
 * check logs, on-screen text or game state. MonstruoDeAna sets up the reverse case, where another
 * player pilots and the local client is human.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Ejemplo;
using ExitGames.Client.Photon;
using HarmonyLib;
using JugadorMonstruo;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Pruebas
{
    /// <summary>Una prueba corta por cada trabajo del plug-in, con el plug-in cargado como en el juego.</summary>
    public class Trabajos
    {
        /// <summary>
        /// The Animal's Update is a patched method; its Harmony owner list shows whether the
        /// plug-in's patches are in place.
        /// </summary>
        static readonly MethodBase UpdateDelAnimal = AccessTools.Method(typeof(EnemyAnimal), "Update");

        [Fact]
        public void Carga_guarda_la_config_registra_mensajes_y_parchea()
        {
            Mundo.Nuevo();
            Plugin.Probabilidad.Value = 40f;
            // Reads the .cfg again through a new ConfigFile. Bind returns the saved 40 instead of
            // its default of 100, which shows the value was written to disk.
            var archivo = new ConfigFile(Path.Combine(Mundo.Carpeta, Plugin.Guid + ".cfg"));
            Assert.Equal(40f, archivo.Bind("Mode", "Chance", 100f, "").Value);
            Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(UpdateDelAnimal).Owners);
            Assert.NotNull(typeof(Mensajes).GetField("_evEstado", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
        }

        [Fact]
        public void Con_el_mod_antiguo_se_desparchea_y_avisa()
        {
            Mundo.Nuevo();
            // Registers the older mod's GUID and resets the private once-only flag, so the plug-in
            // checks for the conflict again on the next frames.
            Chainloader.PluginInfos["autor.jugadormonstruo"] = new BepInEx.PluginInfo();
            typeof(Plugin).GetField("_conflictoComprobado", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Mundo.Cargado, false);
            try
            {
                Mundo.Correr(0.2f);
                Assert.True(Mundo.Dijo("CONFLICTO"));
                Assert.Empty(Harmony.GetPatchInfo(UpdateDelAnimal).Owners);
                Assert.Contains("DISABLED", Mundo.Pantalla("PlayerMonster Aviso"));
                // Within 0.2 s the warning says DISABLED; after 61 s more it is gone.
                Mundo.Correr(61f);
                Assert.DoesNotContain("DISABLED", Mundo.Pantalla("PlayerMonster Aviso"));
            }
            finally
            {
                // Nuevo does not run Awake again, so the patches removed by the conflict must be
                // reapplied here, or every later test would run unpatched.
                new Harmony(Plugin.Guid).PatchAll(typeof(Plugin).Assembly);
            }
        }

        [Fact]
        public void Modo_automatico_transforma_al_jugador_sorteado()
        {
            // The automatic mode stays on here, so the level start picks a pilot and begins a
            // transformation of 2 s.
            Mundo.Nuevo(("Mode.TransformationSeconds", 2f));
            Mundo.Correr(0.2f);
            Assert.True(Mundo.Dijo("en este nivel hay jugador-monstruo"));
            Assert.Equal(FaseMonstruo.Transformando, Piloto.Estado.Fase);
            // La forma que el piloto pide durante la transformación es la de su primera vida.
            Mensajes.EnviarEleccion(TipoMonstruo.Elsa);
            Mundo.Correr(3f);
            Assert.True(Autoridad.Actual);
            Assert.Equal(TipoMonstruo.Elsa, Autoridad.TipoActual);
            Assert.Equal(FaseMonstruo.Vivo, Piloto.Estado.Fase);
        }

        [Fact]
        public void Cada_tipo_se_posee_y_anda_con_la_entrada_del_piloto()
        {
            // Each type gets a fresh level, because possession and config are reset only by Nuevo.
            foreach (TipoMonstruo tipo in System.Enum.GetValues(typeof(TipoMonstruo)))
            {
                Mundo.Nuevo(("Mode.Enabled", false));
                var enemigo = Mundo.Poseer(tipo);
                Assert.Equal(tipo, Autoridad.TipoActual);
                SemiFunc.Movimiento = new Vector2(0f, 1f);
                Mundo.Correr(0.5f);
                SemiFunc.Movimiento = Vector2.zero;
                // Tick is exempt from the path check. Every other type must have a NavMesh route
                // after half a second of forward input.
                Assert.True(enemigo.NavMeshAgent.conRuta || tipo == TipoMonstruo.Tick, $"{tipo} no anda");
            }
        }

        [Fact]
        public void Las_teclas_de_prueba_solo_van_con_TestKeys()
        {
            Mundo.Nuevo(("Mode.Enabled", false));
            // With TestKeys off, F8 possesses nothing.
            Mundo.Pulsar(Key.F8);
            Assert.False(Autoridad.Activa);
            Plugin.TeclasDePrueba.Value = true;
            // One F9 press moves the test monster to Tumbler, and F8 then possesses that type.
            Mundo.Pulsar(Key.F9);
            Assert.Equal(TipoMonstruo.Tumbler, Plugin.MonstruoDePrueba.Value);
            Mundo.Pulsar(Key.F8);
            Assert.Equal(TipoMonstruo.Tumbler, Autoridad.TipoActual);
            Mundo.Pulsar(Key.F11);
            Assert.True(Mundo.Dijo("Sentidos: ruido de prueba"));
            // After F10, 8.5 s is enough for the death to be logged.
            Mundo.Pulsar(Key.F10);
            Mundo.Correr(8.5f);
            Assert.True(Mundo.Dijo("el monstruo ha muerto"));
        }

        [Fact]
        public void V_cambia_de_camara_y_la_tercera_persona_no_atraviesa_paredes()
        {
            Mundo.Nuevo(("Mode.Enabled", false));
            var enemigo = Mundo.Poseer(TipoMonstruo.Animal);
            Mundo.Correr(0.2f);
            var libre = CameraPosition.instance.posicionForzada;
            // In third person the camera sits more than 3 m from the point 0.6 m above the enemy.
            Assert.True(Vector3.Distance(libre, enemigo.transform.position + Vector3.up * 0.6f) > 3f, $"{libre} {enemigo.transform.position}");
            var pared = new GameObject("Pared");
            // A sphere is put 1.5 m behind that point, along the camera's back direction, so it
            // stands between the camera and the enemy.
            pared.transform.position = enemigo.transform.position + Vector3.up * 0.6f - Camera.main.transform.forward * 1.5f;
            pared.AddComponent<SphereCollider>();
            Mundo.Correr(0.2f);
            // The camera must be pulled in to under 1.5 m instead of staying behind the wall.
            Assert.True(Vector3.Distance(CameraPosition.instance.posicionForzada, enemigo.transform.position + Vector3.up * 0.6f) < 1.5f, $"{CameraPosition.instance.posicionForzada} {enemigo.transform.position}");
            Object.Destroy(pared);
            Mundo.Pulsar(Key.V);
            Assert.True(Plugin.PrimeraPersona.Value);
        }

        [Fact]
        public void Muere_reaparece_protegido_y_bloquea_el_tipo()
        {
            // Un enemigo del nivel tomado otra vez escala la vida de su prefab, no la ya escalada.
            Mundo.Nuevo(("Mode.Enabled", false), ("Testing.ReuseExistingEnemy", true));
            Mundo.Poseer(TipoMonstruo.Runner);
            // Pressing F8 again and then possessing the same enemy again must still give 50
            // health, not a value scaled twice.
            Mundo.Pulsar(Key.F8);
            Assert.Equal(50, Mundo.Poseer(TipoMonstruo.Runner).Health.health);
            Mundo.Nuevo(("Mode.Enabled", false), ("Balance.RespawnSeconds", 2f), ("Balance.MaxOrbs", 0));
            var enemigo = Mundo.Poseer(TipoMonstruo.Runner);
            Assert.Equal(50, enemigo.Health.health);
            // MaxOrbs at 0 stops the possessed enemy from dropping a valuable.
            Assert.False(enemigo.Health.spawnValuable);
            enemigo.Health.Hurt(5000, Vector3.forward);
            Mundo.Correr(8.5f);
            // Death locks Runner for 75 s. After the 2 s respawn the new form must be another
            // type.
            Assert.True(Mundo.Dijo("Runner bloqueado 75 s"));
            Assert.Equal(FaseMonstruo.Esperando, Piloto.Estado.Fase);
            Mundo.Correr(2.5f);
            var nuevo = Autoridad.Actual;
            Assert.True(nuevo);
            Assert.NotEqual(TipoMonstruo.Runner, Autoridad.TipoActual);
            nuevo.Health.Hurt(5000, Vector3.forward);
            // Damage of 5000 right after respawning does not kill, so the new body is protected
            // for a while.
            Assert.False(nuevo.Health.dead);
        }

        [Fact]
        public void Tras_morir_el_panel_deja_elegir_con_las_flechas()
        {
            Mundo.Nuevo(("Mode.Enabled", false), ("Balance.RespawnSeconds", 3f));
            Mundo.Poseer(TipoMonstruo.Runner).Health.Hurt(5000, Vector3.forward);
            Mundo.Correr(8.5f);
            Assert.Contains("CHOOSE YOUR FORM", Mundo.Pantalla("PlayerMonster Seleccion"));
            // The panel's preview image must have a texture assigned.
            Assert.NotNull(GameObject.Escena.First(g => g.name == "Vista").GetComponent<UnityEngine.UI.RawImage>().texture);
            Mundo.Pulsar(Key.RightArrow);
            Mundo.Correr(3f);
            Assert.True(Mundo.Dijo("el piloto pidió"));
            // "el piloto pidió al azar" is absent from the log, so the arrow press counted as an
            // explicit choice and not a random one.
            Assert.False(Mundo.Dijo("el piloto pidió al azar"));
        }

        [Fact]
        public void El_hud_muestra_vida_furia_presencia_y_la_ira_de_Elsa()
        {
            Mundo.Nuevo(("Mode.Enabled", false), ("Monster.SpawnFarAway", false));
            Escenario.AnadirJugador("Ana", new Vector3(0f, 0f, 4f), true);
            Mundo.Poseer(TipoMonstruo.Elsa);
            Mundo.Correr(0.2f);
            Assert.Contains("HP 50 / 50", Mundo.Pantalla("PlayerMonster HUD"));
            Assert.Contains("ANGER", Mundo.Pantalla("PlayerMonster HUD"));
            // Twelve cycles of pressing interact for 0.1 s and pausing for 1.2 s build up Elsa's
            // anger.
            for (int i = 0; i < 12; i++)
            {
                SemiFunc.Pulsadas.Add(InputKey.Interact);
                Mundo.Correr(0.1f);
                SemiFunc.Pulsadas.Remove(InputKey.Interact);
                Mundo.Correr(1.2f);
            }
            Assert.True(IraElsa.Nivel > 0f);
            // For Elsa, the Presencia field of the shared state carries the anger level.
            Assert.Equal(IraElsa.Nivel, Piloto.Estado.Presencia);
        }

        [Fact]
        public void La_furia_se_gasta_al_atacar_y_se_recarga()
        {
            Mundo.Nuevo(("Mode.Enabled", false));
            Mundo.Poseer(TipoMonstruo.Runner);
            SemiFunc.Pulsadas.Add(InputKey.Interact);
            // Holding interact for 3.2 s empties rage; 8 s later it is full again.
            Mundo.Correr(3.2f);
            SemiFunc.Pulsadas.Remove(InputKey.Interact);
            Assert.True(Furia.Agotado);
            Assert.False(Autoridad.Entrada.Atacar);
            Mundo.Correr(8f);
            Assert.Equal(1f, Furia.Nivel);
        }

        [Fact]
        public void La_presencia_obliga_a_retirarse_cerca_de_los_jugadores()
        {
            Mundo.Nuevo(("Mode.Enabled", false), ("Balance.PresenceSeconds", 2f), ("Monster.SpawnFarAway", false));
            Escenario.AnadirJugador("Ana", new Vector3(0f, 0f, 3f), true);
            var enemigo = Mundo.Poseer(TipoMonstruo.Animal);
            // With PresenceSeconds at 2 and Ana 3 m away, 2.5 s force a retreat. The enemy is told
            // to leave and the authority stops controlling it.
            Mundo.Correr(2.5f);
            Assert.True(Mundo.Dijo("retirada forzada"));
            Assert.True(Presencia.EnRetirada);
            Assert.True(enemigo.EnemyParent.forceLeave);
            Assert.False(Autoridad.Controla(enemigo));
        }

        [Fact]
        public void El_cazador_oye_el_ruido_del_nivel()
        {
            Mundo.Nuevo(("Mode.Enabled", false));
            var enemigo = Mundo.Poseer(TipoMonstruo.Hunter);
            // A noise 5 m ahead with a radius of 10 must show a ring and drop saturation to -100.
            EnemyDirector.instance.SetInvestigate(enemigo.transform.position + Vector3.forward * 5f, 10f);
            Mundo.Correr(0.2f);
            Assert.Contains(GameObject.Escena.Where(g => g.name == "Anillo"), g => g.activeInHierarchy);
            Assert.Equal(-100f, PostProcessing.Instance.saturacion);
        }

        [Fact]
        public void El_olfato_marca_al_jugador_mas_cercano()
        {
            Mundo.Nuevo(("Mode.Enabled", false), ("Balance.ScentSeconds", 1f));
            // Ana is placed far away, so the scent marker appears without her being nearby.
            Escenario.AnadirJugador("Ana", new Vector3(60f, 0f, 60f), true);
            Mundo.Poseer(TipoMonstruo.Animal);
            Mundo.Correr(1.5f);
            Assert.Contains(GameObject.Escena, g => g.name == "PlayerMonster Olfato" && g.activeInHierarchy);
        }

        [Fact]
        public void La_mira_sale_con_el_cazador_y_el_payaso()
        {
            foreach (var tipo in new[] { TipoMonstruo.Hunter, TipoMonstruo.Beamer })
            {
                Mundo.Nuevo(("Mode.Enabled", false));
                Mundo.Poseer(tipo);
                Mundo.Correr(0.2f);
                Assert.Contains(GameObject.Escena, g => g.name == "PlayerMonster Mira" && g.activeInHierarchy);
            }
            Mundo.Nuevo(("Mode.Enabled", false));
            Mundo.Poseer(TipoMonstruo.Animal);
            Mundo.Correr(0.2f);
            Assert.DoesNotContain(GameObject.Escena, g => g.name == "PlayerMonster Mira" && g.activeInHierarchy);
        }

        /// <summary>Ana lleva al monstruo: su copia del plug-in anuncia que es el monstruo y cuál es.</summary>
        static Enemy MonstruoDeAna(TipoMonstruo tipo)
        {
            var ana = Escenario.AnadirJugador("Ana", new Vector3(30f, 0f, 30f), true);
            Plugin.PilotoForzado.Value = ForzarPiloto.FirstClient;
            Plugin.MonstruoDePrueba.Value = tipo;
            Plugin.TeclasDePrueba.Value = true;
            Mundo.Pulsar(Key.F8);
            var enemigo = Autoridad.Actual;
            // These properties are what the local client reads to learn that Ana is the monster
            // and which enemy view she drives.
            ana.photonView.Owner.SetCustomProperties(new Hashtable { { "jm_monstruo", true }, { "jm_enemigo", enemigo.PhotonView.ViewID } });
            return enemigo;
        }

        [Fact]
        public void Los_humanos_cerca_del_monstruo_oyen_el_latido_y_ven_el_borde_rojo()
        {
            Mundo.Nuevo(("Mode.Enabled", false));
            var enemigo = MonstruoDeAna(TipoMonstruo.Animal);
            // The enemy is put 4 m from the local human; 1.5 s later a heartbeat clip has played
            // and the vignette is red.
            enemigo.transform.position = PlayerAvatar.instance.transform.position + Vector3.forward * 4f;
            Mundo.Correr(1.5f);
            Assert.NotNull(GameObject.Escena.SelectMany(g => g.GetComponents<AudioSource>()).First().ultimoClip);
            Assert.True(PostProcessing.Instance.vinetaColor.r > 0.5f && PostProcessing.Instance.vinetaIntensidad > 0f);
        }

        [Fact]
        public void El_camion_protege_hasta_que_se_acampa_demasiado()
        {
            Mundo.Nuevo(("Mode.Enabled", false), ("Humans.TruckSeconds", 1f));
            var enemigo = MonstruoDeAna(TipoMonstruo.Animal);
            // Passing the enemy's index in enemiesSpawned marks the damage as coming from the
            // monster.
            var indice = EnemyDirector.instance.enemiesSpawned.IndexOf(enemigo.EnemyParent);
            var salud = PlayerAvatar.instance.playerHealth;
            salud.Hurt(30, false, indice);
            // The first hit does nothing. After TruckSeconds of 1 s have passed, the same hit
            // takes 30 health.
            Assert.Equal(100, salud.health);
            Mundo.Correr(1.2f);
            salud.Hurt(30, false, indice);
            Assert.Equal(70, salud.health);
        }

        [Fact]
        public void Los_objetos_de_valor_cerca_del_monstruo_no_se_rompen()
        {
            Mundo.Nuevo(("Mode.Enabled", false));
            var enemigo = Mundo.Poseer(TipoMonstruo.Animal);
            var cerca = Escenario.CrearObjetoDeValor(enemigo.transform.position + Vector3.right);
            var lejos = Escenario.CrearObjetoDeValor(enemigo.transform.position + Vector3.right * 30f);
            Mundo.Correr(0.5f);
            // The valuable 1 m away is protected and the one 30 m away is not. None of the enemy's
            // hurt colliders keep physLogic.
            Assert.True(cerca.indestructibleHasta > Time.time);
            Assert.True(lejos.indestructibleHasta < Time.time);
            Assert.All(enemigo.EnemyParent.GetComponentsInChildren<HurtCollider>(true), h => Assert.False(h.physLogic));
        }

        [Fact]
        public void El_robot_del_piloto_se_oculta_y_la_voz_se_distorsiona()
        {
            Mundo.Nuevo(("Mode.Enabled", false));
            Escenario.AnadirJugador("Ana", new Vector3(5f, 0f, 5f), true);
            Mundo.Poseer(TipoMonstruo.Animal);
            Mundo.Correr(0.5f);
            // While piloting, the local avatar is inactive and disabled; releasing control brings
            // it back.
            Assert.False(PlayerAvatar.instance.gameObject.activeSelf);
            Assert.True(PlayerAvatar.instance.isDisabled);
            Autoridad.Soltar("prueba");
            Mundo.Correr(0.5f);
            Assert.True(PlayerAvatar.instance.gameObject.activeSelf);
        }

        [Fact]
        public void En_un_nivel_con_monstruo_el_director_no_crea_enemigos()
        {
            Mundo.Nuevo();
            // With the automatic mode on, the director spawns no enemies; with it off, it spawns
            // 3.
            Assert.Equal(0, EnemyDirector.instance.totalAmount);
            Mundo.Nuevo(("Mode.Enabled", false));
            Assert.Equal(3, EnemyDirector.instance.totalAmount);
        }

        [Fact]
        public void Sin_humanos_gana_el_monstruo_y_en_solitario_no_hay_derrota()
        {
            Mundo.Nuevo(("Mode.Enabled", false));
            var ana = Escenario.AnadirJugador("Ana", new Vector3(5f, 0f, 5f), true);
            Mundo.Poseer(TipoMonstruo.Animal);
            ana.playerHealth.Hurt(999, false);
            // Ana is killed and the pilot's own avatar counts as disabled, so no human is left.
            PlayerAvatar.instance.isDisabled = true;
            Mundo.Correr(5.5f);
            Assert.True(Mundo.Dijo("no queda ningún humano vivo"));
            Assert.True(Mundo.Dijo("gana el monstruo"));
            Mundo.Correr(1f);
            Assert.Contains("WIN", Mundo.Pantalla("PlayerMonster Aviso"));

            // When playing alone, the all-players-dead check is turned off, so the monster's own
            // avatar cannot end the run.
            Mundo.Nuevo(("Mode.Enabled", false));
            Mundo.Poseer(TipoMonstruo.Animal);
            Mundo.Correr(0.2f);
            Assert.True(RunManager.instance.allPlayersDeadCheckDisabled);
        }

        [Fact]
        public void El_idioma_sale_de_la_config_o_del_sistema()
        {
            Mundo.Nuevo(("General.Language", IdiomaMod.Spanish));
            Assert.Equal("sí", Idioma.T("sí", "yes"));
            Mundo.Nuevo(("General.Language", IdiomaMod.English));
            // The system language is set after Nuevo, because Nuevo resets it to English. An
            // explicit English setting wins over a Spanish system, and the default setting follows
            // the system.
            Application.systemLanguage = SystemLanguage.Spanish;
            Assert.Equal("yes", Idioma.T("sí", "yes"));
            Mundo.Nuevo();
            Application.systemLanguage = SystemLanguage.Spanish;
            Assert.Equal("sí", Idioma.T("sí", "yes"));
        }
    }
}
