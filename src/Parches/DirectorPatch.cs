/*
 * After the enemy director works out its enemy count, the postfix sets totalAmount to zero when
 * the SoloJugadorMonstruo option is on and this level has a monster, logging the count it
 * replaced.
 */
using HarmonyLib;

namespace JugadorMonstruo.Parches;

/// <summary>
/// El director de enemigos decide cuántos crear por nivel. Con la opción
/// SoloJugadorMonstruo activada y un monstruo en el nivel no genera
/// ninguno, así que solo el jugador hace de monstruo.
/// </summary>
[HarmonyPatch(typeof(EnemyDirector), "AmountSetup")]
internal static class DirectorPatch
{
    private static void Postfix(EnemyDirector __instance)
    {
        if (!Plugin.SoloJugadorMonstruo.Value || !ModoJuego.HayMonstruoEnEsteNivel())
            return;

        Plugin.Log.LogInfo($"Modo: nivel sin enemigos propios (el juego iba a crear {__instance.totalAmount}).");
        __instance.totalAmount = 0;
    }
}
