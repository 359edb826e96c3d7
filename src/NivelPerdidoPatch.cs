using HarmonyLib;

namespace JugadorMonstruo;

/// <summary>
/// Cuando los humanos caen y el monstruo acaba ganando.
///
/// Se mira cuando la próxima etapa es la arena (la cuota no llegó), no cuando uno lo deja.
/// </summary>
[HarmonyPatch(typeof(RunManager), nameof(RunManager.ChangeLevel))]
internal static class NivelPerdidoPatch
{
    /// <summary>
    /// Harmony binds _levelFailed by name. Only the authority acts, and the rotation resets on
    /// every failed level, whether announced or not.
    /// </summary>
    private static void Prefix(bool _levelFailed)
    {
        if (!_levelFailed || !Mensajes.SoyAutoridad)
        {
            return;
        }

        if (Autoridad.Activa && SemiFunc.RunIsLevel())
        {
            Final.Anunciar();
        }

        Rotacion.Reiniciar("el equipo perdió el nivel");
    }
}
