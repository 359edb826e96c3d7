// Stand-in for the game's own classes (its main assembly): players, enemies and their parts,
// the director, level generator, run manager, camera and post-processing. Only the members the
// plug-in calls; what the game would do there is reduced to keeping the values so the plug-in
// can run and the host can print them.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public enum EnemyState { None, Spawn, Roam, ChasePrepare, Chase, LookUnder, ChaseSlow, Investigate, Sneak, Stunned, Despawn }
public enum InputKey { Jump, Crouch, Sprint, Interact, Grab, Inventory1 }

public static class SemiFunc
{
    /// <summary>Lo que el anfitrión tiene pulsado y hacia dónde anda.</summary>
    public static readonly HashSet<InputKey> Pulsadas = new HashSet<InputKey>();
    public static Vector2 Movimiento;
    public static bool EnNivel = true;

    public static bool IsMultiplayer() => PhotonNetwork.InRoom;
    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || PhotonNetwork.IsMasterClient;
    public static bool RunIsLevel() => EnNivel;
    public static bool InputHold(InputKey tecla) => Pulsadas.Contains(tecla);
    public static Vector2 InputMovement() => Movimiento;
    public static int LayerMaskGetVisionObstruct() => LayerMask.GetMask("Default");
    public static int LayerMaskGetPhysGrabObject() => LayerMask.GetMask("PhysGrabObject");
    public static Enemy EnemyGetFromIndex(int indice) =>
        indice >= 0 && indice < EnemyDirector.instance.enemiesSpawned.Count ? EnemyDirector.instance.enemiesSpawned[indice].Enemy : null;
    public static Quaternion SpringQuaternionGet(SpringQuaternion muelle, Quaternion objetivo, float dt = -1f) => objetivo;
    public static void EnemyCartJump(Enemy enemigo) { }
    public static bool EnemyPhysObjectBoundingBoxCheck(Vector3 desde, Vector3 hasta, Rigidbody cuerpo, bool comprobarTodo = false, float escala = 1f) => false;
    public static void UIFocusText(string texto, Color color, Color color2, float segundos = 3f) => Console.WriteLine($"[juego] texto en pantalla: {texto}");
    public static void UIHideAim() { }
    public static void UIHideHealth() { }
    public static void UIHideOvercharge() { }
    public static void UIHideEnergy() { }
    public static void UIHideInventory() { }
}

[Serializable]
public class SpringQuaternion { public float damping = 0.5f, speed = 10f; }

/// <summary>
/// Only two of Unity's four ForceMode values are here; Acceleration and VelocityChange are absent.
/// </summary>
public enum ForceMode { Force, Impulse }

public class Rigidbody : Component
{
    public Vector3 velocity;
    /// <summary>
    /// In this stub the force is added straight to velocity at once, whatever the mode and with no
    /// mass. Unity's Rigidbody.AddForce divides by mass and applies the change on the next physics
    /// step, and Force mode also scales it by the step time.
    /// </summary>
    public void AddForce(Vector3 fuerza, ForceMode modo) => velocity += fuerza;
    /// <summary>
    /// Torque is ignored in this stub, unlike Unity, where AddTorque changes the body's angular
    /// velocity.
    /// </summary>
    public void AddTorque(Vector3 par, ForceMode modo) { }
}

public class GameDirector : MonoBehaviour
{
    public enum gameState { Load, Start, Main, Outro, End }
    public static GameDirector instance;
    public gameState currentState = gameState.Main;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();
    public CameraShake CameraShake = new CameraShake();
    public CameraShake CameraImpact = new CameraShake();
}

public class CameraShake { public void Shake(float fuerza, float segundos) { } }

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public int levelsCompleted;
    public bool allPlayersDeadCheckDisabled, restarting;

    /// <summary>Set when the game asks for the next level; the host loads it.</summary>
    public bool nivelPedido;

    public void ChangeLevel(bool _completedLevel, bool _levelFailed)
    {
        nivelPedido = true;
        if (_levelFailed) Console.WriteLine("[juego] nivel perdido: el camión vuelve a la arena");
        else levelsCompleted++;
    }

    public void ResetProgress() => levelsCompleted = 0;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    public List<LevelPoint> LevelPathPoints = new List<LevelPoint>();
}

public class RoomVolume : MonoBehaviour { public bool Truck; }

public class LevelPoint : MonoBehaviour
{
    public bool Truck;
    public RoomVolume Room;
}

public class RoomVolumeCheck : MonoBehaviour
{
    public bool inTruck;
    public List<RoomVolume> CurrentRooms = new List<RoomVolume>();
}

public class PlayerVoiceChat : MonoBehaviour
{
    public float tono = 1f, tonoHasta, distorsionHasta;
    public float Tono => Time.time < tonoHasta ? tono : 1f;

    public void OverridePitch(float tono, float entrada, float salida, float segundos = 0.1f, float ruidoTono = 0f, float ruidoVelocidad = 0f)
    {
        this.tono = tono;
        tonoHasta = Time.time + segundos;
    }

    public void OverrideVoiceDistortion(float segundos) => distorsionHasta = Time.time + segundos;
    public void OverridePosition(Vector3 posicion, float segundos) { }
}

public class PhysGrabber : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public void ReleaseObject(int vista, float segundos = 0.1f) { }
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public PhotonView photonView;
    public bool isDisabled, isLocal;
    public string playerName = "";
    public GameObject playerAvatarVisuals;
    public RoomVolumeCheck RoomVolumeCheck;
    public PlayerVoiceChat voiceChat;
    public PhysGrabber physGrabber;
    public PlayerHealth playerHealth;

    public void SetDisabled() => isDisabled = true;
}

public class PlayerHealth : MonoBehaviour
{
    public int health = 100;
    public PlayerAvatar playerAvatar;

    public void Hurt(int damage, bool savingGrace, int enemyIndex = -1)
    {
        health = Math.Max(0, health - damage);
        Console.WriteLine($"[juego] {playerAvatar?.playerName} recibe {damage} de daño (vida {health})");
        if (health == 0 && playerAvatar) playerAvatar.isDisabled = true;
    }
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public Collider col;
    public void InputDisable(float segundos) { }
    public void Kinematic(float segundos) { }
}

public class CameraPosition : MonoBehaviour
{
    public static CameraPosition instance;
    public Vector3 posicionForzada;
    public void OverridePosition(Vector3 posicion, float segundos)
    {
        posicionForzada = posicion;
        if (Camera.main) Camera.main.transform.position = posicion;
    }
}

public class CameraZoom : MonoBehaviour
{
    public static CameraZoom Instance;
    public void OverrideZoomSet(float zoom, float segundos, float entrada, float salida, GameObject quien, int prioridad) { }
}

public class CameraGlitch : MonoBehaviour
{
    public static CameraGlitch Instance;
    public void PlayLong() { }
    public void PlayShort() { }
    public void PlayTiny() { }
}

public class CameraNoise : MonoBehaviour
{
    public static CameraNoise Instance;
    public void Override(float fuerza, float segundos) { }
}

/// <summary>Keeps the last overrides, which is what the screen would show.</summary>
public class PostProcessing : MonoBehaviour
{
    public static PostProcessing Instance;
    public Color vinetaColor;
    public float vinetaIntensidad, saturacion;

    public void VignetteOverride(Color color, float intensidad, float suavidad, float entrada, float salida, float segundos, GameObject quien, int prioridad = 0)
    {
        vinetaColor = color;
        vinetaIntensidad = intensidad;
    }

    public void SaturationOverride(float valor, float entrada, float salida, float segundos, GameObject quien, int prioridad = 0) => saturacion = valor;
    public void ContrastOverride(float valor, float entrada, float salida, float segundos, GameObject quien, int prioridad = 0) { }
    public void ResolutionOverride(float valor, float segundos) { }
}

public class SpectateCamera : MonoBehaviour { public static SpectateCamera instance; }

public class BigMessageUI : MonoBehaviour
{
    public static BigMessageUI instance;
    public TMPro.TextMeshProUGUI Text;
}

public class PhysGrabObjectImpactDetector : MonoBehaviour { public bool isValuable; }

public class PhysGrabObject : MonoBehaviour
{
    public PhysGrabObjectImpactDetector impactDetector;
    public List<PhysGrabber> playerGrabbing = new List<PhysGrabber>();
    public float indestructibleHasta;
    public void OverrideIndestructible(float segundos) => indestructibleHasta = Time.time + segundos;
}

public class HurtCollider : MonoBehaviour
{
    public bool playerLogic = true, physLogic = true;
}
