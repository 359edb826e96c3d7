// Stand-in for REPOLib: networked events queued and delivered in this one process
// (NetworkedEvent.Entregar), and the registered enemy setups with their spawning.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace REPOLib.Modules
{
    public class NetworkedEvent
    {
        static readonly List<NetworkedEvent> Registrados = new List<NetworkedEvent>();
        static readonly Queue<(NetworkedEvent ev, EventData datos, RaiseEventOptions opciones)> Cola =
            new Queue<(NetworkedEvent, EventData, RaiseEventOptions)>();
        public string Name { get; }
        public byte EventCode { get; }
        readonly Action<EventData> _alRecibir;

        public NetworkedEvent(string nombre, Action<EventData> alRecibir)
        {
            Name = nombre;
            _alRecibir = alRecibir;
            EventCode = (byte)Registrados.Count;
            Registrados.Add(this);
        }

        public void RaiseEvent(object datos, RaiseEventOptions opciones, SendOptions envio) =>
            Cola.Enqueue((this, new EventData { Code = EventCode, Sender = PhotonNetwork.LocalPlayer.ActorNumber, CustomData = datos }, opciones));

        /// <summary>
        /// Hands every event in transit to the local player, when it is one the sender aimed at.
        /// The host calls it; switching the local player first plays the receiving peer.
        /// </summary>
        public static void Entregar()
        {
            var yo = PhotonNetwork.LocalPlayer;
            while (Cola.Count > 0)
            {
                var (ev, datos, op) = Cola.Dequeue();
                bool para = op.TargetActors != null ? op.TargetActors.Contains(yo.ActorNumber)
                    : op.Receivers == ReceiverGroup.All
                    || (op.Receivers == ReceiverGroup.MasterClient ? PhotonNetwork.IsMasterClient : datos.Sender != yo.ActorNumber);
                if (para) ev._alRecibir(datos);
            }
        }
    }

    public static class NetworkingEvents
    {
        public static RaiseEventOptions RaiseMasterClient => new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient };
        public static RaiseEventOptions RaiseOthers => new RaiseEventOptions { Receivers = ReceiverGroup.Others };
    }

    public static class Enemies
    {
        static readonly List<EnemySetup> Registradas = new List<EnemySetup>();
        public static IReadOnlyList<EnemySetup> AllEnemies => Registradas;

        public static void RegisterEnemy(EnemySetup setup) => Registradas.Add(setup);

        /// <summary>Builds each spawn object of the setup at the point and registers it as spawned.</summary>
        public static List<EnemyParent> SpawnEnemy(EnemySetup setup, Vector3 posicion, Quaternion rotacion, bool desaparecido)
        {
            var hechos = new List<EnemyParent>();
            foreach (var objeto in setup.spawnObjects)
            {
                var go = objeto.Instanciar();
                go.transform.position = posicion;
                go.transform.rotation = rotacion;
                var padre = go.GetComponent<EnemyParent>();
                if (padre == null) continue;
                padre.Spawn();
                EnemyDirector.instance.enemiesSpawned.Add(padre);
                hechos.Add(padre);
            }
            return hechos;
        }
    }
}
