/*
 * Checks how EnlaceMarcado reads tel:/sip: links from arguments and how one instance hands a link
 * to the first one.
 */
using Xunit;

namespace TelroRex.Tests;

public class EnlacesTests
{
    [Fact]
    public void BuscarEnArgumentos_DaElPrimerEnlace_ONull()
    {
        Assert.Equal("sip:5512345678@voz.ejemplo", EnlaceMarcado.BuscarEnArgumentos(["--minimizado", "sip:5512345678@voz.ejemplo", "tel:1"]));
        // The text before the first ':' is "https", which is not one of the schemes, so no
        // argument counts as a link.
        Assert.Null(EnlaceMarcado.BuscarEnArgumentos(["--minimizado", "https://ejemplo.mx/tel:1"]));
    }

    [Theory]
    [InlineData("tel:+52%2055-1234-5678", "+525512345678")]
    [InlineData("SIP:5512345678@host;transport=tls", "5512345678")]
    public void Numero_LeeElNumeroDelEnlace(string enlace, string numero) =>
        Assert.Equal(numero, EnlaceMarcado.Numero(enlace));

    [Fact]
    public async Task SegundaInstancia_LePasaElEnlaceALaPrimera()
    {
        // Within this process, only the first call reports being the first instance.
        Assert.True(InstanciaUnica.EsPrimera());
        Assert.False(InstanciaUnica.EsPrimera());

        var recibido = new TaskCompletionSource<string>();
        InstanciaUnica.Escuchar(msg => recibido.TrySetResult(msg));
        Assert.True(InstanciaUnica.EnviarAPrimera("tel:+525512345678"));
        Assert.Equal("tel:+525512345678", await recibido.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }
}
