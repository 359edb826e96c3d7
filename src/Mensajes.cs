/*
 * Carries the monster mode's network traffic over seven named events. The pilot's movement input
 * and monster choice go to the master client. The master client sends state, daze and noise back
 * to the pilot's actor alone, and hits and the victory are relayed. Each sender first checks
 * whether the receiver is on this same machine and, if so, calls it directly instead of raising an
 * event. Senders throttle with unscaled-time deadlines kept in static fields, and every receiver
 * checks the sender and the exact payload shape before passing values on. Registrar must run
 * first, because until then the events are null and every network send is skipped.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using REPOLib.Modules;
using System;
using Photon.Realtime;

namespace JugadorMonstruo
{
    /// <summary>
    /// Canales de red del reparto:
    ///  ● Entrada — el piloto manda su intención de movimiento. El anfitrión es el autor: el piloto
    ///    en su PC hace de maniquí y recibe de vuelta su propio estado.
    ///  ● Eleccion — un jugador pide o cede el monstruo, de modo que esté reservado antes de
    ///    transformarse.
    ///  ● Estado / Mareo / Ruido — el anfitrión manda al piloto el estado de su monstruo.
    ///  ● Golpe — el golpe de un jugador cuenta para el mandato del anfitrión.
    ///  ● Victoria — el desenlace, para que lo vea toda la partida y no solo el piloto.
    /// </summary>
    internal static class Mensajes
    {
        /// <summary>
        /// A direction or aim change with unchanged buttons waits this long after the last send,
        /// while a change in Correr or Atacar bypasses it.
        /// </summary>
        private const float IntervaloEntrada = 0.04f; // 25 envíos/s máximo
        private const float IntervaloEstado = 0.10f;
        /// <summary>
        /// Noise sent closer together than this is dropped, not queued.
        /// </summary>
        private const float IntervaloRuido = 0.06666667f; // el del monstruo llega cada 0,0667 s

        private static NetworkedEvent _evEntrada, _evEleccion, _evEstado, _evMareo, _evRuido, _evGolpe, _evVictoria;
        private static float _siguienteGolpe;

        /// <summary>
        /// The last input sent, compared against each new one to decide whether the throttle
        /// applies.
        /// </summary>
        private static EntradaMonstruo _entradaEnviada;
        private static float _siguienteEntrada;

        private static EstadoMonstruo _estadoEnviado;
        private static float _siguienteEstado;
        /// <summary>
        /// The actor the last state went to; -1 before any send, so the first state for any pilot
        /// is never taken for a repeat.
        /// </summary>
        private static int _estadoEnviadoA = -1;
        private static float _siguienteRuido;

        /// <summary>
        /// Gates every authority-side branch below.
        /// </summary>
        public static bool SoyAutoridad => SemiFunc.IsMasterClientOrSingleplayer();

        public static void Registrar()
        {
            _evEntrada = new NetworkedEvent("PlayerMonster Entrada", AlRecibirEntrada);
            _evEleccion = new NetworkedEvent("PlayerMonster Eleccion", AlRecibirEleccion);
            _evEstado = new NetworkedEvent("PlayerMonster Estado", AlRecibirEstado);
            _evMareo = new NetworkedEvent("PlayerMonster Mareo", AlRecibirMareo);
            _evRuido = new NetworkedEvent("PlayerMonster Ruido", AlRecibirRuido);
            _evGolpe = new NetworkedEvent("PlayerMonster Golpe", AlRecibirGolpe);
            _evVictoria = new NetworkedEvent("PlayerMonster Victoria", AlRecibirVictoria);
        }

        // ---------- Piloto → autoridad ----------

        public static void EnviarEntrada(EntradaMonstruo entrada)
        {
            // On the authority there is nobody to send to: a local pilot's input goes straight to
            // Autoridad, and any other input from this machine is dropped.
            if (SoyAutoridad) { if (Autoridad.PilotoEsLocal) Autoridad.RecibirEntrada(entrada); return; }
            // Example: a send at t=1.00 sets the deadline to 1.04; a new direction at 1.02 with
            // the same buttons is dropped, but one that starts running is sent at once.
            if (entrada.Correr == _entradaEnviada.Correr && entrada.Atacar == _entradaEnviada.Atacar
                && Time.unscaledTime < _siguienteEntrada) return;
            _siguienteEntrada = Time.unscaledTime + IntervaloEntrada;
            _entradaEnviada = entrada;

            // Correr is bit 1 and Atacar bit 2, so running while attacking sends 3;
            // AlRecibirEntrada unpacks with the same masks.
            byte botones = (byte)((entrada.Correr ? 1 : 0) | (entrada.Atacar ? 2 : 0));
            // Only x and z of the direction travel, and the receiver rebuilds it with y = 0.
            _evEntrada?.RaiseEvent(
                new object[] { entrada.Direccion.x, entrada.Direccion.z, botones,
                               entrada.Mirada, entrada.PuntoMira },
                Raise(), SendOptions.SendUnreliable);
        }

        private static void AlRecibirEntrada(EventData evento)
        {
            // Only an authority with a remote pilot takes this path, since a local pilot's input
            // never crosses the network.
            if (!SoyAutoridad || Autoridad.PilotoEsLocal) return;
            if (evento.Sender != Autoridad.PilotoActor) return;   // solo se acepta la del piloto
            // The payload must be exactly the five-element array built by EnviarEntrada, with the
            // same types in the same order; anything else is ignored whole.
            if (evento.CustomData is not object[] d || d.Length != 5) return;
            if (d[0] is not float x || d[1] is not float z || d[2] is not byte botones
                || d[3] is not Vector3 mirada || d[4] is not Vector3 puntoMira) return;
            if (float.IsNaN(x) || float.IsNaN(z)) return;

            Vector3 dir = new(x, 0f, z);
            // Directions with a squared length of 0.01 or less count as standing still, and longer
            // ones are scaled to length 1. Example: (0.05, 0, 0.05) has 0.005 and becomes zero;
            // (3, 0, 4) becomes (0.6, 0, 0.8).
            dir = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector3.zero;
            // La mirada y el punto al que apunta el piloto: el anfitrión decide con ellos,
            // así el apuntado es el del piloto y no uno inventado.
            bool miradaValida = mirada.sqrMagnitude > 0.01f && !float.IsNaN(mirada.x + mirada.y + mirada.z);

            // An unusable look direction becomes Vector3.forward, and an aim point with a NaN or a
            // squared length that overflows to infinity becomes Vector3.zero.
            Autoridad.RecibirEntrada(new EntradaMonstruo
            {
                Direccion = dir,
                Correr = (botones & 1) != 0,
                Atacar = (botones & 2) != 0,
                Mirada = miradaValida ? mirada.normalized : Vector3.forward,
                PuntoMira = float.IsNaN(puntoMira.x + puntoMira.y + puntoMira.z) || float.IsInfinity(puntoMira.sqrMagnitude)
                    ? Vector3.zero : puntoMira
            });
        }

        // ---------- Elegir monstruo ----------

        /// <summary>null = dejarlo; un tipo = lo pide.</summary>
        public static void EnviarEleccion(TipoMonstruo? tipo)
        {
            // On the authority a choice only counts from a local pilot; everyone else sends it to
            // the master client.
            if (SoyAutoridad) { if (Autoridad.PilotoEsLocal) Autoridad.RecibirEleccion(tipo); return; }
            // The choice travels as an int, with -1 meaning give the monster up, reliably and
            // without throttling.
            _evEleccion?.RaiseEvent(tipo.HasValue ? (int)tipo.Value : -1, Raise(), SendOptions.SendReliable);
        }

        private static void AlRecibirEleccion(EventData evento)
        {
            if (!SoyAutoridad || Autoridad.PilotoEsLocal) return;
            // Only the current pilot's actor may choose; requests from others are ignored.
            if (evento.Sender != Autoridad.PilotoActor) return;
            if (evento.CustomData is not int n) return;
            // Any number that is not a defined TipoMonstruo, including -1, becomes null and is
            // handled as giving the monster up.
            TipoMonstruo? tipo = Enum.IsDefined(typeof(TipoMonstruo), n) ? (TipoMonstruo)n : null;
            Autoridad.RecibirEleccion(tipo);
        }

        // ---------- Autoridad → piloto ----------

        public static void EnviarEstado(EstadoMonstruo estado)
        {
            // A pilot on the host gets the state directly, bypassing the throttle.
            if (Autoridad.PilotoEsLocal) { Piloto.RecibirEstado(estado); return; }

            int dueño = Autoridad.PilotoActor;
            // A state is a repeat only when it goes to the same actor with the same Fase, Serie
            // and Tipo; changes in Vida, Furia, Progreso or the other fields alone do not make it
            // new.
            bool igual = dueño == _estadoEnviadoA && estado.Fase == _estadoEnviado.Fase
                         && estado.Serie == _estadoEnviado.Serie && estado.Tipo == _estadoEnviado.Tipo;
            // Example: identical states at 2.00 and 2.05 send only the first; if Fase changes at
            // 2.05 it goes out and the deadline moves to 2.15.
            if (igual && Time.unscaledTime < _siguienteEstado) return;
            _siguienteEstado = Time.unscaledTime + IntervaloEstado;
            _estadoEnviado = estado;
            _estadoEnviadoA = dueño;

            // Fourteen fields in a fixed order that AlRecibirEstado reads by index, so both sides
            // must change together. Enums go as bytes, and a null Opciones is sent as an empty
            // array that the receiver turns back into null.
            object[] datos =
            {
                (byte)estado.Fase, (byte)estado.Tipo, estado.Serie, estado.EnemigoViewId,
                estado.Furia, estado.Agotado, estado.Vida, estado.VidaMaxima,
                estado.SegundosParaReaparecer, estado.UltimaPosicion, estado.Progreso,
                estado.Opciones ?? Array.Empty<float>(), estado.Presencia, estado.Retirada
            };
            _evEstado?.RaiseEvent(datos, Solo(dueño), SendOptions.SendReliable);
        }

        private static void AlRecibirEstado(EventData evento)
        {
            if (SoyAutoridad) return;                 // el anfitrión no necesita su copia
            // Only the master client may set the pilot's state.
            if (!VieneDelAnfitrion(evento)) return;
            if (evento.CustomData is not object[] d || d.Length != 14) return;
            if (d[0] is not byte fase || d[1] is not byte tipo || d[2] is not int serie
                || d[3] is not int viewId || d[4] is not float furia || d[5] is not bool agotado
                || d[6] is not int vida || d[7] is not int vidaM || d[8] is not float reap
                || d[9] is not Vector3 ultima || d[10] is not float progreso || d[11] is not float[] opciones
                || d[12] is not float presencia || d[13] is not bool retirada) return;
            Piloto.RecibirEstado(new EstadoMonstruo
            {
                Fase = (FaseMonstruo)fase, Tipo = (TipoMonstruo)tipo, Serie = serie,
                EnemigoViewId = viewId, Furia = furia, Agotado = agotado,
                Vida = vida, VidaMaxima = vidaM, SegundosParaReaparecer = reap,
                UltimaPosicion = ultima, Progreso = progreso,
                Opciones = opciones.Length > 0 ? opciones : null,
                Presencia = presencia, Retirada = retirada
            });
        }

        public static void EnviarMareo(float segundos)
        {
            if (Autoridad.PilotoEsLocal) { Piloto.RecibirMareo(segundos); return; }
            // Sent reliably to the pilot's actor alone, without throttling.
            _evMareo?.RaiseEvent(segundos, Solo(Autoridad.PilotoActor), SendOptions.SendReliable);
        }

        private static void AlRecibirMareo(EventData evento)
        {
            if (SoyAutoridad || !VieneDelAnfitrion(evento)) return;
            if (evento.CustomData is not float s) return;
            // Whatever arrives is applied between 0 and 10 seconds: 25 becomes 10 and -3 becomes
            // 0.
            Piloto.RecibirMareo(Mathf.Clamp(s, 0f, 10f));
        }

        /// <summary>
        /// El ruido que oye el monstruo. Lo envía el anfitrión solo al piloto y le limita la
        /// ráfaga al mismo ritmo al que el monstruo lo oye en modo normal.
        /// </summary>
        public static void EnviarRuido(Vector3 posicion, float radio)
        {
            if (Autoridad.PilotoEsLocal) { Piloto.RecibirRuido(posicion, radio); return; }
            // Noise within 0.0667 s of the last send is dropped, not merged or delayed; the local
            // pilot path above is never throttled.
            if (Time.unscaledTime < _siguienteRuido) return;
            _siguienteRuido = Time.unscaledTime + IntervaloRuido;
            _evRuido?.RaiseEvent(new object[] { posicion, radio }, Solo(Autoridad.PilotoActor), SendOptions.SendUnreliable);
        }

        private static void AlRecibirRuido(EventData evento)
        {
            if (SoyAutoridad || !VieneDelAnfitrion(evento)) return;
            if (evento.CustomData is not object[] d || d.Length != 2) return;
            if (d[0] is not Vector3 posicion || d[1] is not float radio) return;
            Piloto.RecibirRuido(posicion, radio);
        }

        /// <summary>
        /// False when there is no master client, so every check using it then rejects the event.
        /// </summary>
        private static bool VieneDelAnfitrion(EventData evento)
            => PhotonNetwork.MasterClient != null && evento.Sender == PhotonNetwork.MasterClient.ActorNumber;

        // ---------- Golpes y desenlace ----------

        public static void EnviarGolpe()
        {
            // On the authority the hit is counted at once, without the cooldown.
            if (SoyAutoridad) { Furia.GolpeAcertado(); return; }
            // Remote hits go out at most once every 0.3 s, and any in between are dropped.
            if (Time.unscaledTime < _siguienteGolpe) return;
            _siguienteGolpe = Time.unscaledTime + 0.3f;
            // The byte carries no information; only the event and its sender matter.
            _evGolpe?.RaiseEvent((byte)1, Raise(), SendOptions.SendReliable);
        }

        private static void AlRecibirGolpe(EventData evento)
        {
            // Counted only on the authority while Autoridad.Actual is set, and hits reported by
            // the pilot's own actor are ignored.
            if (!SoyAutoridad || Autoridad.Actual == null || evento.Sender == Autoridad.PilotoActor) return;
            Furia.GolpeAcertado();
        }

        public static void EnviarVictoria(int actorDelMonstruo, string nombre)
        {
            // In single player this local call is all that happens.
            Final.Mostrar(actorDelMonstruo, nombre);   // el anfitrión se lo dice a los demás
            if (SemiFunc.IsMultiplayer())
                _evVictoria?.RaiseEvent(new object[] { actorDelMonstruo, nombre }, Others(), SendOptions.SendReliable);
        }

        private static void AlRecibirVictoria(EventData evento)
        {
            // Only the master client's announcement is shown, so one raised by any other client
            // does nothing on receivers.
            if (!VieneDelAnfitrion(evento)) return;
            if (evento.CustomData is not object[] d || d.Length != 2) return;
            if (d[0] is not int actor || d[1] is not string nombre) return;
            // Names longer than 32 characters are cut to their first 32.
            Final.Mostrar(actor, nombre.Length > 32 ? nombre[..32] : nombre);
        }

        // ---------- Dirección de los mensajes ----------

        private static RaiseEventOptions Raise() => NetworkingEvents.RaiseMasterClient;
        private static RaiseEventOptions Others() => NetworkingEvents.RaiseOthers;

        /// <summary>
        /// Builds new options on every call, addressed to that one actor number.
        /// </summary>
        private static RaiseEventOptions Solo(int actor) => new()
        {
            TargetActors = new[] { actor }
        };
    }
}
