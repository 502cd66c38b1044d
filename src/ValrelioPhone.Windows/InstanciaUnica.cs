using System.IO.Pipes;
using System.Text;

namespace TelroRex;

/// <summary>
/// Instancia única por usuario y sesión. Al segundo lanzamiento (típico: un tel:/sip: con
/// la ventana ya abierta) le pasa el enlace a la primera y se va, en vez de abrir otra ventana.
/// </summary>
public static class InstanciaUnica
{
    // El mutex y el nombre del tubo son por usuario Y por sesión: si no, dos cuentas de
    // Windows (o dos escritorios remotos) logeados a la vez se lo quitan el uno al otro.
    private static string Sufijo => $"{Environment.UserName}.{System.Diagnostics.Process.GetCurrentProcess().SessionId}";
    private static string NombreMutex => @"Local\VALRELIOPhone.Instancia." + Sufijo;
    private static string NombreTubo => "VALRELIOPhone.Enlace." + Sufijo;
    private static Mutex? _mutex;

    /// <summary>Devuelve true si somos la primera instancia (seguimos); false si ya había otra.</summary>
    public static bool EsPrimera()
    {
        // Ownership is requested on creation, and the static field keeps the mutex for the life of
        // the process.
        _mutex = new Mutex(true, NombreMutex, out bool creado);
        return creado;
    }

    /// <summary>Le pasa el enlace (o vacío) a la primera instancia. Devuelve false si no pudo.</summary>
    public static bool EnviarAPrimera(string mensaje)
    {
        try
        {
            using var cli = new NamedPipeClientStream(".", NombreTubo, PipeDirection.Out);
            // Waits 3 s for the first instance; a timeout returns false, which App ignores before
            // exiting anyway.
            cli.Connect(3000);
            byte[] bytes = Encoding.UTF8.GetBytes(mensaje ?? "");
            cli.Write(bytes, 0, bytes.Length);
            cli.Flush();
            return true;
        }
        catch { return false; }
    }

    /// <summary>Escucha en segundo plano; el tubo es local (\\.\) y per-usuario.</summary>
    public static void Escuchar(Action<string> alRecibir)
    {
        var hilo = new Thread(() =>
        {
            while (true)
            {
                try
                {
                    // One client at a time; a fresh server is created after every message.
                    using var srv = new NamedPipeServerStream(NombreTubo, PipeDirection.In,
                        1, PipeTransmissionMode.Byte, PipeOptions.None);
                    srv.WaitForConnection();
                    using var ms = new MemoryStream();
                    // Reads until the client closes, so each connection carries exactly one
                    // message.
                    srv.CopyTo(ms);
                    string msg = Encoding.UTF8.GetString(ms.ToArray()).Trim();
                    // Cut to 2048 characters after trimming.
                    if (msg.Length > 2048) msg = msg[..2048]; // por si acaso
                    alRecibir?.Invoke(msg);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(">>> instancia unica: " + ex.Message);
                    // The pause keeps a failure that repeats from spinning the thread.
                    Thread.Sleep(500);
                }
            }
        }) { IsBackground = true, Name = "VALRELIO-Enlaces" };
        hilo.Start();
    }
}
