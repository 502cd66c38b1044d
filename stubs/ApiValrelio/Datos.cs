// Stand-in del servidor de VALRELIO: sus clientes, el inventario de números y el buzón de
// correos que no se mandan, todo en memoria.
namespace ApiValrelio;

public sealed class Cliente
{
    public required int Socid { get; init; }
    public required string Email { get; init; }
    public required string Nombre { get; init; }
    /// <summary>Datos de identificación que pide la compra de un número (campo → valor).</summary>
    public required Dictionary<string, string> Identificacion { get; init; }
    /// <summary>Es cobro: empieza en 0 y solo lo cambia la llamada de una prueba en su propio proceso.</summary>
    public decimal Saldo { get; set; }
}

public sealed class NumeroDid
{
    public required string Estado { get; init; }
    public required string Ciudad { get; init; }
    public required string Numero { get; init; }
    /// <summary>Socid del cliente que lo compró; 0 si está libre.</summary>
    public int Dueno { get; set; }
}

/// <summary>Un correo con código, en lugar del que mandaría el servicio de correo.</summary>
public sealed record Correo(string Para, string Codigo, DateTime Vence);

public sealed class Datos
{
    public const decimal PrecioNumero = 150m;

    /// <summary>La identificación completa de un cliente: campo → etiqueta.</summary>
    public static readonly Dictionary<string, string> CamposIdentificacion = new()
    {
        ["curp"] = "CURP",
        ["ine"] = "Identificación oficial (INE)",
        ["domicilio"] = "Comprobante de domicilio",
    };

    public List<Cliente> Clientes { get; } =
    [
        new() { Socid = 101, Email = "ana.lopez@ejemplo.mx", Nombre = "Ana López",
                Identificacion = new() { ["curp"] = "LOPA800101MDFPRN09", ["ine"] = "1234567890123", ["domicilio"] = "Av. Reforma 10, CDMX" } },
        new() { Socid = 102, Email = "bruno.diaz@ejemplo.mx", Nombre = "Bruno Díaz",
                Identificacion = new() { ["curp"] = "DIAB850505HJCZRR02" } },
    ];

    public List<NumeroDid> Numeros { get; } =
    [
        .. Serie("Ciudad de México", "Ciudad de México", 5541000000, 30),
        .. Serie("Jalisco", "Guadalajara", 3338000000, 6),
        .. Serie("Jalisco", "Zapopan", 3339000000, 4),
        .. Serie("Nuevo León", "Monterrey", 8182000000, 5),
    ];

    /// <summary>El último correo con código de cada dirección, hasta que el código se usa.</summary>
    public Dictionary<string, Correo> Buzon { get; } = new(StringComparer.OrdinalIgnoreCase);

    public Cliente? PorEmail(string? email) =>
        Clientes.FirstOrDefault(c => string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase));

    private static IEnumerable<NumeroDid> Serie(string estado, string ciudad, long primero, int cuantos) =>
        Enumerable.Range(0, cuantos).Select(i => new NumeroDid { Estado = estado, Ciudad = ciudad, Numero = $"+52{primero + i * 7}" });
}
