using HarmonyLib;

namespace JugadorMonstruo
{
    /// <summary>Una partida nueva vuelve a partir de cero: nada de decisiones ni equilibrios de la anterior.</summary>
    [HarmonyPatch(typeof(RunManager), "ResetProgress")]
    internal static class PartidaNuevaPatch
    {
        /// <summary>
        /// This runs before ResetProgress, when a new run is started.
        /// </summary>
        private static void Prefix() => Rotacion.Reiniciar("partida nueva");
    }
}
