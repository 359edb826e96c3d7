namespace JugadorMonstruo
{
    /// <summary>Quién hace de monstruo en las pruebas; None lo sortea.</summary>
    internal enum ForzarPiloto { None, Host, FirstClient }
}
