/*
 * Tracks Elsa's anger from 0 to 1. Barks made with humans nearby raise it, humans petting her
 * lower it, and a full bar is what Llena reports.
 */
using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>
    /// La ira de Elsa: la barra que se llena con sus ladridos y se vacía con las caricias de la gente.
    /// Al llenarse se transforma.
    /// </summary>
    internal static class IraElsa
    {
        /// <summary>Lo que sube cada ladrido con humanos cerca (0..1).</summary>
        public const float PorLadrido = 0.1f;
        /// <summary>Lo que baja cada caricia que un humano le hace a Elsa.</summary>
        public const float PorCaricia = 0.25f;
        /// <summary>Lo que tarda en vaciarse la barra entera estando en grande.</summary>
        public const float SegundosEnGrande = 15f;

        public static float Nivel { get; private set; }
        public static bool Llena => Nivel >= 1f;

        public static void Reiniciar() => Nivel = 0f;

        /// <summary>Sube la ira por un ladrido si hay humanos cerca.</summary>
        public static void Ladrido(bool humanosCerca)
        {
            if (humanosCerca)
            {
                // Each bark adds 0.1, so ten barks near humans fill an empty bar. Barks with no
                // one near change nothing.
                Nivel = Mathf.Clamp01(Nivel + PorLadrido);
            }
        }

        /// <summary>Baja la ira por una caricia.</summary>
        public static void Caricia()
        {
            // Each petting removes 0.25, so four empty a full bar.
            Nivel = Mathf.Clamp01(Nivel - PorCaricia);
            Plugin.Log.LogInfo($"Elsa: la han acariciado, ira {Nivel:P0}.");
        }

        /// <summary>
        /// Va vaciando la ira mientras está en grande (la barra entera en
        /// <see cref="SegundosEnGrande"/> segundos). Devuelve si ya se ha vaciado del todo, para pararla.
        /// </summary>
        public static bool GastarEnGrande(float segundos)
        {
            // Drains segundos / 15 per call. A full bar empties after 15 s of accumulated calls,
            // then returns true.
            Nivel = Mathf.MoveTowards(Nivel, 0f, segundos / SegundosEnGrande);
            return Nivel <= 0f;
        }
    }
}
