// Stand-in for Photon (PUN and Realtime): one process plays every peer. Players, the room, its
// custom properties and views are kept here; the host says who the local player is.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Through this inherited Dictionary indexer, a key that is not present throws
    /// KeyNotFoundException, unlike Photon's Hashtable, whose indexer gives null.
    /// </summary>
    public class Hashtable : Dictionary<object, object> { }

    public struct SendOptions
    {
        public bool Reliability;
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };
    }

    public class EventData
    {
        public byte Code;
        public int Sender;
        public object CustomData;
    }
}

namespace Photon.Realtime
{
    using ExitGames.Client.Photon;

    public enum ReceiverGroup { Others, All, MasterClient }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }

    public class Player
    {
        public int ActorNumber;
        public string NickName = "";
        public Hashtable CustomProperties { get; } = new Hashtable();
        public bool IsLocal => Pun.PhotonNetwork.LocalPlayer == this;
        public bool IsMasterClient => Pun.PhotonNetwork.MasterClient == this;
        public Player(int actor, string nombre) { ActorNumber = actor; NickName = nombre; }

        public bool SetCustomProperties(Hashtable cambios)
        {
            foreach (var par in cambios) CustomProperties[par.Key] = par.Value;
            return true;
        }
    }

    public class Room
    {
        public readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();
        public Hashtable CustomProperties { get; } = new Hashtable();
        public Player GetPlayer(int actor, bool buscarMaestro = false) => Players.TryGetValue(actor, out var j) ? j : null;

        public bool SetCustomProperties(Hashtable cambios)
        {
            foreach (var par in cambios) CustomProperties[par.Key] = par.Value;
            return true;
        }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient }

    public static class PhotonNetwork
    {
        /// <summary>Null fuera de una sala (un jugador).</summary>
        public static Room CurrentRoom;
        public static Player LocalPlayer = new Player(1, "Jugador");
        static Player _maestro;

        public static bool InRoom => CurrentRoom != null;
        public static Player MasterClient { get => _maestro ?? LocalPlayer; set => _maestro = value; }
        public static bool IsMasterClient => MasterClient == LocalPlayer;
        public static Player[] PlayerList => InRoom ? CurrentRoom.Players.Values.OrderBy(j => j.ActorNumber).ToArray() : new[] { LocalPlayer };
        public static Player[] PlayerListOthers => PlayerList.Where(j => j != LocalPlayer).ToArray();
        public static void Destroy(GameObject objeto) => UnityEngine.Object.Destroy(objeto);
    }

    public class PhotonView : MonoBehaviour
    {
        static readonly Dictionary<int, PhotonView> Vistas = new Dictionary<int, PhotonView>();
        static int _siguiente = 1000;
        int _id;
        public Player Owner;

        public int ViewID
        {
            get => _id;
            set { Vistas.Remove(_id); _id = value; Vistas[value] = this; }
        }

        public bool IsMine => Owner == null ? PhotonNetwork.IsMasterClient : Owner == PhotonNetwork.LocalPlayer;
        internal override void AlAnadir() => ViewID = ++_siguiente;
        public static PhotonView Find(int id) => Vistas.TryGetValue(id, out var v) && v ? v : null;

        /// <summary>Calls the named method on this object's components, as every peer would.</summary>
        public void RPC(string metodo, RpcTarget destino, params object[] datos)
        {
            // Every matching method on this object and its children runs here at once, whatever
            // the target, and no [PunRPC] mark is needed. PUN calls only methods marked PunRPC,
            // sends the call to the targeted peers, and with Others does not run it locally.
            foreach (var c in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                var m = c.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null && m.GetParameters().Length == datos.Length) m.Invoke(c, datos);
            }
        }
    }
}
