using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TelroRex;

/// <summary>
/// Ventana modal dentro de la ventana: un velo oscurece el fondo mientras está al frente.
/// Variantes: un aviso con un botón, una pregunta de sí o no (con dos) y el cuadro de "acerca de".
/// </summary>
public partial class Modal : UserControl
{
    /// <summary>
    /// Action for the OK button. It is null for the single-button variants. It is cleared before it
    /// runs, so it runs at most once per showing.
    /// </summary>
    private Action? _alAceptar;

    public Modal() => InitializeComponent();

    /// <summary>Aviso con un único botón que cierra.</summary>
    public void Aviso(string titulo, string cuerpo, string boton = "Entendido")
    {
        Preparar(titulo, cuerpo);
        BtnModalOk.Content = boton;
        BtnModalCancelar.Visibility = Visibility.Collapsed;
        _alAceptar = null;
        Mostrar();
    }

    /// <summary>Pregunta de sí o no. Si acepta, ejecuta la acción.</summary>
    public void Confirmar(string titulo, string cuerpo, string botonOk, Action alAceptar)
    {
        Preparar(titulo, cuerpo);
        BtnModalOk.Content = botonOk;
        BtnModalCancelar.Visibility = Visibility.Visible;
        _alAceptar = alAceptar;
        Mostrar();
    }

    /// <summary>Cuadro de "acerca de": logo de la marca + versión, con un único botón que cierra.</summary>
    public void AcercaDe(string version)
    {
        Preparar("VALRELIO Phone", $"Versión {version}\n\nVoz cifrada con SRTP sobre TLS.\nVALRELIO Comunicaciones");

        // If the logo cannot be loaded, it just stays hidden. The version text and the button
        // still show.
        try
        {
            // En los temas claros va el logo negro.
            var ruta = Tema.Actual.EsOscuro ? "logo.png" : "logo_negro.png";
            ImgModalLogo.Source = new System.Windows.Media.Imaging.BitmapImage(
                new Uri($"pack://application:,,,/Assets/{ruta}", UriKind.Absolute));
            ImgModalLogo.Visibility = Visibility.Visible;
        }
        catch { ImgModalLogo.Visibility = Visibility.Collapsed; }

        BtnModalOk.Content = "Cerrar";
        BtnModalCancelar.Visibility = Visibility.Collapsed;
        _alAceptar = null;
        Mostrar();
    }

    private void AgregarEnlace(string texto, string url)
    {
        var b = new Button
        {
            Content = texto,
            Style = (Style)FindResource("Plano"),
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 8),
            Tag = url,
        };
        b.Click += (s, e) =>
        {
            if ((s as Button)?.Tag is not string u || string.IsNullOrEmpty(u)) return;
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(u) { UseShellExecute = true }); }
            catch (Exception ex) { Console.WriteLine($">>> enlace: {ex.Message}"); }
        };
        PanelEnlaces.Children.Add(b);
    }

    /// <summary>
    /// Every variant starts here, so a logo or links left from the previous showing are hidden. An
    /// empty body collapses the body text instead of leaving a blank gap.
    /// </summary>
    private void Preparar(string titulo, string cuerpo)
    {
        TxtModalTitulo.Text = titulo ?? "";
        TxtModalCuerpo.Text = cuerpo ?? "";
        TxtModalCuerpo.Visibility = string.IsNullOrEmpty(cuerpo) ? Visibility.Collapsed : Visibility.Visible;
        ImgModalLogo.Visibility = Visibility.Collapsed;
        PanelEnlaces.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The control appears at once and only the veil fades in, from 0 to 1 over 120 ms.
    /// </summary>
    private void Mostrar()
    {
        Visibility = Visibility.Visible;
        Velo.BeginAnimation(OpacityProperty, new DoubleAnimation(0.0, 1.0, TimeSpan.FromMilliseconds(120)));
    }

    public void Ocultar() => Visibility = Visibility.Collapsed;

    /// <summary>
    /// The modal is hidden and the field cleared before the action is invoked. An action that opens
    /// a new Confirmar on this same modal therefore keeps its own action and stays visible.
    /// </summary>
    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        Ocultar();
        var accion = _alAceptar;
        _alAceptar = null;
        accion?.Invoke();
    }

    /// <summary>
    /// The pending action is dropped so a later OK cannot run it.
    /// </summary>
    private void BtnCancelar_Click(object sender, RoutedEventArgs e)
    {
        _alAceptar = null;
        Ocultar();
    }
}
