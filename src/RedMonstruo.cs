using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace JugadorMonstruo;

// El monstruo humano viaja en el estado del jugador de Photon:
// jm_monstruo indica si el jugador lleva el monstruo y jm_enemigo el id
// de vista del enemigo que controla.
internal static class RedMonstruo
{
    private const string ClaveMonstruo = "jm_monstruo";
    private const string ClaveEnemigo = "jm_enemigo";

    private static readonly HashSet<PlayerAvatar> Ocultados = new();
    private static float _siguienteRevision;
    /// <summary>
    /// -1 differs from every id including 0, so the first call always publishes.
    /// </summary>
    private static int _enemigoAnunciado = -1;

    public static void Anunciar(bool soyMonstruo)
    {
        if (SemiFunc.IsMultiplayer() && PhotonNetwork.LocalPlayer != null)
        {
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable
            {
                { ClaveMonstruo, soyMonstruo }
            });
        }
    }

    public static void AnunciarEnemigo(Enemy enemigo)
    {
        if (!SemiFunc.IsMultiplayer()
            || PhotonNetwork.LocalPlayer == null)
            return;
        // 0 means no enemy, and EnemigoDe reads it as none. Both checks are needed: a null
        // reference and a destroyed Unity object.
        int id = enemigo != null && enemigo && enemigo.PhotonView
            ? enemigo.PhotonView.ViewID
            : 0;
        // Publishes only on change, so the property is not resent on every call.
        if (id == _enemigoAnunciado) return;
        _enemigoAnunciado = id;
        PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable
        {
            { ClaveEnemigo, id }
        });
    }

    // El monstruo del nivel: el primero anunciado por un jugador de la
    // red o, sin red, el actual. Solo cuenta si su EnemyParent ha aparecido.
    public static Enemy MonstruoEnElNivel()
    {
        Enemy encontrado = null;
        if (!SemiFunc.IsMultiplayer())
        {
            encontrado = Autoridad.Actual;
        }
        else
        {
            // PlayerList order decides: the first monster player whose enemy resolves wins.
            foreach (var jugador in PhotonNetwork.PlayerList)
            {
                if (!EsMonstruo(jugador)) continue;
                encontrado = EnemigoDe(jugador);
                if (encontrado != null) break;
            }
        }
        // Rejects both a null reference and a destroyed Unity object.
        if (encontrado == null || !encontrado || !encontrado.EnemyParent
            || !encontrado.EnemyParent.Spawned)
            return null;
        return encontrado;
    }

    public static bool EsMonstruo(Player jugador)
    {
        // Only a boolean true counts; a missing key or any other type reads as not monster.
        return jugador != null
            && jugador.CustomProperties
                .TryGetValue(ClaveMonstruo, out var valor)
            && valor is bool b && b;
    }

    private static Enemy EnemigoDe(Player jugador)
    {
        if (jugador == null
            || !jugador.CustomProperties.TryGetValue(ClaveEnemigo, out var v)
            || !(v is int id) || id == 0)
            return null;
        var vista = PhotonView.Find(id);
        return vista ? vista.GetComponent<Enemy>() : null;
    }

    // Los avatares de los jugadores que llevan el monstruo se ocultan
    // para los demás y vuelven a mostrarse cuando dejan de llevarlo.
    public static void Tick()
    {
        if (!SemiFunc.IsMultiplayer()
            || !GameDirector.instance)
        {
            // Without a network, destroyed avatars are only pruned; hidden ones are not shown
            // again here.
            Ocultados.RemoveWhere(avatar => !avatar);
            return;
        }

        // Runs on every call, before the throttle, because the overrides last only 0.2 s.
        Voces();

        if (Time.time < _siguienteRevision) return;
        _siguienteRevision = Time.time + 0.5f;

        Ocultados.RemoveWhere(avatar => !avatar);
        foreach (var avatar in GameDirector.instance.PlayerList)
        {
            // The local avatar is never hidden.
            if (!avatar || avatar.isLocal || !avatar.photonView)
                continue;
            bool monstruo = EsMonstruo(avatar.photonView.Owner);

            if (monstruo && !Ocultados.Contains(avatar))
            {
                avatar.playerAvatarVisuals.gameObject.SetActive(false);
                avatar.gameObject.SetActive(false);
                Ocultados.Add(avatar);
            }
            else if (!monstruo && Ocultados.Contains(avatar))
            {
                // Reactivates in the reverse order of hiding: the object first, then its visuals.
                avatar.gameObject.SetActive(true);
                avatar.playerAvatarVisuals.gameObject.SetActive(true);
                Ocultados.Remove(avatar);
            }
        }
    }

    // La voz de cada jugador que lleva el monstruo se coloca en el
    // enemigo que controla, distorsionada y con otro tono. Los ajustes
    // son breves, así que se renuevan en cada llamada.
    private static void Voces()
    {
        if (!Plugin.VozCorrupta.Value) return;
        foreach (var avatar in GameDirector.instance.PlayerList)
        {
            if (!avatar || !avatar.photonView || !avatar.voiceChat)
                continue;
            if (!EsMonstruo(avatar.photonView.Owner))
                continue;

            var enemigo = EnemigoDe(avatar.photonView.Owner);
            if (enemigo == null || !enemigo.EnemyParent
                || !enemigo.EnemyParent.Spawned)
                continue;

            Vector3 punto = enemigo.CenterTransform
                ? enemigo.CenterTransform.position
                : enemigo.transform.position + Vector3.up;
            avatar.voiceChat.OverridePosition(punto, 0.2f);
            avatar.voiceChat.OverrideVoiceDistortion(0.2f);
            avatar.voiceChat.OverridePitch(Plugin.VozTono.Value,
                0.5f, 0.5f, 0.2f, 0.1f, 8f);
        }
    }
}
