namespace TelroRex;

/// <summary>
/// Enlaces para llamar (tel:/sip:) que Windows nos pasa en la línea de comandos o que otra
/// instancia nos reenvía.
/// </summary>
public static class EnlaceMarcado
{
    /// <summary>Esquemas que registramos como handler.</summary>
    public static readonly string[] Esquemas = { "tel", "sip" };

    /// <summary>El primer argumento que es un enlace tel:/sip:, o null si no hay.</summary>
    public static string? BuscarEnArgumentos(string[] args) => args.FirstOrDefault(a => Numero(a) != null);

    /// <summary>
    /// El número que marca un enlace, solo dígitos y '+': <c>tel:+52%2055-1234-5678</c> da
    /// <c>+525512345678</c> y <c>sip:5512345678@host;transport=tls</c> da <c>5512345678</c>.
    /// Null si el texto no es un enlace de nuestros esquemas.
    /// </summary>
    public static string? Numero(string enlace)
    {
        int dosPuntos = enlace.IndexOf(':');
        if (dosPuntos < 0 || !Esquemas.Contains(enlace[..dosPuntos].ToLowerInvariant())) return null;
        // Lo que va antes del host (sip) o de los parámetros (tel)
        string usuario = Uri.UnescapeDataString(enlace[(dosPuntos + 1)..]).Split('@', ';', '?')[0];
        return new string(usuario.Where(c => char.IsDigit(c) || c == '+').ToArray());
    }
}
