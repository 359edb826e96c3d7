using System.Collections.Generic;
using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>
    /// Cámara del monstruo: en primera persona desde sus ojos o en tercera persona por detrás,
    /// usando el reemplazo de posición de cámara del juego.
    /// </summary>
    internal static class Camara
    {
        /// <summary>Seguir al monstruo de verdad (primera persona y, aparte, tercera persona).</summary>
        public static void Seguir(Enemy enemy)
        {
            var camara = Camera.main;
            // Does nothing without a main camera or the game's CameraPosition.
            if (camara == null || CameraPosition.instance == null) return;

            if (Plugin.PrimeraPersona.Value)
            {
                OcultarModelo(enemy);

                Vector3 ojo;
                // Eye fallback order: vision transform, then center, then 1 m above the root.
                if (enemy.HasVision && enemy.Vision.VisionTransform) ojo = enemy.Vision.VisionTransform.position;
                else if (enemy.CenterTransform) ojo = enemy.CenterTransform.position;
                else ojo = enemy.transform.position + Vector3.up;

                CameraPosition.instance.OverridePosition(ojo, 0.1f);
                return;
            }

            // Third person restores any renderers hidden by first person.
            MostrarModelo();

            var centro = enemy.CenterTransform ? enemy.CenterTransform.position : enemy.transform.position + Vector3.up;
            EnTerceraPersona(camara, centro);
        }

        /// <summary>Volver a mirar al monstruo desde atrás, sea cual sea el modo guardado.</summary>
        public static void Mirar(Vector3 centro)
        {
            var camara = Camera.main;
            if (camara == null || CameraPosition.instance == null) return;
            MostrarModelo(); // si venimos de primera persona, que se reencuentre el cuerpo
            EnTerceraPersona(camara, centro);
        }

        /// <summary>
        /// Cámara por detrás y algo por encima de un centro, a la distancia configurada y sin
        /// atravesar paredes.
        /// </summary>
        static void EnTerceraPersona(Camera camara, Vector3 centro)
        {
            Vector3 mirada = centro + Vector3.up * 0.6f;
            // Behind relative to where the camera faces now, so the view orbits with the player's
            // look.
            var hacia = -camara.transform.forward;

            // Si algo tapa la vista, la cámara se acerca hasta ese obstáculo.
            var distancia = Plugin.DistanciaCamara.Value;
            // The 0.3 radius keeps the camera off walls; triggers are ignored.
            if (Physics.SphereCast(mirada, 0.3f, hacia, out var golpe, distancia,
                    SemiFunc.LayerMaskGetVisionObstruct(), QueryTriggerInteraction.Ignore))
            {
                // At least 0.2 m, so the camera never sits on the look point.
                distancia = Mathf.Max(0.2f, golpe.distance);
            }

            CameraPosition.instance.OverridePosition(mirada + hacia * distancia, 0.1f);
        }

        // Si la cámara cuelga de dentro del monstruo, ocultamos su modelo para no vernos por dentro.

        static Enemy _enemigoOculto;
        static readonly List<Renderer> Ocultos = new List<Renderer>();

        static void OcultarModelo(Enemy enemy)
        {
            // Same enemy means it is already hidden; avoids rescanning every frame.
            if (_enemigoOculto == enemy) return;
            MostrarModelo();
            _enemigoOculto = enemy;
            foreach (var renderer in enemy.EnemyParent.GetComponentsInChildren<Renderer>(true))
            {
                // Particles and lines stay visible.
                if (renderer is ParticleSystemRenderer || renderer is LineRenderer) continue;
                // Renderers already forced off are not recorded, so MostrarModelo won't turn on
                // what something else hid.
                if (renderer.forceRenderingOff) continue;
                renderer.forceRenderingOff = true;
                Ocultos.Add(renderer);
            }
        }

        public static void MostrarModelo()
        {
            // Destroyed renderers are skipped.
            foreach (var renderer in Ocultos) if (renderer) renderer.forceRenderingOff = false;
            Ocultos.Clear();
            _enemigoOculto = null;
        }

        public static void Alternar()
        {
            Plugin.PrimeraPersona.Value = !Plugin.PrimeraPersona.Value;
            Plugin.Log.LogInfo($"Cámara: {(Plugin.PrimeraPersona.Value ? "primera" : "tercera")} persona.");
        }
    }
}
