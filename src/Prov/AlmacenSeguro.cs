namespace TelroRex.Prov;

/// <summary>Cifra y descifra lo que la capa de datos guarda en disco.</summary>
public interface IAlmacenSeguro
{
    byte[] Proteger(byte[] plano);
    byte[] Desproteger(byte[] cifrado);
}

/// <summary>
/// El único paso de la capa de datos para cifrar y descifrar. La app lo configura al arrancar
/// (DPAPI en Windows); sin configurar es un error: no hay respaldo en claro.
/// </summary>
public static class AlmacenSeguro
{
    private static IAlmacenSeguro? _almacen;

    public static void Configurar(IAlmacenSeguro almacen) => _almacen = almacen;

    public static byte[] Proteger(byte[] plano) => Actual.Proteger(plano);
    public static byte[] Desproteger(byte[] cifrado) => Actual.Desproteger(cifrado);

    private static IAlmacenSeguro Actual =>
        _almacen ?? throw new InvalidOperationException("AlmacenSeguro sin configurar: la cuenta no se guarda en claro.");
}
