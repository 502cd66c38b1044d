using System.Text.Json;

namespace TelroRex.Prov;

/// <summary>La cuenta de cliente a la que está vinculado este equipo.</summary>
public sealed class CuentaSip
{
    public string Email { get; set; } = "";
    public int Socid { get; set; }
    public string Nombre { get; set; } = "";
}

/// <summary>Guarda la cuenta vinculada, cifrada con AlmacenSeguro, en un archivo de su carpeta.</summary>
public sealed class AccountStore
{
    private readonly string _ruta;

    /// <summary>La cuenta vinculada, o null si el equipo no tiene ninguna.</summary>
    public CuentaSip? Cuenta { get; private set; }

    public AccountStore(string carpeta)
    {
        _ruta = Path.Combine(carpeta, "cuenta.dat");
        if (File.Exists(_ruta))
            Cuenta = JsonSerializer.Deserialize<CuentaSip>(AlmacenSeguro.Desproteger(File.ReadAllBytes(_ruta)));
    }

    public void GuardarCliente(string email, int socid, string nombre)
    {
        var cuenta = new CuentaSip { Email = email, Socid = socid, Nombre = nombre };
        File.WriteAllBytes(_ruta, AlmacenSeguro.Proteger(JsonSerializer.SerializeToUtf8Bytes(cuenta)));
        Cuenta = cuenta;
    }
}
