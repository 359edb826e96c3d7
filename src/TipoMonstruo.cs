namespace JugadorMonstruo
{
    /// <summary>
    /// Los monstruos que se pueden pilotar. Viaja por la red como byte y Seleccion indexa por él,
    /// así que los valores van seguidos desde 0.
    /// </summary>
    internal enum TipoMonstruo
    {
        Animal, Runner, Tumbler, Bowtie, Hunter, Tick, Robe, SlowWalker, Beamer, Elsa
    }
}
