using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace JugadorMonstruo;

// Quién lleva el monstruo en cada nivel. El masterclient publica el
// reparto como custom properties de la sala. Solo cuentan los jugadores
// que anuncian la misma versión del mod.
internal static class Rotacion
{
    private const string ClaveVersion = "jm_version";
    private const string ClavePiloto = "jm_piloto";
    private const string ClaveRondas = "jm_rondas";

    private static int _piloto = -1;
    private static int _rondas;
    private static float _siguienteAnuncio;

    // Cada dos segundos el jugador local publica su versión si aún no la
    // tiene anunciada.
    public static void Tick()
    {
        // Unscaled time keeps the announcement going when the time scale is zero.
        if (Time.unscaledTime < _siguienteAnuncio) return;
        if (!PhotonNetwork.InRoom || PhotonNetwork.LocalPlayer == null) return;
        // The next check is only scheduled inside a room; outside one, every call checks again.
        _siguienteAnuncio = Time.unscaledTime + 2f;

        if (!TieneNuestraVersion(PhotonNetwork.LocalPlayer))
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable
            {
                { ClaveVersion, Plugin.Version }
            });
    }

    private static bool TieneNuestraVersion(Player jugador)
    {
        return jugador.CustomProperties.TryGetValue(ClaveVersion, out var v)
            && v is string s && s == Plugin.Version;
    }

    // Ordenados por ActorNumber.
    private static List<Player> Candidatos()
    {
        return PhotonNetwork.PlayerList
            .Where(j => j.IsLocal || TieneNuestraVersion(j))
            .OrderBy(j => j.ActorNumber)
            .ToList();
    }

    // El actor que lleva el monstruo en este nivel. Si la configuración
    // no fuerza uno, se mantiene el piloto durante las rondas configuradas
    // y después se sortea otro.
    public static int PilotoParaEsteNivel()
    {
        if (!SemiFunc.IsMultiplayer() || PhotonNetwork.LocalPlayer == null)
            return 0;

        var candidatos = Candidatos();
        int local = PhotonNetwork.LocalPlayer.ActorNumber;

        switch (Plugin.PilotoForzado.Value)
        {
            case ForzarPiloto.Host:
                return local;
            case ForzarPiloto.FirstClient:
                return candidatos.FirstOrDefault(j => !j.IsLocal)
                    ?.ActorNumber ?? local;
        }

        int rondas = Plugin.RondasPorMonstruo.Value;
        // Quien llevaba el monstruo puede haberse marchado: entonces se
        // sortea otro y el contador vuelve a empezar.
        bool pilotoDentro = candidatos.Any(j => j.ActorNumber == _piloto);
        // A value of 0 or less never rotates by count. With 3, a pilot keeps the monster for three
        // levels: the count goes 1, 2, 3, and on the fourth call a new draw resets it and counts
        // it as 1.
        bool tocaCambio = rondas > 0 && _rondas >= rondas;

        if ((_piloto < 0 || !pilotoDentro) || tocaCambio)
        {
            // El piloto no repite mientras haya otro candidato; si solo
            // hay un jugador con el mod, repite.
            var opciones = candidatos.Where(j => j.ActorNumber != _piloto)
                .ToList();
            if (opciones.Count == 0) opciones = candidatos;
            var nuevo = opciones[Random.Range(0, opciones.Count)];
            _piloto = nuevo.ActorNumber;
            _rondas = 0;
            Plugin.Log.LogInfo(
                $"Rotación: sorteo entre {opciones.Count} de "
                + $"{PhotonNetwork.PlayerList.Length} jugadores -> " +
                $"'{nuevo.NickName}' (actor {_piloto}).");
        }

        // The count includes the level just assigned.
        _rondas++;
        Plugin.Log.LogInfo(
            $"Rotación: ronda {_rondas} de "
            + $"{(rondas > 0 ? rondas.ToString() : "infinitas")} " +
            $"del actor {_piloto}.");

        // Only takes effect on the master client.
        Publicar();
        return _piloto;
    }

    // Olvida el piloto y las rondas contadas.
    public static void Reiniciar(string motivo)
    {
        // Already clear: skips the log line and the republish.
        if (_piloto < 0 && _rondas == 0) return;
        _piloto = -1;
        _rondas = 0;
        Plugin.Log.LogInfo($"Rotación: reiniciada ({motivo}).");
        Publicar();
    }

    // Custom properties de la sala: llegan también al que entra después.
    private static void Publicar()
    {
        if (!SemiFunc.IsMultiplayer() || !PhotonNetwork.InRoom
            || !PhotonNetwork.IsMasterClient) return;
        PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable
        {
            { ClavePiloto, _piloto },
            { ClaveRondas, _rondas }
        });
    }
}
