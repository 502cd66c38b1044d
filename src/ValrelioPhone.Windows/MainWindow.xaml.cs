using System.ComponentModel;
using System.Windows;
using TelroRex.Prov;

namespace TelroRex;

/// <summary>
/// Ventana principal: la cuenta vinculada, el número donde aterrizan los enlaces tel:/sip:, el tema,
/// y la bandeja, que la mantiene viva al cerrarla.
/// </summary>
public partial class MainWindow : Window
{
    // La misma carpeta del log (App): %APPDATA%\VALRELIO\Phone
    private static readonly string Carpeta =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VALRELIO", "Phone");
    private static string RutaTema => Path.Combine(Carpeta, "tema.txt");

    private readonly AccountStore _store;
    private readonly Bandeja _bandeja;
    private bool _saliendo;

    public MainWindow()
    {
        InitializeComponent();

        Tema.Aplicar(Tema.PorId(File.Exists(RutaTema) ? File.ReadAllText(RutaTema).Trim() : ""));
        CmbTema.ItemsSource = Tema.Todos;
        CmbTema.SelectedItem = Tema.Actual;
        CmbTema.SelectionChanged += (_, _) =>
        {
            if (CmbTema.SelectedItem is not Tema t) return;
            Tema.Aplicar(t);
            File.WriteAllText(RutaTema, t.Id);
        };

        _store = new AccountStore(Carpeta);
        MostrarCuenta();

        _bandeja = new Bandeja(this) { AlSalir = Salir };

        // El enlace con el que se abrió la app (cold start), si lo hubo.
        Loaded += (_, _) =>
        {
            string? enlace = App.EnlacePendiente;
            App.EnlacePendiente = null;
            if (enlace != null) RecibirEnlace(enlace);
        };
    }

    /// <summary>Trae la ventana al frente y, si el mensaje es un enlace tel:/sip:, pone su número.</summary>
    public void RecibirEnlace(string msg)
    {
        _bandeja.Restaurar();
        string? numero = EnlaceMarcado.Numero(msg);
        if (!string.IsNullOrEmpty(numero)) TxtNumero.Text = numero;
    }

    private void MostrarCuenta() =>
        TxtCuenta.Text = _store.Cuenta is { } c
            ? $"Cuenta vinculada: {c.Nombre} ({c.Email})"
            : "Este equipo no está vinculado a ninguna cuenta.";

    // Cerrar la ventana la esconde en la bandeja; solo "Salir" del menú de la bandeja cierra la app.
    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        if (_saliendo) return;
        e.Cancel = true;
        Hide();
        _bandeja.Avisar("VALRELIO Phone", "Sigue funcionando en la bandeja. Para cerrarlo, usa Salir en su menú.");
    }

    private void Salir()
    {
        _saliendo = true;
        _bandeja.Dispose();
        Application.Current.Shutdown();
    }

    private void BtnVincular_Click(object sender, RoutedEventArgs e)
    {
        var v = new VentanaVincular(_store) { Owner = this };
        v.ShowDialog();
        if (v.Vinculado) MostrarCuenta();
    }

    private void BtnComprar_Click(object sender, RoutedEventArgs e)
    {
        if (_store.Cuenta is not { } cuenta)
        {
            ModalVentana.Aviso("Vincula tu cuenta", "Para comprar un número, primero vincula este equipo a tu cuenta.");
            return;
        }
        new VentanaDid(cuenta) { Owner = this }.ShowDialog();
    }

    private void BtnPredeterminada_Click(object sender, RoutedEventArgs e)
    {
        if (EnlacesWindows.SomosPredeterminados())
            ModalVentana.Aviso("Todo listo", "VALRELIO Phone ya es tu aplicación de llamadas predeterminada.");
        else
            ModalVentana.Confirmar("Aplicación predeterminada",
                "Para que los enlaces de llamada abran VALRELIO Phone, elígelo en Aplicaciones predeterminadas de Windows.",
                "Abrir configuración", EnlacesWindows.AbrirConfiguracion);
    }

    private void BtnAcercaDe_Click(object sender, RoutedEventArgs e) => ModalVentana.AcercaDe(Actualizador.VersionActual);
}
