// Stand-in for the game's enemy brains: their states, fields and the methods that the plug-in's
// patches call or replace. The game's own behaviour (their Update and handlers) is not rebuilt.
using Photon.Pun;
using UnityEngine;

public class EnemyAnimal : CerebroBase<EnemyAnimal.State>
{
    public enum State { Attack, Idle, Roam }

    public void Update() { }
    public void OnVision() { }
    public void OnInvestigate() { }
    public void OnGrabbed() { }
}

public class EnemyBeamer : CerebroBase<EnemyBeamer.State>
{
    public enum State { Idle, Roam, Investigate, AttackStart, Attack, AttackEnd, MeleeStart, Melee, MoveAttack, Stun, Despawn }

    public void Update() { }
    public void OnVision() { }
    public void OnInvestigate() { }
    public void LaserLogic() { }
    public void MoveFastLogic() { }
    public void RotationLogic() { }
    public void StateAttack() => Pasar();
    public void StateAttackEnd() => Pasar();
    public void StateAttackStart() => Pasar();
    public void StateDespawn() => Pasar();
    public void StateMelee() => Pasar();
    public void StateMeleeStart() => Pasar();
    public void StateStun() => Pasar();
    public void VerticalAimLogic() { }
    public Quaternion aimHorizontalTarget = Quaternion.identity, aimVerticalTarget = Quaternion.identity;
    public Transform laserRayTransform;
    public bool meleePlayer, moveFast;
    public Vector3 meleeTarget;
    public PlayerAvatar playerTarget;
    public PhotonView photonView;
    public void MoveFastRPC(bool rapido) => moveFast = rapido;
}

public class EnemyBowtie : CerebroBase<EnemyBowtie.State>
{
    public enum State { Idle, Roam, Investigate, Notice, Yell, YellEnd, Stun, Despawn }

    public void Update() { }
    public void OnVisionTriggered() { }
    public void OnInvestigate() { }
    public void OnGrabbed() { }
    public void HorizontalRotationLogic() { }
    public void HurtColliderLeaveLogic() { }
    public void PlayerEyesLogic() { }
    public void SpringLogic() { }
    public void StatePlayerNotice() => Pasar();
    public void StateStun() => Pasar();
    public void StateYell() => Pasar();
    public void StateYellEnd() => Pasar();
    public void VerticalRotationLogic() { }
    public Quaternion horizontalRotationTarget = Quaternion.identity;
}

public class EnemyHunter : CerebroBase<EnemyHunter.State>
{
    public enum State { Idle, Roam, Point, Shoot, ShootEnd, Stun, Despawn }

    public void Update() { }
    public void OnInvestigate() { }
    public void OnTouchPlayer() { }
    public void OnTouchPlayerGrabbedObject() { }
    public void OnGrabbed() { }
    public void AimLogic() { }
    public void HorizontalRotationLogic() { }
    public void HurtColliderTimer() { }
    public void LineRendererLogic() { }
    public void StateDespawn() => Pasar();
    public void StateShoot() => Pasar();
    public void StateShootEnd() => Pasar();
    public void StateStun() => Pasar();
    public void VerticalRotationLogic() { }
    public Transform gunAimTransform;
    public Vector3 investigatePoint;
    public bool investigatePointHasTransform;
    public int shotsFired;
}

public class EnemyRobe : CerebroBase<EnemyRobe.State>
{
    public enum State { Idle, Roam, Attack, Stun, Despawn }

    public void Update() { }
    public void OnVision() { }
    public void OnInvestigate() { }
    public void OnGrabbed() { }
    public void EndPieceLogic() { }
    public void RigidbodyRotationSpeed() { }
    public void StateAttack() => Pasar();
    public void StateDespawn() => Pasar();
    public void StateStun() => Pasar();
    public SpringQuaternion rotationSpring = new SpringQuaternion();
    public Quaternion rotationTarget = Quaternion.identity;
}

public class EnemyRunner : CerebroBase<EnemyRunner.State>
{
    public enum State { Idle, Run, Target, PlayerGrab, DisableAndWaitForPlayersToStare, Stun, Despawn }

    public void Update() { }
    public void OnVision() { }
    public void OnInvestigate() { }
    public void OnGrabbed() { }
    public void HeadSpringUpdate() { }
    public void StateDespawn() => Pasar();
    public void StateStun() => Pasar();
    public void TimerLogic() { }
    public float agentSpeed = 6f;
    public SpringQuaternion rotationSpring = new SpringQuaternion();
    public Quaternion rotationTarget = Quaternion.identity;
}

public class EnemySlowWalker : CerebroBase<EnemySlowWalker.State>
{
    public enum State { Idle, Roam, Attack, Stun, Despawn }

    public void Update() { }
    public void OnVision() { }
    public void OnInvestigate() { }
    public void OnGrabbed() { }
    public void AttackOffsetLogic() { }
    public void HeadLookAt() { }
    public void StateAttack() => Pasar();
    public void StateDespawn() => Pasar();
    public void StateStun() => Pasar();
    public void TimerLogic() { }
    public SpringQuaternion horizontalRotationSpring = new SpringQuaternion();
    public Quaternion rotationTarget = Quaternion.identity;
}

public class EnemyTick : CerebroBase<EnemyTick.State>
{
    public enum State { Idle, Roam, Tumble, TumbleEnd, Bite, MoveBackToNav, Stun, Despawn }

    public void Update() { }
    public void OnVision() { }
    public void OnInvestigate() { }
    public void BackToNavmeshPosition() { }
    public void RotationLogic() { }
    public void StateDespawn() => Pasar();
    public void StateMoveBackToNavMesh() => Pasar();
    public void StateStun() => Pasar();
    public void StateTumble() => Pasar();
    public void StateTumbleEnd() => Pasar();
    public void UpdateMassScale() { }
    public PlayerAvatar playerTarget;
    public Transform lastSeenGrabbedObject;
    public int stolenHealth;
    public SpringQuaternion rotationSpring = new SpringQuaternion();
    public Quaternion rotationTarget = Quaternion.identity;
    public void NetworkTargetQueue(PlayerAvatar objetivo) => playerTarget = objetivo;
    public void UpdateSyncedHealth(int vida) { }
    public void StateBite() => Suck();

    /// <summary>Each bite takes some health from the target.</summary>
    public void Suck()
    {
        if (!playerTarget || !playerTarget.playerHealth) return;
        playerTarget.playerHealth.Hurt(10, false);
        stolenHealth += 10;
    }
}

public class EnemyTumbler : CerebroBase<EnemyTumbler.State>
{
    public enum State { Idle, Roam, Investigate, Tell, Tumble, TumbleEnd, BackToNav, Attached, Run, Stunned, Despawn }

    public void Update() { }
    public void OnVision() { }
    public void OnInvestigate() { }
    public void OnGrabbed() { }
    public void HopLogic() { }
    public void RotationLogic() { }
    public void StateBackToNavmesh() => Pasar();
    public void StateDespawn() => Pasar();
    public void StateStunned() => Pasar();
    public void StateTell() => Pasar();
    public void StateTumble() => Pasar();
    public void StateTumbleEnd() => Pasar();
    public Quaternion mainMeshTargetRotation = Quaternion.identity;
    public bool visionPrevious;
    public float visionTimer;
}

public class EnemyElsa : CerebroBase<EnemyElsa.State>
{
    public enum State { Idle, Wander, SpawnSmallStart, StunSmallStart, DespawnSmallStart, PetSmall, BackToNavMeshSmallStart, FlyBackUpSmallStart, FlyBackToNavMeshSmallStart, FlyBackStopSmallStart, TransformSmallToBigStart, TransformBigToSmallStart,
        Big_IdleTired, Big_IdleEmote, Big_Move, Big_Roam, Big_LoseItem, Big_ReturnItem }

    public void Update() { }
    public void OnVision() { }
    public void OnInvestigate() { }
    public void AgentReset() { }
    public void BackToNavmeshPosition() { }
    public void Bark() { }
    public void BarkLogic() { }
    public void BigOverrides() { }
    public void DuckBucketCheck() { }
    public void DuckBucketLogic() { }
    public void EarSpringLogic() { }
    public void EyeEmissionLogic() { }
    public void FlyBackConditionLogic() { }
    public void GravityLogic() { }
    public void HeadRotationLogic() { }
    public void HeadWiggle() { }
    public void OverrideOvercharge() { }
    public void RigidbodyReset() { }
    public void RotationLogic() { }
    public void StateBackToNavMeshSmall() => Pasar();
    public void StateDespawnSmall() => Pasar();
    public void StateFlyBackStopSmall() => Pasar();
    public void StateFlyBackToNavMeshSmall() => Pasar();
    public void StateFlyBackUpSmall() => Pasar();
    public void StatePetSmall() => Pasar();
    public void StateSpawnSmall() => Pasar();
    public void StateStunSmall() => Pasar();
    public void StateTransformBigToSmall() => Pasar();
    public void StateTransformSmallToBig() => Pasar();
    public void TailSpringLogic() { }
    public float angryTimer, angryTimerMax = 20f, velocidad;
    public Transform bigColliderTransform;
    public SpringQuaternion rotationSpring = new SpringQuaternion();
    public Quaternion rotationTarget = Quaternion.identity;
    public bool IsBig() => currentState >= State.Big_IdleTired || currentState == State.TransformBigToSmallStart;
    public bool IsTransforming() => currentState == State.TransformSmallToBigStart || currentState == State.TransformBigToSmallStart;
    public void OverrideMoveSpeed(float velocidad, float segundos) => this.velocidad = velocidad;
    public void PetRPC() { }
}
