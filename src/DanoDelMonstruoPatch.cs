/*
 * Harmony prefix on PlayerHealth.Hurt for the local player's positive damage from the enemy that
 * is the possessed monster. Returning false cancels the hit while Camion.Protegido holds.
 * Otherwise it sends Mensajes.EnviarGolpe and lets the original method run.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace JugadorMonstruo
{
    [HarmonyPatch(typeof(PlayerHealth), nameof(PlayerHealth.Hurt))]
    internal static class DanoDelMonstruoPatch
    {
        private static bool Prefix(PlayerHealth __instance, int damage, int enemyIndex)
        {
            if (enemyIndex < 0 || damage <= 0) return true;
            // Solo el jugador local informa de su propio daño.
            if (!(__instance.playerAvatar && __instance.playerAvatar.isLocal)) return true;

            var enemigo = RedMonstruo.MonstruoEnElNivel();
            if (enemigo == null) return true;
            if (SemiFunc.EnemyGetFromIndex(enemyIndex) != enemigo) return true;

            if (Camion.Protegido) return false;   // dentro del camión no hay daño

            Mensajes.EnviarGolpe();
            return true;
        }
    }
}
