using System.Collections.Generic;
using UnityEngine;

namespace JugadorMonstruo;

// El monstruo que controla un jugador no debe destrozar objetos a su
// paso: mientras dure el rol se desactiva la lógica física de sus
// HurtCollider y se protegen los objetos de valor cercanos.
internal static class ProteccionObjetos
{
    private const float Radio = 4f;
    private const float Intervalo = 0.2f;

    /// <summary>
    /// Keeps each collider's original physLogic so Desactivar restores exactly the previous value.
    /// </summary>
    private static readonly List<(HurtCollider hc, bool fisica)> Modificados =
        new();
    /// <summary>
    /// At most 64 hits per sweep; any beyond that are not protected in that sweep.
    /// </summary>
    private static readonly Collider[] Cercanos = new Collider[64];
    private static float _siguienteBarrido;

    public static void Activar(Enemy enemy)
    {
        // Restores the previous enemy first, so a second Activar neither stacks changes nor loses
        // the saved values.
        Desactivar();
        if (!Plugin.ProtegerObjetos.Value) return;

        foreach (var hc in enemy.EnemyParent
                     .GetComponentsInChildren<HurtCollider>(true))
        {
            Modificados.Add((hc, hc.physLogic));
            hc.physLogic = false;
        }
    }

    public static void Desactivar()
    {
        foreach (var (hc, fisica) in Modificados)
        {
            // Destroyed colliders are skipped, but the list is cleared all the same.
            if (hc) hc.physLogic = fisica;
        }
        Modificados.Clear();
    }

    // Los objetos no son hijos ni hermanos de los enemigos, así que no
    // hay un evento por enemigo al que enchufarse: mientras dure el
    // personaje se barren los objetos de valor cercanos que nadie lleva
    // y se les da medio segundo más de indestructibilidad.
    public static void Tick(Enemy enemy)
    {
        if (!Plugin.ProtegerObjetos.Value || Time.time < _siguienteBarrido)
            return;
        _siguienteBarrido = Time.time + Intervalo;

        Vector3 centro = enemy.CenterTransform
            ? enemy.CenterTransform.position
            : enemy.transform.position;
        int n = Physics.OverlapSphereNonAlloc(
            centro, Radio, Cercanos,
            SemiFunc.LayerMaskGetPhysGrabObject(),
            QueryTriggerInteraction.Ignore);

        for (int i = 0; i < n; ++i)
        {
            var pgo = Cercanos[i].GetComponentInParent<PhysGrabObject>();
            if (!pgo || !pgo.impactDetector) continue;
            if (!pgo.impactDetector.isValuable) continue;
            // Objects someone is holding are not protected.
            if (pgo.playerGrabbing.Count > 0) continue;
            // Half a second is longer than the 0.2 s interval, so protection does not lapse while
            // the object stays within the radius.
            pgo.OverrideIndestructible(0.5f);
        }
    }
}
