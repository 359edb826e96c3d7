using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using REPOLib.Modules;

namespace JugadorMonstruo
{
    /// <summary>
    /// Aplica al jugador local el estado del monstruo que manda el anfitrión.
    /// </summary>
    internal static class Piloto
    {
        /// <summary>
        /// Last state pushed by the host, and every effect in Tick is derived from it. Passing a
        /// fresh EstadoMonstruo through RecibirEstado is how this class turns itself back into a
        /// robot.
        /// </summary>
        public static EstadoMonstruo Estado { get; private set; }

        /// <summary>True mientras la partida lo tiene transformado.</summary>
        public static bool Activo => Estado.Fase != FaseMonstruo.Humano;

        private static EntradaMonstruo _entrada;
        private static Enemy _enemigoRemoto;
        private static TipoMonstruo? _eleccionEnviada;
        private static bool _eleccionPendiente;
        private static float _mensajeFinalHasta;

        /// <summary>
        /// Vivo and Esperando both count as monster form, so the robot body stays hidden while
        /// waiting to respawn. Transformando is excluded, so the body vanishes only once the
        /// transformation completes.
        /// </summary>
        private static bool EsMonstruo(FaseMonstruo fase) =>
            fase == FaseMonstruo.Vivo || fase == FaseMonstruo.Esperando;

        /// <summary>El enemigo al que estoy pilotando (si existe todavía).</summary>
        public static Enemy Enemigo
        {
            get
            {
                // Only a live monster has an enemy. During Transformando or Esperando this yields
                // null even if the old view still exists.
                if (Estado.Fase != FaseMonstruo.Vivo)
                    return null;

                if (Mensajes.SoyAutoridad)
                {
                    Enemy e = Autoridad.Actual;
                    // The Unity bool check also rejects destroyed objects. A real null is returned
                    // so callers can test with == null.
                    return e != null && e ? e : null;
                }

                // En los clientes lo busco por su id de red.
                if (_enemigoRemoto == null || !_enemigoRemoto)
                {
                    // A view id of 0 means no enemy has been assigned yet, so no lookup is
                    // attempted.
                    if (Estado.EnemigoViewId != 0)
                    {
                        PhotonView vista = PhotonView.Find(Estado.EnemigoViewId);
                        // The result is cached. Find runs again only after the enemy is destroyed
                        // or a new Serie clears the cache.
                        _enemigoRemoto = vista ? vista.GetComponent<Enemy>() : null;
                    }
                }
                return _enemigoRemoto != null && _enemigoRemoto ? _enemigoRemoto : null;
            }
        }

        /// <summary>Recibe por red el estado de la partida.</summary>
        public static void RecibirEstado(EstadoMonstruo nuevo)
        {
            // The previous state is kept because every effect below fires on a change between the
            // old and new phase, not on the phase itself.
            EstadoMonstruo antes = Estado;
            Estado = nuevo;

            // Llegó el estado: el anfitrión sigue vivo y no hay que volver a robot.
            _ultimoEstadoEn = Time.unscaledTime;

            // La secuencia de fallo empieza desde cero con cada transformación.
            if (nuevo.Fase == FaseMonstruo.Transformando && antes.Fase != FaseMonstruo.Transformando)
                _pasoSecuencia = -1;

            // Transformación vista por el propio monstruo: su cuerpo robot desaparece.
            if (!EsMonstruo(antes.Fase) && EsMonstruo(nuevo.Fase) && Plugin.OcultarCuerpo.Value)
                CuerpoJugador.Ocultar();

            // Compared regardless of phase, so a new monster is detected even when the phase stays
            // the same.
            if (nuevo.Serie != antes.Serie)
            {
                // Empieza un monstruo nuevo: nada del anterior debe sobrevivir.
                _enemigoRemoto = null;
                // Cleared so Tick does not apply the previous monster's last input to the new one.
                _entrada = default;
                Camara.MostrarModelo();
                Sentidos.Ocultar();
                Olfato.Reiniciar();
            }

            if (antes.Fase == FaseMonstruo.Transformando && nuevo.Fase == FaseMonstruo.Vivo)
            {
                Sacudida(5f, 1f, 0.3f);
                // Tick keeps showing the role banner until this time, AvisoDeInicio seconds after
                // becoming Vivo.
                _mensajeFinalHasta = Time.time + AvisoDeInicio;
                SemiFunc.UIFocusText(Idioma.T("Impide que el equipo cumpla la cuota", "Stop the team from meeting the quota"), Color.red, Color.white, 8f);
            }

            if (antes.Fase == FaseMonstruo.Vivo && nuevo.Fase == FaseMonstruo.Esperando)
            {
                // Monstruo muerto: empieza la cuenta atrás y se ofrece la elección.
                Seleccion.Empezar(nuevo.Opciones);
                // Forces EnviarEleccion to send once even if the cursor matches the last choice
                // sent.
                _eleccionPendiente = true;
                Sacudida(4f, 0.8f, 0f);
            }

            // Only leaving a monster form restores the body. Going from Transformando to Humano
            // never hid it.
            if (EsMonstruo(antes.Fase) && nuevo.Fase == FaseMonstruo.Humano)
            {
                CuerpoJugador.Restaurar();
            }
        }

        private static readonly Color RojoOscuro = new Color(0.5f, 0f, 0f);
        private static int _pasoSecuencia = -1;

        /// <summary>
        /// A duracionImpacto of 0 skips the impact shake, as on death. Each singleton is checked
        /// before use.
        /// </summary>
        private static void Sacudida(float fuerza, float duracion, float duracionImpacto)
        {
            if (CameraGlitch.Instance) CameraGlitch.Instance.PlayLong();
            if (GameDirector.instance)
            {
                GameDirector.instance.CameraShake.Shake(fuerza, duracion);
                if (duracionImpacto > 0f)
                    GameDirector.instance.CameraImpact.Shake(fuerza, duracionImpacto);
            }
        }

        /// <summary>Mareo recibido por red.</summary>
        public static void RecibirMareo(float segundos)
        {
            Sentidos.Marear(segundos);
        }

        /// <summary>Ruido que puede rastrear un Cazador.</summary>
        public static void RecibirRuido(Vector3 posicion, float radio)
        {
            Sentidos.RegistrarRuido(posicion, radio);
        }

        // Segundos que dura el aviso de rol que aparece al transformarse.
        private const float AvisoDeInicio = 4f;
        private const int PasosDeFallo = 3;

        private static string MensajeDeFallo(int paso) =>
            paso switch
            {
                0 => Idioma.T("ERROR DE SISTEMA", "SYSTEM ERROR"),
                1 => Idioma.T("CIRCUITOS COMPROMETIDOS", "CIRCUITS COMPROMISED"),
                _ => Idioma.T("PERDIENDO EL CONTROL", "LOSING CONTROL"),
            };

        /// <summary>Mensaje local con el movimiento actual del jugador.</summary>
        public static void EnviarEntrada()
        {
            if (Estado.Fase == FaseMonstruo.Vivo)
            {
                // Read only while Vivo. In other phases _entrada keeps its last value until a new
                // Serie resets it.
                _entrada = EntradaMonstruo.LeerLocal(Enemigo);
                Mensajes.EnviarEntrada(_entrada);
            }
        }

        /// <summary>Mantiene los efectos del estado ya recibido.</summary>
        public static void Tick()
        {
            // Aviso al empezar, para que se entere quien no ha visto nada.
            if (Time.time < _mensajeFinalHasta)
                Aviso.Mostrar(Idioma.T("ERES EL MONSTRUO", "YOU ARE THE MONSTER"), 130f, Color.red);

            // Si el anfitrión deja de mandar el estado, vuelvo a ser robot.
            if (Activo && !Autoridad.Activa && Time.unscaledTime - _ultimoEstadoEn > TiempoSinEstado)
            {
                Plugin.Log.LogWarning("Piloto: hace 3 s que no llega el estado del anfitrión; vuelvo a ser robot.");
                // Goes through RecibirEstado so transition effects, such as restoring the body,
                // still run. Not applied while Autoridad.Activa.
                RecibirEstado(new EstadoMonstruo());
            }

            // Fuera de un nivel tampoco sigo transformado.
            if (Activo && !Autoridad.Activa && !SemiFunc.RunIsLevel())
            {
                RecibirEstado(new EstadoMonstruo());
            }

            // Applied every frame outside Vivo, not only on the transition.
            if (Estado.Fase != FaseMonstruo.Vivo)
            {
                Sentidos.Ocultar();
                Camara.MostrarModelo();
            }

            // Se anuncia por red el enemigo que piloto (o ninguno).
            RedMonstruo.AnunciarEnemigo(Enemigo);

            // This guard comes after the announce, so that no enemy is still announced outside a
            // level.
            if (!Activo || !SemiFunc.RunIsLevel()
                || !PlayerController.instance || !GameDirector.instance)
                return;

            // Durante la transformación solo se muestra la secuencia de fallo.
            if (Estado.Fase == FaseMonstruo.Transformando)
            {
                SecuenciaDeFallo(Estado.Progreso);
                return;
            }

            if (Plugin.OcultarCuerpo.Value)
                CuerpoJugador.Ocultar();

            // Renewed every frame for 0.1 s, so the robot controller stays frozen while piloting
            // and recovers within 0.1 s afterwards.
            PlayerController.instance.InputDisable(0.1f);
            CuerpoJugador.Tick();

            if (Estado.Fase == FaseMonstruo.Esperando)
            {
                if (Estado.SegundosParaReaparecer > 0f)
                    Aviso.Mostrar(
                        Idioma.T("REAPARECES EN ", "RESPAWNING IN ") + Mathf.CeilToInt(Estado.SegundosParaReaparecer),
                        90f, Color.red);

                // En espera se elige el monstruo y la cámara mira el sitio de la muerte.
                Seleccion.Mostrar(Estado.Opciones);
                EnviarEleccion();
                Camara.Mirar(Estado.UltimaPosicion + Vector3.up);
                return;
            }

            if (Estado.Retirada)
                Aviso.Mostrar(Idioma.T("RETIRADA", "RETREAT"), 70f, new Color(1f, 0.45f, 0.1f));

            Enemy enemigo = Enemigo;
            if (enemigo == null)
                return;

            EntradaMonstruo entrada = _entrada;
            // While Agotado, attack and run are dropped for the local senses and sight.
            if (Estado.Agotado) { entrada.Atacar = false; entrada.Correr = false; }

            Sentidos.Tick(Estado.Tipo, enemigo, entrada);
            Olfato.Tick(enemigo);

            // El Hunter y el Beamer llevan mira.
            if (Estado.Tipo == TipoMonstruo.Hunter || Estado.Tipo == TipoMonstruo.Beamer)
                Mira.Mostrar(entrada.Atacar);

            Camara.Seguir(enemigo);
        }

        private static void SecuenciaDeFallo(float progreso)
        {
            GameObject referencia = Plugin.Instancia.gameObject;
            if (PostProcessing.Instance)
            {
                // Mathf.Lerp clamps progreso to 0..1. The overrides are refreshed on every Tick of
                // the sequence.
                PostProcessing.Instance.VignetteOverride(RojoOscuro, Mathf.Lerp(0.15f, 0.6f, progreso), 1f, 3f, 1f, 0.2f, referencia, 999);
                PostProcessing.Instance.SaturationOverride(Mathf.Lerp(-10f, -70f, progreso), 3f, 1f, 0.2f, referencia, 999);
                PostProcessing.Instance.ContrastOverride(Mathf.Lerp(0f, 15f, progreso), 3f, 1f, 0.2f, referencia, 999);
            }

            // Maps progreso onto steps 0..2. For example, 0.4 × 3 = 1.2 → step 1, and 1.0 × 3 = 3
            // is clamped to 2.
            int paso = Mathf.Min((int)(progreso * PasosDeFallo), PasosDeFallo - 1);
            // Glitch and shake fire once per step. _pasoSecuencia is reset to -1 on each new
            // transformation, so step 0 plays too.
            if (paso != _pasoSecuencia)
            {
                _pasoSecuencia = paso;
                float fuerza = 1f + paso; // cada paso es un poco más brusco
                if (paso == 0) CameraGlitch.Instance.PlayTiny();
                else CameraGlitch.Instance.PlayShort();
                GameDirector.instance.CameraShake.Shake(fuerza, 0.6f);
                GameDirector.instance.CameraImpact.Shake(fuerza, 0.15f);
            }

            // Text size grows with the step: 80, 95, then 110.
            Aviso.Mostrar(MensajeDeFallo(paso), 80f + paso * 15f, Color.red);
        }

        // Si el anfitrión tarda más de esto en mandar el estado, vuelvo a robot
        // por mi cuenta.
        private const float TiempoSinEstado = 3f;
        private static float _ultimoEstadoEn;

        /// <summary>
        /// Sends the cursor when a choice is pending or the cursor changed. Otherwise it resends at
        /// most every 0.5 s, so an unchanged cursor goes out again 0.5 s after the last send.
        /// </summary>
        private static void EnviarEleccion()
        {
            TipoMonstruo? elegido = Seleccion.Cursor;
            if (!_eleccionPendiente && elegido == _eleccionEnviada && Time.unscaledTime < _siguienteEleccion)
                return;

            _eleccionPendiente = false;
            _eleccionEnviada = elegido;
            _siguienteEleccion = Time.unscaledTime + 0.5f;
            Mensajes.EnviarEleccion(elegido);
        }

        private static float _siguienteEleccion;
    }
}
