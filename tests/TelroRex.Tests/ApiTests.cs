/*
 * Runs the app's clients from start to finish over real HTTP against the ApiValrelio server, which
 * runs in this process. ServidorDePrueba starts that server on a free loopback port. It then
 * points VALRELIO_API_URL at the server, which ClientesApiClient reads again on every call. All
 * tests in ApiTests share one fixture and its Datos, so what one test changes stays for the rest.
 * The purchase test buys Guadalajara numbers and raises Ana's saldo. The paging test counts only
 * Ciudad de México numbers, so the two don't clash.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
using ApiValrelio;
using Microsoft.AspNetCore.Builder;
using TelroRex.Alta;
using TelroRex.Prov;
using Xunit;

namespace TelroRex.Tests;

/// <summary>El stand-in de la API en este proceso, en un puerto libre de loopback, y la app apuntando a él.</summary>
public sealed class ServidorDePrueba : IAsyncLifetime
{
    public Datos Datos { get; } = new();
    private WebApplication? _app;

    public async Task InitializeAsync()
    {
        // Setting urls keeps the server off its default port 5080, and port 0 lets the system pick
        // a free one. After StartAsync, Urls holds the address that was actually bound.
        _app = ServidorApi.Crear(["--urls", "http://127.0.0.1:0"], Datos);
        await _app.StartAsync();
        Environment.SetEnvironmentVariable("VALRELIO_API_URL", _app.Urls.First() + "/");
    }

    public async Task DisposeAsync() => await _app!.DisposeAsync();
}

/// <summary>DPAPI es solo de Windows: las pruebas cifran con AES y una clave de la corrida.</summary>
sealed class AlmacenDePrueba : IAlmacenSeguro
{
    /// <summary>
    /// Aes.Create makes a new key for each instance, so only the same AlmacenDePrueba object can
    /// read back what it wrote.
    /// </summary>
    private readonly Aes _aes = Aes.Create();
    public byte[] Proteger(byte[] plano) => _aes.EncryptCbc(plano, new byte[16]);
    public byte[] Desproteger(byte[] cifrado) => _aes.DecryptCbc(cifrado, new byte[16]);
}

public class ApiTests(ServidorDePrueba servidor) : IClassFixture<ServidorDePrueba>
{
    private const string Ana = "ana.lopez@ejemplo.mx";
    /// <summary>
    /// Socid 101 matches Ana in Datos, and DidApi sends it in the X-Socid header.
    /// </summary>
    private static readonly CuentaSip CuentaAna = new() { Email = Ana, Socid = 101, Nombre = "Ana López" };

    [Fact]
    public async Task Vincular_ConCorreoYCodigo_GuardaLaCuentaCifrada()
    {
        var desconocido = await ClientesApiClient.Verificar("nadie@ejemplo.mx");
        // An unknown email reaches the non-success branch of Enviar, which reads motivo from the
        // body.
        Assert.Equal((false, 404, "no_encontrado"), (desconocido.Ok, desconocido.Code, desconocido.Motivo));

        var r = await ClientesApiClient.Verificar(Ana);
        Assert.True(r.Ok);
        Assert.Equal((101, "Ana López"), ((int)r.Data["socid"]!, (string)r.Data["nombre"]!));

        Assert.True((await ClientesApiClient.OtpEmailSolicitar(Ana, "Ana López")).Ok);
        // The server only prints the code to its console, so the test reads it straight from the
        // shared Buzon.
        string codigo = servidor.Datos.Buzon[Ana].Codigo;
        // This always picks a code that differs from the real one: if the code is 000000, the test
        // sends 000001.
        string otro = codigo == "000000" ? "000001" : "000000";
        var mal = await ClientesApiClient.OtpEmailValidar(Ana, otro);
        Assert.Equal((false, "incorrecto"), (mal.Ok, mal.Motivo));
        Assert.NotEmpty(mal.Error);
        var bien = await ClientesApiClient.OtpEmailValidar(Ana, codigo);
        Assert.True(bien.Ok);

        // This must come before any AccountStore write, because AlmacenSeguro throws while it is
        // not configured.
        AlmacenSeguro.Configurar(new AlmacenDePrueba());
        string carpeta = Directory.CreateTempSubdirectory().FullName;
        new AccountStore(carpeta).GuardarCliente(Ana, (int)bien.Data["socid"]!, (string)bien.Data["nombre"]!);

        // A fresh AccountStore loads cuenta.dat in its constructor, which proves the saved data
        // survives a round trip through the encryption.
        var cuenta = new AccountStore(carpeta).Cuenta;
        Assert.Equal((Ana, 101, "Ana López"), (cuenta!.Email, cuenta.Socid, cuenta.Nombre));
        Assert.DoesNotContain("ana.lopez", File.ReadAllText(Path.Combine(carpeta, "cuenta.dat")));
    }

    [Fact]
    public async Task ServidorInalcanzable_DaCodigo0YUnError()
    {
        // Binding port 0 and then stopping leaves a port with nothing listening, so the request
        // fails with HttpRequestException and Code stays 0.
        var puerto = new TcpListener(System.Net.IPAddress.Loopback, 0);
        puerto.Start();
        string url = $"http://127.0.0.1:{((System.Net.IPEndPoint)puerto.LocalEndpoint).Port}/";
        puerto.Stop();

        // The fixture's URL is restored in finally so that later tests in the class still reach
        // the server.
        string? antes = Environment.GetEnvironmentVariable("VALRELIO_API_URL");
        Environment.SetEnvironmentVariable("VALRELIO_API_URL", url);
        try
        {
            var r = await ClientesApiClient.Verificar(Ana);
            Assert.Equal((false, 0), (r.Ok, r.Code));
            Assert.NotEmpty(r.Error);

            Assert.Empty(await DidApi.Estados(CuentaAna));
            // Data is an empty JsonObject here, so Comprar deserializes a ResultadoCompra with its
            // defaults and then sets Ok to false and Codigo to 0.
            var compra = await DidApi.Comprar(CuentaAna, "+525541000000");
            Assert.Equal((false, 0), (compra.Ok, compra.Codigo));
        }
        finally { Environment.SetEnvironmentVariable("VALRELIO_API_URL", antes); }
    }

    [Fact]
    public async Task Numeros_PorEstadoYCiudad_De25En25()
    {
        var estado = Assert.Single(await DidApi.Estados(CuentaAna), e => e.Estado == "Ciudad de México");
        Assert.Equal("Ciudad de México (30 libres)", estado.Etiqueta);
        var ciudad = Assert.Single(await DidApi.Ciudades(CuentaAna, estado.Estado));

        var primera = await DidApi.Disponibles(CuentaAna, estado.Estado, ciudad.Ciudad, 25, null);
        Assert.Equal(25, primera.Count);
        var segunda = await DidApi.Disponibles(CuentaAna, estado.Estado, ciudad.Ciudad, 25, primera[^1].Numero);
        // 30 numbers minus the first page of 25 leaves 5 after the last number shown.
        Assert.Equal(5, segunda.Count);
        Assert.Equal(30, primera.Concat(segunda).Select(n => n.Numero).Distinct().Count());
    }

    [Fact]
    public async Task Comprar_RevisaIdentificacionSaldoYDisponibilidad()
    {
        var bruno = new CuentaSip { Email = "bruno.diaz@ejemplo.mx", Socid = 102, Nombre = "Bruno Díaz" };
        var numeros = await DidApi.Disponibles(CuentaAna, "Jalisco", "Guadalajara", 25, null);

        // Bruno has only curp, so he fails at the identification check (428), which comes before
        // the saldo check.
        var sinIdentificacion = await DidApi.Comprar(bruno, numeros[0].Numero);
        Assert.Equal(428, sinIdentificacion.Codigo);
        Assert.Equal(["Identificación oficial (INE)", "Comprobante de domicilio"], sinIdentificacion.Faltantes.Select(f => f.Etiqueta));

        // Ana's identification is complete, but her Saldo starts at 0, below the price of 150, so
        // the server answers 402.
        Assert.Equal(402, (await DidApi.Comprar(CuentaAna, numeros[0].Numero)).Codigo);

        // 1000 covers two purchases: 1000 − 150 = 850, then 850 − 150 = 700.
        servidor.Datos.Clientes.Single(c => c.Socid == 101).Saldo = 1000m;
        var compra = await DidApi.Comprar(CuentaAna, numeros[0].Numero);
        Assert.True(compra.Ok);
        Assert.Equal((numeros[0].Numero, DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"), "completo"), (compra.Numero, compra.ProximoCobro, compra.Modo));

        Assert.Equal(409, (await DidApi.Comprar(CuentaAna, numeros[0].Numero)).Codigo);
        // Ana already owns a number, so her next purchase returns modo ruta instead of completo.
        Assert.Equal("ruta", (await DidApi.Comprar(CuentaAna, numeros[1].Numero)).Modo);
    }
}
