namespace JugadorMonstruo;

/// <summary>
/// Qué textos del mod van en castellano o en inglés.
/// </summary>
internal static class Idioma
{
    /// <summary>
    /// Elige entre la palabra en castellano y la inglesa, según
    /// el desplegable.
    /// </summary>
    public static string T(string es, string en)
    {
        return EnEspanol ? es : en;
    }

    /// <summary>
    /// El idioma elegido en la configuración o, si no se eligió ninguno, el del sistema.
    /// </summary>
    public static bool EnEspanol
    {
        get
        {
            // Spanish and English are forced. Any other setting follows the system, where only
            // Spanish gives Spanish and every other language gives English.
            switch (Plugin.IdiomaTextos.Value)
            {
                case IdiomaMod.Spanish:
                    return true;
                case IdiomaMod.English:
                    return false;
            }

            return UnityEngine.Application.systemLanguage == UnityEngine.SystemLanguage.Spanish;
        }
    }
}
