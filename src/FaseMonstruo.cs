namespace JugadorMonstruo
{
    /// <summary>En qué punto está el jugador monstruo. Viaja por la red como byte.</summary>
    internal enum FaseMonstruo
    {
        Humano = 0,
        Transformando,
        Vivo,
        Esperando,
    }
}
