using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo;

// SetInvestigate es el aviso estándar de ruido del juego. Cada aviso se
// reenvía también a Autoridad con su posición y radio.
[HarmonyPatch(typeof(EnemyDirector), nameof(EnemyDirector.SetInvestigate))]
internal static class RuidoPatch
{
    /// <summary>
    /// Runs after the original, with the same position and radius.
    /// </summary>
    private static void Postfix(Vector3 position, float radius)
        => Autoridad.RuidoEnElNivel(position, radius);
}
