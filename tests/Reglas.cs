/*
 * Checks the individual rules of the plug-in: rage spending and recharge, presence build-up, the
 * respawn floor, per-type lockouts, network state and input messages, setting clamps and pilot
 * rotation. Each test starts from Mundo.Nuevo with chosen overrides. The rage tests call Furia
 * directly through Filtrar, which moves the clock forward and then lets Furia decide whether an
 * attack input survives. The other tests run whole frames.
 */
using System.Reflection;
using Ejemplo;
using ExitGames.Client.Photon;
using JugadorMonstruo;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Pruebas
{
    /// <summary>Las reglas en que se apoyan los trabajos: furia, presencia, reaparición, bloqueos, red y ajustes.</summary>
    public class Reglas
    {
        /// <summary>
        /// Sets both attack and run from the same flag, so one call shows whether rage blocks the
        /// attack, the run, or both. The default of 1/30 s is one frame.
        /// </summary>
        static EntradaMonstruo Filtrar(TipoMonstruo tipo, bool atacar, float segundos = 1f / 30f)
        {
            var entrada = new EntradaMonstruo { Atacar = atacar, Correr = atacar };
            Time.Avanzar(segundos);
            Furia.Filtrar(ref entrada, tipo);
            return entrada;
        }

        [Fact]
        public void Furia_gastar_solo_baja_y_los_tipos_por_secuencia_recargan_tras_acabar()
        {
            Mundo.Nuevo();
            Furia.Reiniciar();
            // Gastar(0.9f) after Gastar(0.5f) leaves the level at 0.5, so a higher value never
            // raises it.
            Furia.Gastar(0.5f);
            Furia.Gastar(0.9f);
            Assert.Equal(0.5f, Furia.Nivel);
            // A sequence type such as Bowtie does not recharge while its sequence is running:
            // three seconds pass and the level stays at 0.5.
            Filtrar(TipoMonstruo.Bowtie, false, 3f);
            Assert.Equal(0.5f, Furia.Nivel);
            Furia.FinDeSecuencia();
            Assert.False(Furia.PuedeAtacar);
            // After FinDeSecuencia, attacking stays blocked after 3 s and is allowed after 6 s in
            // total.
            Filtrar(TipoMonstruo.Bowtie, false, 3f);
            Assert.Equal(0.5f, Furia.Nivel, 3);
            Filtrar(TipoMonstruo.Bowtie, false, 3f);
            Assert.True(Furia.PuedeAtacar);
        }

        [Fact]
        public void Furia_continua_se_agota_bloquea_y_pausa_tras_un_golpe()
        {
            Mundo.Nuevo();
            Furia.Reiniciar();
            // Runner spends rage continuously: 1.5 s of attacking is allowed, but 1.6 s more runs
            // it dry. Once exhausted, running is blocked too.
            Assert.True(Filtrar(TipoMonstruo.Runner, true, 1.5f).Atacar);
            Assert.False(Filtrar(TipoMonstruo.Runner, true, 1.6f).Atacar);
            Assert.True(Furia.Agotado);
            Assert.False(Filtrar(TipoMonstruo.Runner, true, 1f).Correr);
            Furia.Reiniciar();
            // A landed hit pauses attacking for at least the next frame, even with full rage.
            Furia.GolpeAcertado();
            Assert.False(Filtrar(TipoMonstruo.Runner, true).Atacar);
            Plugin.UsarFuria.Value = false;
            // With UsarFuria off, Gastar(0f) leaves the level at 1 and attacks pass.
            Furia.Gastar(0f);
            Assert.True(Filtrar(TipoMonstruo.Runner, true).Atacar);
            Assert.Equal(1f, Furia.Nivel);
        }

        [Fact]
        public void Presencia_sube_cerca_de_humanos_y_baja_al_doble_de_ritmo_lejos()
        {
            Mundo.Nuevo(("Mode.Enabled", false), ("Balance.PresenceSeconds", 4f), ("Monster.SpawnFarAway", false));
            var ana = Escenario.AnadirJugador("Ana", new Vector3(0f, 0f, 3f), true);
            // With PresenceSeconds at 4, two seconds next to Ana fill about half the bar.
            Mundo.Poseer(TipoMonstruo.Animal);
            Mundo.Correr(2f);
            var alto = Presencia.Nivel;
            Assert.InRange(alto, 0.4f, 0.55f);
            ana.transform.position = new Vector3(50f, 0f, 50f);
            // Both room lists are emptied as well as moving Ana away, so no shared room keeps her
            // counted as near.
            ana.RoomVolumeCheck.CurrentRooms.Clear();
            PlayerAvatar.instance.RoomVolumeCheck.CurrentRooms.Clear();
            Mundo.Correr(1f);
            // One second away must drop the level by at least 0.3. At double the rise rate, one
            // second takes off about 0.5.
            Assert.InRange(Presencia.Nivel, 0f, alto - 0.3f);
            Assert.False(Presencia.EnRetirada);
        }

        [Fact]
        public void Reaparece_al_menos_un_segundo_despues()
        {
            Mundo.Nuevo(("Mode.Enabled", false), ("Balance.RespawnSeconds", 0f));
            Mundo.Poseer(TipoMonstruo.Animal).Health.Hurt(5000, Vector3.forward);
            // The monster is waiting by 8.1 s. With RespawnSeconds at 0 it is still waiting 0.8 s
            // later, and it is alive 1.3 s later, which shows a floor of about one second.
            Mundo.Correr(8.1f);
            Assert.Equal(FaseMonstruo.Esperando, Piloto.Estado.Fase);
            Mundo.Correr(0.8f);
            Assert.Equal(FaseMonstruo.Esperando, Piloto.Estado.Fase);
            Mundo.Correr(0.5f);
            Assert.Equal(FaseMonstruo.Vivo, Piloto.Estado.Fase);
        }

        [Fact]
        public void Cada_dificultad_bloquea_su_tiempo_y_el_sorteo_evita_lo_bloqueado()
        {
            Mundo.Nuevo(("Mode.Enabled", false));
            Seleccion.Bloquear(TipoMonstruo.Animal);
            Seleccion.Bloquear(TipoMonstruo.Runner);
            Seleccion.Bloquear(TipoMonstruo.Hunter);
            var libre = Seleccion.Disponibilidad();
            // Disponibilidad gives the seconds left on each lock: 30, 75 and 150 for the three
            // blocked types, and 0 for a type that is not blocked.
            Assert.Equal(30f, libre[(int)TipoMonstruo.Animal], 1);
            Assert.Equal(75f, libre[(int)TipoMonstruo.Runner], 1);
            Assert.Equal(150f, libre[(int)TipoMonstruo.Hunter], 1);
            Assert.Equal(0f, libre[(int)TipoMonstruo.Tick]);
            // Resolver is called twenty times because the draw is random; a blocked request must
            // never come back as Runner.
            for (int i = 0; i < 20; i++)
                Assert.NotEqual(TipoMonstruo.Runner, Seleccion.Resolver(TipoMonstruo.Runner));
            RunManager.instance.levelsCompleted = 0;
            EnemyDirector.instance.amountCurve3Value = 0;
            EnemyDirector.instance.amountCurve2Value = 0;
            Mundo.Nuevo(("Mode.Enabled", false));
            Assert.Equal(-1f, Seleccion.Disponibilidad()[(int)TipoMonstruo.Hunter]);
            EnemyDirector.instance.amountCurve3Value = EnemyDirector.instance.amountCurve2Value = 1;
        }

        [Fact]
        public void El_estado_viaja_en_bytes_al_piloto_remoto_y_su_entrada_vuelve()
        {
            // FirstClient makes Ana the pilot while the host holds the enemy, so the pilot is
            // remote.
            Mundo.Nuevo(("Mode.Enabled", false), ("Testing.ForcePilot", ForzarPiloto.FirstClient));
            var anfitrion = PhotonNetwork.LocalPlayer;
            var ana = Escenario.AnadirJugador("Ana", new Vector3(30f, 0f, 30f), true).photonView.Owner;
            PhotonNetwork.MasterClient = anfitrion;
            Mundo.Poseer(TipoMonstruo.Elsa);
            Assert.False(Autoridad.PilotoEsLocal);
            try
            {
                // LocalPlayer is switched to Ana so the queued events are delivered as on her
                // client. The finally block gives the host back even if an assert fails.
                PhotonNetwork.LocalPlayer = ana;
                NetworkedEvent.Entregar();
                Assert.Equal(FaseMonstruo.Vivo, Piloto.Estado.Fase);
                Assert.Equal(TipoMonstruo.Elsa, Piloto.Estado.Tipo);
                Assert.Equal(Autoridad.Actual.PhotonView.ViewID, Piloto.Estado.EnemigoViewId);
                Mensajes.EnviarEntrada(new EntradaMonstruo { Direccion = Vector3.forward, Atacar = true, Mirada = Vector3.forward });
            }
            finally
            {
                PhotonNetwork.LocalPlayer = anfitrion;
            }
            // One frame on the host is enough for Ana's input to reach Autoridad.Entrada.
            Escenario.Cuadro(1f / 30f);
            Assert.True(Autoridad.Entrada.Atacar);
            Assert.Equal(Vector3.forward, Autoridad.Entrada.Direccion);
            // Feeds a default state in, so pilot state from this test does not carry into the next
            // one.
            Piloto.RecibirEstado(default);
        }

        [Fact]
        public void La_autoridad_descarta_entradas_de_otros_o_con_NaN()
        {
            Mundo.Nuevo(("Mode.Enabled", false), ("Testing.ForcePilot", ForzarPiloto.FirstClient));
            var ana = Escenario.AnadirJugador("Ana", new Vector3(30f, 0f, 30f), true).photonView.Owner;
            Mundo.Poseer(TipoMonstruo.Animal);
            var recibir = typeof(Mensajes).GetMethod("AlRecibirEntrada", BindingFlags.Static | BindingFlags.NonPublic);
            // The payload holds five items: direction x and z, a byte, then two vectors. Sender is
            // the actor number that the handler compares with the pilot.
            void Llega(int de, float x, float z) => recibir.Invoke(null, new object[] { new EventData
                { Sender = de, CustomData = new object[] { x, z, (byte)2, Vector3.forward, Vector3.zero } } });
            // The first event comes from actor 1, the host, who is not the pilot. The second comes
            // from Ana but carries NaN. Both are dropped, so attack stays false.
            Llega(1, 1f, 0f);
            Llega(ana.ActorNumber, float.NaN, 0f);
            Escenario.Cuadro(1f / 30f);
            Assert.False(Autoridad.Entrada.Atacar);
            // A valid event is accepted, but a direction of 0.05 on each axis comes out as zero.
            Llega(ana.ActorNumber, 0.05f, 0.05f);
            Escenario.Cuadro(1f / 30f);
            Assert.True(Autoridad.Entrada.Atacar);
            Assert.Equal(Vector3.zero, Autoridad.Entrada.Direccion);
        }

        [Fact]
        public void Los_ajustes_con_rango_se_recortan()
        {
            Mundo.Nuevo();
            // Out-of-range values are clamped on assignment: 500 becomes 100 and -3 becomes 0.
            Plugin.Probabilidad.Value = 500f;
            Assert.Equal(100f, Plugin.Probabilidad.Value);
            Plugin.RondasPorMonstruo.Value = -3;
            Assert.Equal(0, Plugin.RondasPorMonstruo.Value);
        }

        [Fact]
        public void Las_rondas_mantienen_al_piloto_y_una_partida_nueva_reinicia()
        {
            // With two rounds per monster, a second call in the same run keeps the same pilot.
            Mundo.Nuevo(("Mode.RoundsPerMonster", 2));
            Escenario.AnadirJugador("Ana", new Vector3(30f, 0f, 30f), true);
            var primero = Rotacion.PilotoParaEsteNivel();
            Assert.Equal(primero, Rotacion.PilotoParaEsteNivel());
            // ResetProgress counts as a new run and restarts the rotation. The forced Host setting
            // then picks the local actor.
            RunManager.instance.ResetProgress();
            Assert.True(Mundo.Dijo("Rotación: reiniciada (partida nueva)"));
            Plugin.PilotoForzado.Value = ForzarPiloto.Host;
            Assert.Equal(PhotonNetwork.LocalPlayer.ActorNumber, Rotacion.PilotoParaEsteNivel());
        }
    }
}
