using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TelroRex.Alta;

/// <summary>Respuesta de la API de VALRELIO.</summary>
public sealed class RespuestaApi
{
    public bool Ok { get; init; }
    /// <summary>Estado HTTP; 0 si no se pudo llegar al servidor.</summary>
    public int Code { get; init; }
    /// <summary>Por qué se negó el servidor: no_encontrado, incorrecto, expirado…</summary>
    public string Motivo { get; init; } = "";
    /// <summary>Texto para mostrar al usuario; nunca vacío si Ok es false.</summary>
    public string Error { get; init; } = "";
    /// <summary>El cuerpo de la respuesta.</summary>
    public JsonObject Data { get; init; } = new();
}

/// <summary>
/// Clientes en la API de VALRELIO: verificar un correo, pedir el código que se manda por correo
/// y validarlo. Aquí están también la dirección de la API y el cliente HTTP que usa DidApi.
/// </summary>
public static class ClientesApiClient
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    /// <summary>La variable VALRELIO_API_URL o, si no está, el stand-in de stubs/ en este equipo.</summary>
    private static Uri Base => new(Environment.GetEnvironmentVariable("VALRELIO_API_URL") ?? "http://localhost:5080/");

    public static Task<RespuestaApi> Verificar(string email) =>
        Enviar(HttpMethod.Post, "clientes/verificar", new { email });

    /// <summary>Manda al correo un código de 6 dígitos.</summary>
    public static Task<RespuestaApi> OtpEmailSolicitar(string email, string nombre) =>
        Enviar(HttpMethod.Post, "clientes/otp-email/solicitar", new { email, nombre });

    public static Task<RespuestaApi> OtpEmailValidar(string email, string codigo) =>
        Enviar(HttpMethod.Post, "clientes/otp-email/validar", new { email, codigo });

    /// <summary>Petición a la API; con socid, identifica la cuenta ante el servidor.</summary>
    internal static async Task<RespuestaApi> Enviar(HttpMethod metodo, string ruta, object? cuerpo, int socid = 0)
    {
        using var peticion = new HttpRequestMessage(metodo, new Uri(Base, ruta));
        if (cuerpo != null) peticion.Content = JsonContent.Create(cuerpo);
        if (socid > 0) peticion.Headers.Add("X-Socid", socid.ToString());
        try
        {
            using var r = await Http.SendAsync(peticion);
            string texto = await r.Content.ReadAsStringAsync();
            JsonObject data;
            try { data = JsonNode.Parse(texto) as JsonObject ?? new(); }
            catch (JsonException) { data = new(); }

            int code = (int)r.StatusCode;
            if (r.IsSuccessStatusCode) return new RespuestaApi { Ok = true, Code = code, Data = data };
            string mensaje = data["mensaje"]?.ToString() ?? "";
            return new RespuestaApi
            {
                Code = code,
                Data = data,
                Motivo = data["motivo"]?.ToString() ?? "",
                Error = mensaje.Length > 0 ? mensaje : $"El servidor respondió con un error ({code}). Intenta de nuevo.",
            };
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            Console.WriteLine($">>> api {ruta}: {ex.Message}");
            return new RespuestaApi { Error = "No pudimos conectar con VALRELIO. Revisa tu conexión e intenta de nuevo." };
        }
    }
}
