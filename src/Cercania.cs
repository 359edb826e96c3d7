/*
 * Warns a local human that the monster is near, with a synthesized heartbeat and a red vignette at
 * the screen edges. Tick advances its pulse by Time.deltaTime, so it expects one call per frame.
 * It stops there when the warning is off, no level is running, the local avatar is missing or
 * disabled, Piloto.Activo is true, or no monster is found. Otherwise distance sets one intensity
 * that drives beat rate, beat volume and vignette strength.
 */
using System;
using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>
    /// El aviso de que el monstruo está cerca: un latido que se acelera y un oscurecimiento rojo en
    /// los bordes de la pantalla. Los latidos se generan en código, para poder acortar los intervalos.
    /// </summary>
    internal static class Cercania
    {
        private static readonly Color Rojo = new(0.6f, 0f, 0f);

        private static AudioSource _fuente;
        private static AudioClip _latido;
        /// <summary>
        /// Time.time from which the next beat may play. It starts at 0, so the first beat sounds on
        /// the first frame in range.
        /// </summary>
        private static float _siguienteLatido;
        private static float _pulso;

        public static void Tick()
        {
            // Decays 2.5 per second, so a beat's flash fades in 0.4 s. It runs before the early
            // returns, so the flash still fades after the warning stops.
            _pulso = Mathf.MoveTowards(_pulso, 0f, Time.deltaTime * 2.5f);

            PlayerAvatar yo = PlayerAvatar.instance;
            if (!Plugin.AvisoCercania.Value || !SemiFunc.RunIsLevel() || !yo || yo.isDisabled || Piloto.Activo)
            {
                return;
            }
            Enemy monstruo = RedMonstruo.MonstruoEnElNivel();
            if (monstruo == null)
            {
                return;
            }

            Vector3 punto = monstruo.CenterTransform ? monstruo.CenterTransform.position : monstruo.transform.position;
            float distancia = Vector3.Distance(yo.transform.position, punto);
            float lejos = Plugin.CercaniaLejos.Value;
            float cerca = Plugin.CercaniaCerca.Value;
            if (distancia > lejos)
            {
                return;
            }

            // 0 at the far radius and 1 at 3 m or closer. With lejos at 20 and a distance of 11.5,
            // intensity is 0.5.
            float intensidad = Mathf.InverseLerp(lejos, 3f, distancia);

            // Los latidos van más rápido y más fuerte cuanto más cerca.
            if (Time.time >= _siguienteLatido)
            {
                // At intensity 0.5 the next beat comes 0.875 s later, at 0.625 times the
                // configured volume. At full intensity it comes 0.45 s later at full volume.
                _siguienteLatido = Time.time + Mathf.Lerp(1.3f, 0.45f, intensidad);
                _pulso = 1f;
                Latir(Mathf.Lerp(0.25f, 1f, intensidad) * Plugin.CercaniaVolumen.Value);
            }

            if (distancia <= cerca && PostProcessing.Instance)
            {
                // The vignette appears only inside the nearer radius, while beats start at the far
                // one. Strength runs from 0.2 to 0.45 with intensity, plus up to 0.2 just after a
                // beat.
                float fuerte = Mathf.Lerp(0.2f, 0.45f, intensidad) + 0.2f * _pulso;
                PostProcessing.Instance.VignetteOverride(Rojo, fuerte, 1f, 8f, 3f, 0.2f, Plugin.Instancia.gameObject, 999);
            }
        }

        private static void Latir(float volumen)
        {
            if (_fuente == null)
            {
                GameObject oyente = new("PlayerMonster Latido");
                UnityEngine.Object.DontDestroyOnLoad(oyente);
                oyente.hideFlags = HideFlags.HideAndDontSave;
                _fuente = oyente.AddComponent<AudioSource>();
                // A spatial blend of zero plays the beat as flat 2D sound, not placed at any point
                // in the world.
                _fuente.spatialBlend = 0f;
                _fuente.playOnAwake = false;
                _latido = CrearLatido();
            }
            _fuente.PlayOneShot(_latido, Mathf.Clamp01(volumen));
        }

        /// <summary>Dos golpes bajos y amortiguados, como un corazón.</summary>
        private static AudioClip CrearLatido()
        {
            const int Hz = 22050;
            // 22050 samples at 44100 per second make a half-second clip. The second thump starts
            // 0.17 s in, at 70% strength.
            float[] muestras = new float[Hz];
            for (int i = 0; i < Hz; i++)
            {
                float t = i / 44100f;
                muestras[i] = Golpe(t, 1f) + Golpe(t - 0.17f, 0.7f);
            }
            AudioClip clip = AudioClip.Create("PlayerMonster latido", Hz, 1, 44100, false);
            clip.SetData(muestras, 0);
            return clip;
        }

        private static float Golpe(float t, float fuerza)
        {
            if (t < 0f)
            {
                return 0f;
            }
            // Decay of e^(-28t): by 0.1 s a thump has dropped to about 6% of its peak.
            float envolvente = Mathf.Exp(-t * 28f);
            return (Mathf.Sin(60f * 2f * Mathf.PI * t) + 0.5f * Mathf.Sin(120f * 2f * Mathf.PI * t)) * envolvente * fuerza * 0.6f;
        }
    }
}
