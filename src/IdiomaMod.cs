namespace JugadorMonstruo
{
    /// <summary>Idioma de los textos en pantalla; Auto sigue al del sistema.</summary>
    internal enum IdiomaMod { Auto, Spanish, English }
}
