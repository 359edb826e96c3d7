namespace JugadorMonstruo;

/// <summary>
/// Aviso, sin revelar dónde está o qué es, de que el monstruo está cerca.
///
/// Un latido grave, que se acelera conforme se acerca, y la imagen de juego doblándose de rojo.
/// </summary>
internal static class Cercania
{
    static readonly UnityEngine.Color Rojo =
        new UnityEngine.Color(0.6f, 0f, 0f);

    static UnityEngine.AudioSource _fuente;
    static UnityEngine.AudioClip _latido;

    static float _siguienteLatido;
    static float _pulso;

    public static void Tick()
    {
        // The throb decays before any early return, so it always fades out, from 1 to 0 in 0.4 s.
        _pulso = UnityEngine.Mathf.MoveTowards(_pulso, 0f, UnityEngine.Time.deltaTime * 2.5f);

        if (!Plugin.AvisoCercania.Value || !SemiFunc.RunIsLevel())
        {
            return;
        }

        PlayerAvatar propio = PlayerAvatar.instance;
        if (!propio || propio.isDisabled || Piloto.Activo)
        {
            return;
        }

        Enemy monstruo = RedMonstruo.MonstruoEnElNivel();
        if (monstruo == null)
        {
            return;
        }

        UnityEngine.Vector3 donde = monstruo.CenterTransform
            ? monstruo.CenterTransform.position
            : monstruo.transform.position;

        float distancia = UnityEngine.Vector3.Distance(propio.transform.position, donde);
        float lejos = Plugin.CercaniaLejos.Value;
        float cerca = Plugin.CercaniaCerca.Value;

        // Past lejos nothing plays. Intensity then rises from 0 at lejos to 1 at 3 m, not at
        // cerca. With lejos 20, a distance of 11.5 gives 0.5.
        if (distancia > lejos)
        {
            return;
        }

        // 0 a 1 según lo cerca que está, sin escalón ninguno.
        float intensidad = UnityEngine.Mathf.InverseLerp(lejos, 3f, distancia);

        // At intensity 0.5 the next beat comes 0.875 s later and plays at 0.625 of the configured
        // volume.
        if (UnityEngine.Time.time >= _siguienteLatido)
        {
            // Lento al principio, muy rápido al final.
            _siguienteLatido = UnityEngine.Time.time +
                UnityEngine.Mathf.Lerp(1.3f, 0.45f, intensidad);

            _pulso = 1f;
            Latir(UnityEngine.Mathf.Lerp(0.25f, 1f, intensidad) * Plugin.CercaniaVolumen.Value);
        }

        // The red edge shows only inside cerca. Each beat adds up to 0.2, so at full intensity the
        // strength peaks at 0.65.
        if (distancia <= cerca && PostProcessing.Instance)
        {
            // El viñetado se va hundiendo a cada latido y vuelve.
            float fuerza = UnityEngine.Mathf.Lerp(0.2f, 0.45f, intensidad) + 0.2f * _pulso;

            PostProcessing.Instance.VignetteOverride(
                Rojo,
                fuerza,
                1f,
                8f,
                3f,
                0.2f,
                Plugin.Instancia.gameObject,
                999);
        }
    }

    static void Latir(float volumen)
    {
        // The source and clip are built on the first beat and survive scene loads. spatialBlend 0
        // keeps the beat 2D, so it carries no direction.
        if (_fuente == null)
        {
            UnityEngine.GameObject objeto = new UnityEngine.GameObject("PlayerMonster Latido");
            UnityEngine.Object.DontDestroyOnLoad(objeto);
            objeto.hideFlags = UnityEngine.HideFlags.HideAndDontSave
                               | UnityEngine.HideFlags.DontSaveInEditor
                               | UnityEngine.HideFlags.DontSaveInBuild;

            _fuente = objeto.AddComponent<UnityEngine.AudioSource>();
            _fuente.spatialBlend = 0f;
            _fuente.playOnAwake = false;

            _latido = CrearLatido();
        }

        _fuente.PlayOneShot(_latido, UnityEngine.Mathf.Clamp01(volumen));
    }

    static UnityEngine.AudioClip CrearLatido()
    {
        // Un latido es dos golpes seguidos: el corazón cuenta "pum-pum".
        const int frecuencia = 44100;
        // 22050 samples at 44100 Hz make half a second. The second thump starts at 0.17 s at 70%
        // strength.
        int muestras = 22050;
        float[] datos = new float[muestras];

        for (int i = 0; i < muestras; i++)
        {
            float t = (float)i / frecuencia;
            datos[i] = Golpe(t, 1f) + Golpe(t - 0.17f, 0.7f);
        }

        UnityEngine.AudioClip clip = UnityEngine.AudioClip.Create(
            "PlayerMonster latido", muestras, 1, frecuencia, false);
        clip.SetData(datos, 0);

        return clip;
    }

    static float Golpe(float t, float fuerza)
    {
        // Before its start a thump is silent, so the delayed one adds nothing earlier.
        if (t < 0f)
        {
            return 0f;
        }

        // Envolvente muy seca: el ataque casi instantáneo.
        float envolvente = UnityEngine.Mathf.Exp(-t * 28f);
        // This is a 60 Hz tone plus 120 Hz at half amplitude. The envelope falls to about a third
        // after 36 ms.
        float tono = UnityEngine.Mathf.Sin(2f * UnityEngine.Mathf.PI * 60f * t)
                   + 0.5f * UnityEngine.Mathf.Sin(2f * UnityEngine.Mathf.PI * 120f * t);

        return tono * envolvente * fuerza * 0.6f;
    }
}
