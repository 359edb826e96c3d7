/*
 * Chooses between Spanish and English. A Spanish or English setting forces that language, and any
 * other setting follows whether the system language is Spanish. T returns the matching string.
 */
using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>
    /// Inglés o español. La configuración manda; con el valor por defecto se mira el idioma
    /// del sistema.
    /// </summary>
    internal static class Idioma
    {
        public static bool EnEspanol => Plugin.IdiomaTextos.Value switch
        {
            IdiomaMod.Spanish => true,
            IdiomaMod.English => false,
            _ => Application.systemLanguage == SystemLanguage.Spanish,
        };

        public static string T(string es, string en) => EnEspanol ? es : en;
    }
}
