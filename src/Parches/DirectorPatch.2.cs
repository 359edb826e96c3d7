using HarmonyLib;
using JugadorMonstruo.Red;

namespace JugadorMonstruo.Parches
{
    // Si hay un jugador monstruo en el nivel, el juego no crea enemigos propios.
    [HarmonyPatch(typeof(EnemyDirector), "AmountSetup")]
    internal static class DirectorPatch
    {
        /// <summary>
        /// Runs after the game has worked out totalAmount. It zeroes the amount only when the
        /// option is on and a monster player is in this level.
        /// </summary>
        private static void Postfix(EnemyDirector __instance)
        {
            if (!Plugin.SoloJugadorMonstruo.Value || !ModoJuego.HayMonstruoEnEsteNivel())
                return;

            Plugin.Log.LogInfo($"Modo: nivel sin enemigos propios (el juego iba a crear {__instance.totalAmount}).");
            __instance.totalAmount = 0;
        }
    }
}
