using System.IO;
using System.Windows;
using TelroRex.Prov;

namespace TelroRex;

public partial class App : Application
{
    // dónde quedó (o debería quedar) el log del programa
    public static string RutaLog { get; private set; } = "";

    /// <summary>Enlace con el que se abrió esta instancia (cold start por tel:/sip:).</summary>
    public static string? EnlacePendiente { get; set; }

    protected override void OnStartup(StartupEventArgs e)
    {
        // Hooks de Velopack: se ejecutan según el CLI con el que Setup/Update llamó a
        // nuestro exe; cualquier otro arranque es la app normal y sigue su camino.
        Velopack.VelopackApp.Build()
            .OnBeforeUninstallFastCallback(_ => { try { EnlacesWindows.Desregistrar(); } catch { } })
            .Run();

        // Enlace con el que llega el lanzamiento (cold start por tel:/sip:), si lo hay
        string? enlace = EnlaceMarcado.BuscarEnArgumentos(e.Args);

        // Instancia única (en la sesión de Windows): los enlaces entrantes aterrizan en
        // la ventana que ya está abierta, por ejemplo un click para llamar estando en
        // la barra de tareas. Si ya hay una, le pasamos el enlace y salimos.
        if (!InstanciaUnica.EsPrimera())
        {
            // An empty string is still sent when there is no link, so the running instance always
            // gets a connection.
            InstanciaUnica.EnviarAPrimera(enlace ?? "");
            // Exits before the log is opened with append: false, so a second launch never
            // truncates the running instance's log or shows a second window.
            Environment.Exit(0);
            return;
        }
        EnlacePendiente = enlace;

        // Almacén seguro de la cuenta, antes de que cargue nada de la capa de datos.
        AlmacenSeguro.Configurar(new AlmacenDpapi());

        base.OnStartup(e);

        // Log a archivo en lugar de consola: con un stdout sin consumidor, Console.Write
        // puede fallar durante el arranque.
        try
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VALRELIO", "Phone");
            Directory.CreateDirectory(dir);
            RutaLog = Path.Combine(dir, "valrelio.log");
            // append: false means the log only ever holds the current run.
            Console.SetOut(new StreamWriter(RutaLog, append: false) { AutoFlush = true });
            Console.WriteLine($"=== VALRELIO Phone Windows :: {DateTime.Now:yyyy-MM-dd HH:mm:ss} ===");
            Console.WriteLine(">>> version instalada: " + Actualizador.VersionActual);
        }
        catch { /* sin log a archivo; no es bloqueante */ }

        try { EnlacesWindows.Registrar(); }
        catch (Exception ex) { Console.WriteLine(">>> enlaces: " + ex.Message); }

        // Instancia única en marcha: aquí llegan clicks de llamada (tel:/sip:) de otras
        // apps con la ventana ya abierta.
        InstanciaUnica.Escuchar(msg => Dispatcher.BeginInvoke(() =>
        {
            // With the window loaded, every message is passed on, even an empty one; before that,
            // only non-empty links are kept, and a later one replaces an earlier one.
            if (Current?.MainWindow is MainWindow w && w.IsLoaded)
                w.RecibirEnlace(msg);
            else if (!string.IsNullOrEmpty(msg))
                EnlacePendiente = msg; // queda para cuando cargue la ventana
        }));

        DispatcherUnhandledException += (s, ev) =>
        {
            Console.WriteLine($">>> EXCEPCION NO ATENDIDA: {ev.Exception}");
            MessageBox.Show("Ocurrio un error inesperado. El detalle quedo en el archivo de registro.",
                "VALRELIO Phone", MessageBoxButton.OK, MessageBoxImage.Warning);
            // Marking it handled keeps the app running after the dialog instead of letting WPF
            // close it.
            ev.Handled = true;
        };
    }
}
