using System.Net.Http;
using System.Text.Json;
using TelroRex.Alta;

namespace TelroRex.Prov;

public sealed class EstadoDid
{
    public string Estado { get; set; } = "";
    public string Etiqueta { get; set; } = "";
}

public sealed class CiudadDid
{
    public string Ciudad { get; set; } = "";
    public string Etiqueta { get; set; } = "";
}

public sealed class NumeroDisponible
{
    public string Numero { get; set; } = "";
}

/// <summary>Un dato de identificación que le falta al cliente (respuesta 428).</summary>
public sealed class Faltante
{
    public string Etiqueta { get; set; } = "";
}

public sealed class ResultadoCompra
{
    public bool Ok { get; set; }
    /// <summary>Estado HTTP; 0 si no se pudo llegar al servidor.</summary>
    public int Codigo { get; set; }
    public string Numero { get; set; } = "";
    public string ProximoCobro { get; set; } = "";
    /// <summary>"completo": se configuran la línea y las rutas del número; "ruta": solo la ruta de entrada.</summary>
    public string Modo { get; set; } = "";
    /// <summary>El texto del servidor.</summary>
    public string Mensaje { get; set; } = "";
    public List<Faltante> Faltantes { get; set; } = new();
}

/// <summary>
/// Números directos en la API de VALRELIO. Cada llamada identifica la cuenta (su socid) ante el
/// servidor. Una lista que no llega (error o sin conexión) vuelve vacía: la ventana lo muestra
/// como que no hay nada disponible.
/// </summary>
public static class DidApi
{
    public static Task<List<EstadoDid>> Estados(CuentaSip cuenta) =>
        Lista<EstadoDid>(cuenta, "dids/estados", "estados");

    public static Task<List<CiudadDid>> Ciudades(CuentaSip cuenta, string estado) =>
        Lista<CiudadDid>(cuenta, "dids/ciudades?estado=" + Uri.EscapeDataString(estado), "ciudades");

    /// <summary>Hasta <paramref name="limite"/> números libres, en orden, después de <paramref name="despues"/> (el último ya mostrado, o null).</summary>
    public static Task<List<NumeroDisponible>> Disponibles(CuentaSip cuenta, string estado, string ciudad, int limite, string? despues) =>
        Lista<NumeroDisponible>(cuenta, $"dids/disponibles?estado={Uri.EscapeDataString(estado)}&ciudad={Uri.EscapeDataString(ciudad)}"
            + $"&limite={limite}&despues={Uri.EscapeDataString(despues ?? "")}", "numeros");

    public static async Task<ResultadoCompra> Comprar(CuentaSip cuenta, string numero)
    {
        var r = await ClientesApiClient.Enviar(HttpMethod.Post, "dids/comprar", new { numero }, cuenta.Socid);
        var resultado = r.Data.Deserialize<ResultadoCompra>(JsonSerializerOptions.Web) ?? new();
        resultado.Ok = r.Ok;
        resultado.Codigo = r.Code;
        return resultado;
    }

    private static async Task<List<T>> Lista<T>(CuentaSip cuenta, string ruta, string clave)
    {
        var r = await ClientesApiClient.Enviar(HttpMethod.Get, ruta, null, cuenta.Socid);
        return (r.Ok ? r.Data[clave].Deserialize<List<T>>(JsonSerializerOptions.Web) : null) ?? new();
    }
}
