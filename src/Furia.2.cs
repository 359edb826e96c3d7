namespace JugadorMonstruo;

/// <summary>
/// La furia del monstruo: cuánto puede seguir atacando antes de agotarse y
/// cuánto tarda en recargar, según el tipo de monstruo.
/// </summary>
internal static class Furia
{
    /// <summary>
    /// MoveTowards keeps Nivel between 0 and 1.
    /// </summary>
    public static float Nivel { get; private set; } = 1f;
    private static float _agotadoHasta;
    public static bool Agotado => UnityEngine.Time.time < _agotadoHasta;
    private static float _pausaHasta;

    /// <summary>
    /// Solo con la barra llena.
    /// </summary>
    public static bool PuedeAtacar => Nivel >= 1f;

    public static void Reiniciar()
    {
        Nivel = 1f;
        _agotadoHasta = 0f;
        _pausaHasta = 0f;
    }

    /// <summary>
    /// Cuando un golpe acierta, el ataque continuo se pausa un rato.
    /// </summary>
    public static void GolpeAcertado()
    {
        _pausaHasta = UnityEngine.Time.time + UnityEngine.Mathf.Max(0f, Plugin.PausaTrasGolpe.Value);
    }

    public static void FinDeSecuencia()
    {
        // Para que la barra no arranque llena al siguiente turno.
        Nivel = 0f;
    }

    /// <summary>
    /// Gasta y recarga la furia, y quita el ataque (y la carrera) cuando no queda.
    /// Si se desactiva en el menú, la barra se queda llena.
    /// </summary>
    public static void Filtrar(ref EntradaMonstruo entrada, TipoMonstruo tipo)
    {
        if (!Plugin.UsarFuria.Value)
        {
            // With fury off the bar stays pinned full, so PuedeAtacar is always true.
            Nivel = 1f;
            return;
        }

        Ajuste ajuste = Para(tipo);
        float dt = UnityEngine.Time.deltaTime;

        // The pause after a hit applies only to continuous types, and the bar keeps refilling
        // meanwhile.
        if (ajuste.Continuo && UnityEngine.Time.time < _pausaHasta)
        {
            entrada.Atacar = false;
        }

        // Single-strike types only refill here. Attacking is not blocked, and PuedeAtacar decides.
        // Tick, for example, takes 30 s from empty to full.
        if (!ajuste.Continuo)
        {
            Nivel = UnityEngine.Mathf.MoveTowards(Nivel, 1f, dt / ajuste.SegundosDeRecarga);
            return;
        }

        // While exhausted, attack and run are both cut and the bar does not refill.
        if (Agotado)
        {
            entrada.Atacar = false;
            entrada.Correr = false;
            return;
        }

        if (entrada.Atacar)
        {
            // Runner empties a full bar in 3 s of holding attack, is then locked for 2.5 s, and
            // refills in 5 s.
            Nivel = UnityEngine.Mathf.MoveTowards(Nivel, 0f, dt / ajuste.SegundosDeAtaque);

            if (Nivel <= 0f)
            {
                _agotadoHasta = UnityEngine.Time.time + ajuste.SegundosAgotado;
                entrada.Atacar = false;
                entrada.Correr = false;
            }
        }
        else
        {
            Nivel = UnityEngine.Mathf.MoveTowards(Nivel, 1f, dt / ajuste.SegundosDeRecarga);
        }
    }

    private readonly struct Ajuste
    {
        public readonly bool Continuo;
        public readonly float SegundosDeAtaque;
        public readonly float SegundosDeRecarga;
        public readonly float SegundosAgotado;

        public Ajuste(bool continuo, float ataque, float recarga, float agotado)
        {
            this.Continuo = continuo;
            this.SegundosDeAtaque = ataque;
            this.SegundosDeRecarga = recarga;
            this.SegundosAgotado = agotado;
        }
    }

    /// <summary>
    /// Every recharge time is positive, since it divides the frame time.
    /// </summary>
    private static Ajuste Para(TipoMonstruo tipo)
    {
        switch (tipo)
        {
            case TipoMonstruo.Runner:
                return new Ajuste(true, 3f, 5f, 2.5f);
            case TipoMonstruo.Animal:
                return new Ajuste(true, 5f, 5f, 2f);
            case TipoMonstruo.Tumbler:
                return new Ajuste(false, 0f, 4f, 0f);
            case TipoMonstruo.Bowtie:
                return new Ajuste(false, 0f, 6f, 0f);
            case TipoMonstruo.Hunter:
                return new Ajuste(false, 0f, 2f, 0f);
            case TipoMonstruo.Tick:
                return new Ajuste(false, 0f, 30f, 0f);
            case TipoMonstruo.Robe:
                return new Ajuste(false, 0f, 5f, 0f);
            case TipoMonstruo.SlowWalker:
                return new Ajuste(false, 0f, 8f, 0f);
            case TipoMonstruo.Beamer:
                return new Ajuste(false, 0f, 7f, 0f);
            // Unlisted types use Runner's values.
            default:
                return new Ajuste(true, 3f, 5f, 2.5f);
        }
    }
}
