namespace JugadorMonstruo;

/// <summary>
/// Todo lo que el controlador del monstruo necesita saber del jugador.
/// </summary>
internal struct EntradaMonstruo
{
    public UnityEngine.Vector3 Direccion;
    public bool Correr;
    public bool Atacar;

    /// <summary>Hacia dónde mira la cámara.</summary>
    public UnityEngine.Vector3 Mirada;

    /// <summary>El punto concreto al que apunta el jugador, contra las paredes.</summary>
    public UnityEngine.Vector3 PuntoMira;

    /// <summary>Lo lejos que mira el jugador.</summary>
    private const float AlcanceMira = 40f;

    /// <summary>
    /// Hacia dónde mira, sin inclinar.
    /// </summary>
    public readonly UnityEngine.Vector3 MiradaPlana
    {
        get
        {
            UnityEngine.Vector3 plana =
                UnityEngine.Vector3.ProjectOnPlane(this.Mirada, UnityEngine.Vector3.up);

            // Looking straight up or down leaves almost no flat part, so world forward is used
            // instead.
            return plana.sqrMagnitude > 0.001f
                ? plana.normalized
                : UnityEngine.Vector3.forward;
        }
    }

    /// <summary>
    /// One shared 16-slot buffer is used, and hits beyond 16 are dropped.
    /// </summary>
    static readonly UnityEngine.RaycastHit[] Impactos = new UnityEngine.RaycastHit[16];

    public static EntradaMonstruo LeerLocal(Enemy propio = null)
    {
        EntradaMonstruo entrada = new EntradaMonstruo();

        UnityEngine.Camera camara = UnityEngine.Camera.main;

        // Without a main camera every field stays zero: no movement, no attack, and MiradaPlana
        // falls back to world forward.
        if (camara == null)
        {
            return entrada;
        }

        UnityEngine.Vector2 ejes = SemiFunc.InputMovement();

        UnityEngine.Vector3 haciaDelante = UnityEngine.Vector3
            .ProjectOnPlane(camara.transform.forward, UnityEngine.Vector3.up)
            .normalized;

        // Up crossed with forward gives the camera's flat right in Unity's axes.
        UnityEngine.Vector3 haciaDerecha = UnityEngine.Vector3
            .Cross(UnityEngine.Vector3.up, haciaDelante);

        UnityEngine.Vector3 direccion
            = (haciaDelante * ejes.y) + (haciaDerecha * ejes.x);

        // Diagonal input is normalized to length 1, and anything under length 0.1 counts as
        // standing still.
        entrada.Direccion = direccion.sqrMagnitude > 0.01f
            ? direccion.normalized
            : UnityEngine.Vector3.zero;

        entrada.Correr = SemiFunc.InputHold(InputKey.AlternateLeft);

        entrada.Atacar = SemiFunc.InputHold(InputKey.ClickLeft);

        // Hacia dónde mira.
        entrada.Mirada = camara.transform.forward;

        entrada.PuntoMira = CalcularPuntoMira(camara, propio);

        return entrada;
    }

    /// <summary>
    /// El punto contra la pared, no a cuarenta metros en línea
    /// recta.
    /// </summary>
    static UnityEngine.Vector3 CalcularPuntoMira(UnityEngine.Camera camara, Enemy propio)
    {
        UnityEngine.Vector3 ojos = camara.transform.position;
        UnityEngine.Vector3 atras = camara.transform.forward;

        // Walls that block sight, players and physics objects all stop the aim.
        int mascara = (int)SemiFunc.LayerMaskGetVisionObstruct()
                      | UnityEngine.LayerMask.GetMask("Player", "PhysGrabObject");

        int impactos = UnityEngine.Physics.RaycastNonAlloc(
            ojos,
            atras,
            Impactos,
            AlcanceMira,
            mascara,
            UnityEngine.QueryTriggerInteraction.Ignore);

        float hasta = AlcanceMira;

        // No cuenta el propio monstruo: lo que descienda del mismo
        // EnemyParent que el monstruo que conduce.
        EnemyParent propioParent =
            propio != null && propio ? propio.EnemyParent : null;

        // RaycastNonAlloc returns hits in no order, so the nearest distance is searched for,
        // skipping colliders of the driven monster.
        for (int i = 0; i < impactos; i++)
        {
            UnityEngine.RaycastHit impacto = Impactos[i];

            if ((propioParent != null)
                && (impacto.collider.GetComponentInParent<EnemyParent>() == propioParent))
            {
                continue;
            }

            if (impacto.distance < hasta)
            {
                hasta = impacto.distance;
            }
        }

        // With no hit, the point lies 40 m along the view.
        return ojos + (atras * hasta);
    }
}
