// The host's part of a level on the stand-ins: managers, the local player, the truck, level
// points, one enemy setup per monster type, other players, and the frame loop that calls Update.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using REPOLib.Modules;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Ejemplo
{
    /// <summary>
    /// Builds a small test scene and runs it frame by frame. Preparar must run first, since the
    /// other methods read the instances it sets. It creates the singleton managers through Gestor
    /// and the local avatar through CrearAvatar, and it registers one EnemySetup per entry in
    /// Tipos. NuevoNivel destroys the previous level object and its spawned enemies, builds a new
    /// LevelGenerator with the truck volume and five level points, and spawns the director's enemy
    /// count. Cuadro advances Time, delivers network events and calls every enabled MonoBehaviour's
    /// Update by reflection. It also runs the one-second gap between levels through
    /// RunManager.nivelPedido and _cargaHasta.
    /// </summary>
    public static class Escenario
    {
        /// <summary>
        /// Caches, per component type, the instance Update method that takes no parameters, filled
        /// lazily in Cuadro; a null is cached for types without one, so reflection runs only once
        /// per type.
        /// </summary>
        static readonly Dictionary<Type, MethodInfo> Updates = new Dictionary<Type, MethodInfo>();
        public static RoomVolume Camion;
        /// <summary>
        /// Time.time at which the loading gap ends and Cuadro builds the next level; it is set only
        /// when a level change is requested.
        /// </summary>
        static float _cargaHasta;

        /// <summary>Los cerebros de cada tipo, en el orden de TipoMonstruo, con su dificultad.</summary>
        static readonly (Type cerebro, string nombre, int dificultad)[] Tipos =
        {
            (typeof(EnemyAnimal), "Animal", 0), (typeof(EnemyRunner), "Reaper", 1), (typeof(EnemyTumbler), "Chef", 1),
            (typeof(EnemyBowtie), "Bowtie", 1), (typeof(EnemyHunter), "Huntsman", 2), (typeof(EnemyTick), "Tick", 0),
            (typeof(EnemyRobe), "Robe", 2), (typeof(EnemySlowWalker), "Trudge", 2), (typeof(EnemyBeamer), "Clown", 2),
            (typeof(EnemyElsa), "Elsa", 0),
        };

        public static void Preparar()
        {
            // English is forced while the scene is built; Program.Main saves the requested
            // language before calling Preparar and restores it afterwards.
            Application.systemLanguage = SystemLanguage.English;
            Gestor<GameDirector>(g => GameDirector.instance = g);
            Gestor<RunManager>(r => RunManager.instance = r);
            Gestor<EnemyDirector>(e => EnemyDirector.instance = e);
            Gestor<CameraPosition>(c => CameraPosition.instance = c);
            Gestor<CameraZoom>(c => CameraZoom.Instance = c);
            Gestor<CameraGlitch>(c => CameraGlitch.Instance = c);
            Gestor<CameraNoise>(c => CameraNoise.Instance = c);
            Gestor<PostProcessing>(p => PostProcessing.Instance = p);
            var controlador = Gestor<PlayerController>(p => PlayerController.instance = p);
            // The controller's sphere collider goes on layer 3, the same layer CrearAvatar gives
            // avatar colliders.
            controlador.col = controlador.gameObject.AddComponent<SphereCollider>();
            controlador.col.gameObject.layer = 3;
            Camera.main = new GameObject("Main Camera").AddComponent<Camera>();

            // The local avatar stands at the origin, where NuevoNivel puts the truck; CrearAvatar
            // appends it to GameDirector.PlayerList, so GameDirector must already be set above.
            PlayerAvatar.instance = CrearAvatar(PhotonNetwork.LocalPlayer, new Vector3(0f, 0f, 0f), true);
            Camera.main.transform.position = new Vector3(0f, 1.6f, 0f);

            // Each setup carries an inactive template as Prefab and a lambda that builds a fresh
            // active copy; the deconstructed loop variables are new per iteration, so each lambda
            // builds its own type.
            foreach (var (cerebro, nombre, dificultad) in Tipos)
            {
                var setup = new EnemySetup { name = "Enemy - " + nombre };
                setup.spawnObjects.Add(new PrefabRef { Prefab = CrearEnemigo(cerebro, nombre, dificultad, false), Instanciar = () => CrearEnemigo(cerebro, nombre, dificultad, true) });
                Enemies.RegisterEnemy(setup);
            }
        }

        /// <summary>
        /// Creates a GameObject named after the type, adds the component, hands it to the setter
        /// (here always a static instance assignment) and returns it.
        /// </summary>
        static T Gestor<T>(Action<T> poner) where T : Component
        {
            var c = new GameObject(typeof(T).Name).AddComponent<T>();
            poner(c);
            return c;
        }

        /// <summary>Un nivel nuevo: el camión en el origen y salas a su alrededor.</summary>
        public static void NuevoNivel()
        {
            // The implicit bool check skips this on the first call, when no generator exists yet.
            if (LevelGenerator.Instance) UnityEngine.Object.Destroy(LevelGenerator.Instance.gameObject);
            // The list is copied before destroying and then cleared, so no destroyed parent is
            // left in enemiesSpawned for later searches.
            foreach (var p in EnemyDirector.instance.enemiesSpawned.ToList()) UnityEngine.Object.Destroy(p.gameObject);
            EnemyDirector.instance.enemiesSpawned.Clear();
            // Clears any pending request so Cuadro does not start another loading gap right after
            // this level is built.
            RunManager.instance.nivelPedido = false;

            var nivel = new GameObject("Level Generator").AddComponent<LevelGenerator>();
            Camion = nivel.gameObject.AddComponent<RoomVolume>();
            Camion.Truck = true;
            // Only the point at (0, 0) is marked as the truck point, matching Camion, which sits
            // on the generator at the origin.
            foreach (var (x, z) in new[] { (0f, 0f), (0f, 20f), (20f, 20f), (-25f, 30f), (30f, -10f) })
            {
                var punto = new GameObject("Level Point").AddComponent<LevelPoint>();
                punto.transform.SetParent(nivel.transform);
                punto.transform.position = new Vector3(x, 0f, z);
                punto.Truck = x == 0f && z == 0f;
                nivel.LevelPathPoints.Add(punto);
            }
            LevelGenerator.Instance = nivel;
            // Every avatar, remote or dead, is revived at 100 health and placed in the truck room;
            // positions are left unchanged.
            foreach (var avatar in GameDirector.instance.PlayerList)
            {
                avatar.isDisabled = false;
                avatar.playerHealth.health = 100;
                avatar.RoomVolumeCheck.inTruck = true;
                avatar.RoomVolumeCheck.CurrentRooms = new List<RoomVolume> { Camion };
            }
            nivel.Generated = true;
            Console.WriteLine($"[juego] nivel generado (niveles completados: {RunManager.instance.levelsCompleted})");

            var director = EnemyDirector.instance;
            // AmountSetup fills totalAmount, and the spawns cycle through AllEnemies by index:
            // with totalAmount 3 they use indexes 0, 1 and 2, placed at z = 20, 25 and 30 on x =
            // 20.
            director.AmountSetup();
            Console.WriteLine($"[juego] el director crea {director.totalAmount} enemigos propios");
            for (int i = 0; i < director.totalAmount; i++)
                Enemies.SpawnEnemy(Enemies.AllEnemies[i % Enemies.AllEnemies.Count], new Vector3(20f, 0f, 20f + 5f * i), Quaternion.identity, false);
        }

        /// <summary>
        /// Wires an avatar by hand: a PhotonView owned by the given player, a child Visuals object
        /// with a renderer, room check, voice chat, and grabber and health linked back to the
        /// avatar, plus a layer-3 collider; each call adds another entry to PlayerList.
        /// </summary>
        public static PlayerAvatar CrearAvatar(Player jugador, Vector3 posicion, bool local)
        {
            var go = new GameObject("Player " + jugador.NickName);
            go.transform.position = posicion;
            var avatar = go.AddComponent<PlayerAvatar>();
            avatar.isLocal = local;
            avatar.playerName = jugador.NickName;
            avatar.photonView = go.AddComponent<PhotonView>();
            avatar.photonView.Owner = jugador;
            avatar.playerAvatarVisuals = new GameObject("Visuals");
            avatar.playerAvatarVisuals.transform.SetParent(go.transform, false);
            avatar.playerAvatarVisuals.AddComponent<MeshRenderer>();
            avatar.RoomVolumeCheck = go.AddComponent<RoomVolumeCheck>();
            avatar.voiceChat = go.AddComponent<PlayerVoiceChat>();
            avatar.physGrabber = go.AddComponent<PhysGrabber>();
            avatar.physGrabber.playerAvatar = avatar;
            avatar.playerHealth = go.AddComponent<PlayerHealth>();
            avatar.playerHealth.playerAvatar = avatar;
            go.AddComponent<SphereCollider>().gameObject.layer = 3;
            GameDirector.instance.PlayerList.Add(avatar);
            return avatar;
        }

        /// <summary>Otro jugador en la sala (la sala se abre con el primero); conMod publica la versión del plug-in.</summary>
        public static PlayerAvatar AnadirJugador(string nombre, Vector3 posicion, bool conMod)
        {
            // The room is created on the first extra player and seeded with the local player, so
            // its actor number is counted by Max below.
            if (PhotonNetwork.CurrentRoom == null)
            {
                PhotonNetwork.CurrentRoom = new Room();
                PhotonNetwork.CurrentRoom.Players[PhotonNetwork.LocalPlayer.ActorNumber] = PhotonNetwork.LocalPlayer;
            }
            // Each new actor number is one above the highest in the room, e.g. local 1 gives 2,
            // then 3.
            var jugador = new Player(PhotonNetwork.CurrentRoom.Players.Keys.Max() + 1, nombre);
            PhotonNetwork.CurrentRoom.Players[jugador.ActorNumber] = jugador;
            // Only players marked conMod publish jm_version, which is how a client running the
            // plug-in shows itself.
            if (conMod) jugador.SetCustomProperties(new Hashtable { { "jm_version", "1.1.0" } });
            return CrearAvatar(jugador, posicion, false);
        }

        /// <summary>Un objeto de valor suelto en el nivel.</summary>
        public static PhysGrabObject CrearObjetoDeValor(Vector3 posicion)
        {
            var go = new GameObject("Valuable");
            go.transform.position = posicion;
            // Layer 5 marks the valuable's collider; the name Valuable is what Program.Mostrar
            // searches for to report its protection.
            go.AddComponent<SphereCollider>().gameObject.layer = 5;
            var objeto = go.AddComponent<PhysGrabObject>();
            objeto.impactDetector = go.AddComponent<PhysGrabObjectImpactDetector>();
            objeto.impactDetector.isValuable = true;
            return objeto;
        }

        /// <summary>
        /// vivo false gives an inactive template used only as Prefab; true gives a live copy. Every
        /// type in Tipos must declare a public field named enemy, because that lookup is used
        /// without a null check, while the other fields are set only where the brain declares them.
        /// </summary>
        static GameObject CrearEnemigo(Type cerebro, string nombre, int dificultad, bool vivo)
        {
            var raiz = new GameObject("Enemy - " + nombre);
            // An inactive root makes Cuadro's activeInHierarchy test skip the template, so its
            // components never get Update.
            raiz.SetActive(vivo);
            var padre = raiz.AddComponent<EnemyParent>();
            padre.enemyName = nombre;
            // The 0, 1 or 2 from Tipos is cast straight to EnemyParent.Difficulty.
            padre.difficulty = (EnemyParent.Difficulty)dificultad;
            var cuerpo = new GameObject("Enable");
            cuerpo.transform.SetParent(raiz.transform, false);
            var enemy = cuerpo.AddComponent<Enemy>();
            padre.Enemy = enemy;
            enemy.EnemyParent = padre;
            enemy.NavMeshAgent = cuerpo.AddComponent<EnemyNavMeshAgent>();
            enemy.Rigidbody = cuerpo.AddComponent<EnemyRigidbody>();
            enemy.Rigidbody.rb = cuerpo.AddComponent<Rigidbody>();
            enemy.Rigidbody.physGrabObject = cuerpo.AddComponent<PhysGrabObject>();
            enemy.Health = cuerpo.AddComponent<EnemyHealth>();
            enemy.HasHealth = true;
            enemy.Vision = cuerpo.AddComponent<EnemyVision>();
            enemy.Vision.VisionTransform = cuerpo.transform;
            enemy.HasVision = true;
            enemy.Grounded = cuerpo.AddComponent<EnemyGrounded>();
            enemy.Jump = cuerpo.AddComponent<EnemyJump>();
            enemy.PhotonView = cuerpo.AddComponent<PhotonView>();
            enemy.CenterTransform = cuerpo.transform;
            cuerpo.AddComponent<SphereCollider>().gameObject.layer = 4;
            cuerpo.AddComponent<HurtCollider>();
            var malla = new GameObject("Mesh");
            malla.transform.SetParent(cuerpo.transform, false);
            malla.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = nombre };
            malla.AddComponent<MeshRenderer>();
            var brain = cuerpo.AddComponent(cerebro);
            cerebro.GetField("enemy").SetValue(brain, enemy);
            foreach (var campo in new[] { "laserRayTransform", "gunAimTransform", "bigColliderTransform" })
                cerebro.GetField(campo)?.SetValue(brain, malla.transform);
            cerebro.GetField("photonView")?.SetValue(brain, enemy.PhotonView);
            return raiz;
        }

        /// <summary>Un cuadro: avanza el tiempo, entrega lo que viaja por la red y llama a cada Update.</summary>
        public static void Cuadro(float dt)
        {
            Time.Avanzar(dt);
            NetworkedEvent.Entregar();
            // Objects are snapshotted with ToArray so an Update that creates or destroys objects
            // cannot change the collection mid-loop; objects created now first update next frame.
            foreach (var go in GameObject.Escena.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                foreach (var c in go.GetComponents<MonoBehaviour>().Where(c => c.enabled))
                {
                    if (!Updates.TryGetValue(c.GetType(), out var m))
                        Updates[c.GetType()] = m = c.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                    m?.Invoke(c, null);
                }
            }
            // The keyboard's frame is closed only after every Update has read input for this
            // frame.
            Keyboard.current.FinDeCuadro();
            // Between levels the game loads for a second outside any level.
            if (RunManager.instance.nivelPedido)
            {
                // A request is handled after the Updates of the frame that made it: if it comes at
                // time 5.0, the game leaves the level and the next level is built on the first
                // frame with Time.time at or above 6.0.
                RunManager.instance.nivelPedido = false;
                SemiFunc.EnNivel = false;
                _cargaHasta = Time.time + 1f;
            }
            else if (!SemiFunc.EnNivel && Time.time >= _cargaHasta)
            {
                SemiFunc.EnNivel = true;
                NuevoNivel();
            }
        }
    }
}
