// Stand-in del servidor de VALRELIO: las rutas que usa la app (clientes/ y dids/). El inicio de
// sesión por correo es un stand-in simple: el correo con el código se imprime en la consola.
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;

namespace ApiValrelio;

public sealed record PeticionCliente(string? Email, string? Nombre, string? Codigo);
public sealed record PeticionCompra(string? Numero);

public static class ServidorApi
{
    public static WebApplication Crear(string[] args, Datos datos)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://localhost:5080");
        var app = builder.Build();

        app.MapPost("/clientes/verificar", (PeticionCliente p) =>
            datos.PorEmail(p.Email) is { } c ? Results.Ok(new { socid = c.Socid, nombre = c.Nombre }) : NoEncontrado());

        app.MapPost("/clientes/otp-email/solicitar", (PeticionCliente p) =>
        {
            if (datos.PorEmail(p.Email) is not { } c) return NoEncontrado();
            var correo = new Correo(c.Email, RandomNumberGenerator.GetInt32(1_000_000).ToString("D6"), DateTime.UtcNow.AddMinutes(10));
            lock (datos) datos.Buzon[c.Email] = correo;
            Console.WriteLine($"[correo] Para: {correo.Para} | Tu código de VALRELIO es {correo.Codigo}. Vale 10 minutos.");
            return Results.Ok(new { enviado = true });
        });

        app.MapPost("/clientes/otp-email/validar", (PeticionCliente p) =>
        {
            var c = datos.PorEmail(p.Email);
            lock (datos)
            {
                if (c == null || !datos.Buzon.TryGetValue(c.Email, out var correo) || correo.Codigo != p.Codigo)
                    return Negado(400, "incorrecto", "El código no coincide.");
                if (correo.Vence < DateTime.UtcNow) return Negado(410, "expirado", "El código venció.");
                datos.Buzon.Remove(c.Email); // un código se usa una vez
            }
            return Results.Ok(new { socid = c.Socid, nombre = c.Nombre });
        });

        IEnumerable<NumeroDid> Libres() => datos.Numeros.Where(n => n.Dueno == 0);

        app.MapGet("/dids/estados", () => new
        {
            estados = Libres().GroupBy(n => n.Estado).OrderBy(g => g.Key)
                .Select(g => new { estado = g.Key, etiqueta = $"{g.Key} ({g.Count()} libres)" }),
        });

        app.MapGet("/dids/ciudades", (string estado) => new
        {
            ciudades = Libres().Where(n => n.Estado == estado).GroupBy(n => n.Ciudad).OrderBy(g => g.Key)
                .Select(g => new { ciudad = g.Key, etiqueta = $"{g.Key} ({g.Count()} libres)" }),
        });

        app.MapGet("/dids/disponibles", (string estado, string ciudad, int limite, string? despues) => new
        {
            numeros = Libres()
                .Where(n => n.Estado == estado && n.Ciudad == ciudad && string.CompareOrdinal(n.Numero, despues ?? "") > 0)
                .OrderBy(n => n.Numero, StringComparer.Ordinal).Take(limite)
                .Select(n => new { numero = n.Numero }),
        });

        app.MapPost("/dids/comprar", (PeticionCompra p, [FromHeader(Name = "X-Socid")] int socid) =>
        {
            lock (datos)
            {
                var c = datos.Clientes.FirstOrDefault(x => x.Socid == socid);
                if (c == null) return Negado(403, "no_encontrado", "La cuenta no es de un cliente.");

                var n = datos.Numeros.FirstOrDefault(x => x.Numero == p.Numero);
                if (n == null || n.Dueno != 0) return Negado(409, "tomado", "Ese número ya no está libre.");

                var faltantes = Datos.CamposIdentificacion
                    .Where(k => string.IsNullOrEmpty(c.Identificacion.GetValueOrDefault(k.Key)))
                    .Select(k => new { campo = k.Key, etiqueta = k.Value }).ToList();
                if (faltantes.Count > 0)
                    return Results.Json(new { motivo = "identificacion", mensaje = "Falta completar tu identificación.", faltantes }, statusCode: 428);

                if (c.Saldo < Datos.PrecioNumero)
                    return Negado(402, "saldo", $"El número cuesta {Datos.PrecioNumero} y tu saldo es {c.Saldo}.");

                bool primero = !datos.Numeros.Any(x => x.Dueno == c.Socid);
                n.Dueno = c.Socid;
                c.Saldo -= Datos.PrecioNumero;
                return Results.Ok(new
                {
                    numero = n.Numero,
                    proximoCobro = DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"),
                    modo = primero ? "completo" : "ruta",
                });
            }
        });

        return app;
    }

    private static IResult NoEncontrado() => Negado(404, "no_encontrado", "No hay un cliente con ese correo.");

    private static IResult Negado(int estado, string motivo, string mensaje) =>
        Results.Json(new { motivo, mensaje }, statusCode: estado);
}
