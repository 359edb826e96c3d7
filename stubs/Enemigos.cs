// Stand-in for the game's enemy classes: the enemy and its parts, and each enemy brain with the
// states and methods that the plug-in's patches call or replace. The brains' own Update does
// nothing here; the game's behaviour is not rebuilt.
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class EnemySetup : ScriptableObjectStandIn
{
    public List<PrefabRef> spawnObjects = new List<PrefabRef>();
    public bool levelsCompletedCondition;
    public int levelsCompletedMin, levelsCompletedMax;
}

public class ScriptableObjectStandIn : UnityEngine.Object { }

/// <summary>A prefab: the model to look at and how the host builds a live copy.</summary>
public class PrefabRef
{
    public GameObject Prefab;
    public Func<GameObject> Instanciar;
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemyParent> enemiesSpawned = new List<EnemyParent>();
    public int totalAmount, amountCurve1Value = 2, amountCurve2Value = 1, amountCurve3Value = 1;

    public void AmountSetup() => totalAmount = 3;

    public void SetInvestigate(Vector3 position, float radius, bool pathfindOnly = false) { }
}

public class EnemyParent : MonoBehaviour
{
    public enum Difficulty { Difficulty1, Difficulty2, Difficulty3 }
    public Difficulty difficulty;
    public string enemyName = "";
    public bool Spawned, forceLeave;
    public Enemy Enemy;
    public List<RoomVolume> currentRooms = new List<RoomVolume>();
    public float SpawnedTimer, DespawnedTimer;

    public void Spawn() { Spawned = true; gameObject.SetActive(true); }
    public void SpawnedTimerPause(float segundos) { }
    public void DespawnedTimerSet(float segundos, bool min) => DespawnedTimer = segundos;
    public void Despawn() { Spawned = false; Enemy.CurrentState = EnemyState.Despawn; }
}

public class EnemyNavMeshAgent : MonoBehaviour
{
    public float DefaultSpeed = 3f, DefaultAcceleration = 10f;
    public float velocidad = 3f;
    public Vector3 destino;
    public bool conRuta;

    public void SetDestination(Vector3 punto) { destino = punto; conRuta = true; }
    public void ResetPath() => conRuta = false;
    public void OverrideAgent(float velocidad, float aceleracion, float segundos) => this.velocidad = velocidad;
    public void Disable(float segundos) => conRuta = false;
    public void Warp(Vector3 punto) => transform.position = punto;

    /// <summary>Walks the enemy straight toward its destination (the level has no obstacles here).</summary>
    public void Update()
    {
        if (!conRuta) return;
        var hacia = destino - transform.position;
        hacia.y = 0f;
        var paso = velocidad * Time.deltaTime;
        transform.position += hacia.magnitude <= paso ? hacia : hacia.normalized * paso;
    }
}

public class EnemyRigidbody : MonoBehaviour
{
    public Rigidbody rb;
    public PhysGrabObject physGrabObject;
}

public class EnemyHealth : MonoBehaviour
{
    public int health = 100, healthCurrent = 100;
    public bool spawnValuable = true, dead;
    public float resistenciaHasta;

    public void OverrideDamageResistance(float cuanto, float segundos) => resistenciaHasta = Time.time + segundos;

    public void Hurt(int dano, Vector3 direccion)
    {
        if (dead || Time.time < resistenciaHasta) return;
        healthCurrent -= dano;
        if (healthCurrent <= 0) { healthCurrent = 0; Death(direccion); }
    }

    public void Death(Vector3 direccion)
    {
        dead = true;
        GetComponentInParent<EnemyParent>()?.Despawn();
    }
}

public class EnemyVision : MonoBehaviour { public Transform VisionTransform; }
public class EnemyGrounded : MonoBehaviour { public bool grounded = true; }
public class EnemyJump : MonoBehaviour { public bool jumping; }

public class Enemy : MonoBehaviour
{
    public EnemyState CurrentState = EnemyState.Roam;
    public EnemyParent EnemyParent;
    public EnemyNavMeshAgent NavMeshAgent;
    public EnemyRigidbody Rigidbody;
    public EnemyHealth Health;
    public EnemyVision Vision;
    public EnemyGrounded Grounded;
    public EnemyJump Jump;
    public PhotonView PhotonView;
    public Transform CenterTransform;
    public bool HasHealth, HasVision;
    public float stunnedTimer;

    public bool IsStunned() => stunnedTimer > 0f;
}

/// <summary>What every brain shares: its state, timer, impulse and enemy.</summary>
public abstract class CerebroBase<TEstado> : MonoBehaviour where TEstado : struct, Enum
{
    public Enemy enemy;
    public TEstado currentState;
    public float stateTimer;
    public bool stateImpulse;

    public void UpdateState(TEstado estado)
    {
        if (EqualityComparer<TEstado>.Default.Equals(estado, currentState)) return;
        currentState = estado;
        stateImpulse = true;
        stateTimer = 0f;
    }

    protected void Pasar(float segundos = 2f)
    {
        if (stateImpulse) { stateImpulse = false; stateTimer = segundos; }
        stateTimer -= Time.deltaTime;
    }
}
