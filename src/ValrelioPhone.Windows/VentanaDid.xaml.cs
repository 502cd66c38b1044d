/*
 * Runs the three-step purchase of a direct number: loading the window fetches states, picking a
 * state fetches its cities, and picking a city fetches a first page of 25 numbers. "Ver más" then
 * appends further pages, using the last listed number as the cursor. Each city, list or refresh
 * request takes a new value of the shared _consulta counter and drops its reply if the counter
 * moved meanwhile, so a late answer never overwrites a newer choice. Contratar sends the selected
 * number to DidApi.Comprar. Success sets Compro and turns the window into a confirmation. A 402,
 * 409 or 428 each gets its own message: 409 also reloads the list, and 428 turns the button into a
 * contact link.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using TelroRex.Prov;

namespace TelroRex;

/// <summary>
/// Comprar un número directo.
///
/// Tres pasos que van apareciendo uno debajo del otro:
///   1. lista de ESTADOS que tienen números libres,
///   2. lista de CIUDADES de ese estado,
///   3. los NÚMEROS de esa ciudad.
///
/// Y al elegir uno, el botón Contratar: sin saldo suficiente llega un 402, un número que otro se llevó
/// a tiempo manda un 409, y si faltan datos de identificación del cliente la API manda un 428 con
/// qué falta; en ese caso lo decimos y apuntamos a WhatsApp, que es donde se resuelve.
/// </summary>
public partial class VentanaDid
{
    /// <summary>
    /// The account passed to every DidApi call; it is fixed for the window's lifetime.
    /// </summary>
    private readonly CuentaSip _cuenta;
    /// <summary>
    /// Set as the list's ItemsSource in the constructor, so adding or clearing here changes what is
    /// shown.
    /// </summary>
    private readonly ObservableCollection<NumeroDisponible> _numeros = new();

    /// <summary>Sube con cada consulta de ciudades o de la lista de números: una respuesta que llega cuando ya se eligió otra cosa se descarta.</summary>
    private int _consulta;

    /// <summary>True si al cerrar se compró algún número: así el llamador sabe si tiene que volver a pedir la lista.</summary>
    public bool Compro { get; private set; }

    public VentanaDid(CuentaSip cuenta)
    {
        InitializeComponent();
        _cuenta = cuenta;
        ListaNumeros.ItemsSource = _numeros;
        // States load only once the window has loaded, after InitializeComponent has created the
        // controls.
        Loaded += async (_, _) => await CargarEstados();
    }

    // ---- Datos ---------------------------------------------------------------------------

    private void MostrarError(string msg)
    {
        TxtError.Text = msg ?? "";
        TxtError.Visibility = string.IsNullOrEmpty(msg) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// The city combo comes back enabled only if it has items, and Contratar only if a number is
    /// selected.
    /// </summary>
    private void Ocupado(bool si, string leyenda = null)
    {
        CmbEstado.IsEnabled = !si;
        CmbCiudad.IsEnabled = !si && CmbCiudad.Items.Count > 0;
        BtnContratar.IsEnabled = !si && ListaNumeros.SelectedItem != null;
        if (leyenda != null) TxtEstadoLista.Text = leyenda;
    }

    private async Task CargarEstados()
    {
        MostrarError(null);
        TxtEstadoLista.Text = "Consultando estados disponibles…";
        TxtEstadoLista.Visibility = Visibility.Visible;

        var estados = await DidApi.Estados(_cuenta);
        // With no states the combo keeps no items, so the flow stops at step 1 with only the
        // message.
        if (estados.Count == 0)
        {
            TxtEstadoLista.Text = "No hay números disponibles en este momento.";
            return;
        }
        CmbEstado.ItemsSource = estados;
        CmbEstado.DisplayMemberPath = "Etiqueta";
        TxtEstadoLista.Text = "Elige un estado para ver los números.";
    }

    private async void CmbEstado_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (CmbEstado.SelectedItem is not EstadoDid est) return;

        // Resets steps 2 and 3; setting the city source to null raises a city change that finds no
        // CiudadDid and returns early.
        _numeros.Clear();
        BtnVerMas.Visibility = Visibility.Collapsed;
        CmbCiudad.ItemsSource = null;
        CmbCiudad.IsEnabled = false;
        BtnContratar.IsEnabled = false;
        MostrarError(null);
        TxtEstadoLista.Text = "Consultando ciudades…";
        TxtEstadoLista.Visibility = Visibility.Visible;

        // Example: state A takes value 4, then the user picks B (value 5) before A answers; A's
        // reply sees 4 != 5 and is ignored.
        var consulta = ++_consulta;
        var ciudades = await DidApi.Ciudades(_cuenta, est.Estado);
        if (consulta != _consulta) return;
        if (ciudades.Count == 0)
        {
            TxtEstadoLista.Text = "No hay ciudades con números en ese estado.";
            return;
        }
        CmbCiudad.ItemsSource = ciudades;
        CmbCiudad.DisplayMemberPath = "Etiqueta";
        CmbCiudad.IsEnabled = true;
        TxtEstadoLista.Text = "Elige una ciudad.";

        // Si solo hay una ciudad, no tiene sentido obligar al clic: la elegimos sola y seguimos.
        if (ciudades.Count == 1) CmbCiudad.SelectedIndex = 0;
    }

    private async void CmbCiudad_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (CmbEstado.SelectedItem is not EstadoDid est) return;
        if (CmbCiudad.SelectedItem is not CiudadDid ciudad) return;

        MostrarError(null);
        BtnContratar.IsEnabled = false;
        TxtEstadoLista.Text = "Buscando números…";
        TxtEstadoLista.Visibility = Visibility.Visible;
        _numeros.Clear();
        BtnVerMas.Visibility = Visibility.Collapsed;

        var consulta = ++_consulta;
        // A null cursor asks for the first page; 25 is the page size that the later "Ver más"
        // checks compare against.
        var lista = await DidApi.Disponibles(_cuenta, est.Estado, ciudad.Ciudad, 25, null);
        if (consulta != _consulta) return;
        if (lista.Count == 0)
        {
            TxtEstadoLista.Text = "No quedan números libres en esa ciudad.";
            return;
        }
        foreach (var n in lista) _numeros.Add(n);
        TxtEstadoLista.Visibility = Visibility.Collapsed;
        TxtSub.Text = "Elige el número que quieres y confirma. El cobro se aplica a tu saldo.";

        // Si llegó la página completa, probablemente hay más: ofrecemos seguir buscando.
        BtnVerMas.Visibility = lista.Count >= 25 ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void BtnContratar_Click(object sender, RoutedEventArgs e)
    {
        if (ListaNumeros.SelectedItem is not NumeroDisponible n) return;

        MostrarError(null);
        BtnContratar.IsEnabled = false;
        BtnContratar.Content = "Contratando…";

        // The button was disabled just before this call, so the same click cannot send a second
        // purchase while it is pending.
        var r = await DidApi.Comprar(_cuenta, n.Numero);

        BtnContratar.Content = "Contratar este número";
        BtnContratar.IsEnabled = true;

        // On success the list and buttons are hidden instead of reset; the window remains a
        // confirmation until closed.
        if (r.Ok)
        {
            Compro = true;
            TxtTitulo.Text = "¡Listo!";
            var detalle = new StringBuilder();
            detalle.Append($"El número {r.Numero} ya es tuyo.");
            if (!string.IsNullOrEmpty(r.ProximoCobro)) detalle.Append($" Próximo cobro: {r.ProximoCobro}.");
            TxtSub.Text = detalle.ToString();
            _numeros.Clear();
            BtnVerMas.Visibility = Visibility.Collapsed;
            BtnContratar.Visibility = Visibility.Collapsed;
            // A Modo of "completo" gets the longer setup notice; any other value, null included,
            // gets the inbound-route notice.
            TxtEstadoLista.Text = r.Modo == "completo"
                ? "Estamos configurando tu línea y las rutas del número. Puede tardar unos minutos en quedar listo para recibir llamadas."
                : "Estamos activando la ruta de entrada. En un momento el número empezará a timbrar en tu extensión.";
            TxtEstadoLista.Visibility = Visibility.Visible;
            return;
        }

        switch (r.Codigo)
        {
            case 402:
                MostrarError("No tienes saldo suficiente. Recarga desde la pestaña Saldo y vuelve a intentar.");
                break;
            case 409:
                MostrarError("Ese número lo acaban de tomar. Elige otro de la lista.");
                // Reloads the first page so the taken number leaves the choices; the new counter
                // value also voids any pending "Ver más" page.
                await RefrescarLista();
                break;
            case 428:
                MostrarFaltaIdentificacion(r);
                break;
            default:
                // For other codes the API's own message is shown when present, otherwise a generic
                // retry text.
                MostrarError(string.IsNullOrEmpty(r.Mensaje) ? "No se pudo contratar el número. Intenta de nuevo." : r.Mensaje);
                break;
        }
    }

    private void MostrarFaltaIdentificacion(ResultadoCompra r)
    {
        var sb = new StringBuilder();
        sb.Append("Antes de asignarte un número necesitamos completar tu identificación");
        // If the API listed no missing items, the sentence just ends with a period.
        if (r.Faltantes.Count > 0)
        {
            sb.Append(":\n");
            foreach (var f in r.Faltantes) sb.Append("  • ").Append(f.Etiqueta).Append('\n');
        }
        else sb.Append('.');
        sb.Append("\nEscríbenos por WhatsApp y lo resolvemos en minutos.");
        MostrarError(sb.ToString());
        BtnContratar.Content = "Escribir por WhatsApp";
        // The purchase handler is detached, so every later click only opens the chat link and this
        // window no longer buys.
        BtnContratar.Click -= BtnContratar_Click;
        BtnContratar.Click += (_, _) =>
        {
            // A failure to launch the external link is swallowed and the window stays as it is.
            try { Process.Start(new ProcessStartInfo("https://wa.me/15550100000") { UseShellExecute = true }); }
            catch { }
        };
    }

    private async void BtnVerMas_Click(object sender, RoutedEventArgs e)
    {
        if (CmbEstado.SelectedItem is not EstadoDid est) return;
        if (CmbCiudad.SelectedItem is not CiudadDid ciudad) return;
        if (_numeros.Count == 0) return;

        BtnVerMas.IsEnabled = false;
        BtnVerMas.Content = "Buscando…";
        // The last shown number is the cursor for the next page.
        var ultimo = _numeros[^1].Numero;
        // Reads the counter without incrementing it, so a state or city change or a refresh during
        // this request makes the page stale and it is dropped.
        var consulta = _consulta;
        var mas = await DidApi.Disponibles(_cuenta, est.Estado, ciudad.Ciudad, 25, ultimo);
        BtnVerMas.IsEnabled = true;
        BtnVerMas.Content = "Ver más números";
        if (consulta != _consulta) return;

        if (mas.Count == 0)
        {
            BtnVerMas.Visibility = Visibility.Collapsed;
            return;
        }
        foreach (var n in mas) _numeros.Add(n);
        // Example: 25 shown and 25 more arrive, so the button stays; the next call brings 12, so
        // 62 are listed and the button hides.
        if (mas.Count < 25) BtnVerMas.Visibility = Visibility.Collapsed;
    }

    private async Task RefrescarLista()
    {
        if (CmbEstado.SelectedItem is not EstadoDid est) return;
        if (CmbCiudad.SelectedItem is not CiudadDid ciudad) return;
        var consulta = ++_consulta;
        // Unlike the city change, this replaces the list only after the reply, so the old numbers
        // stay visible while it loads.
        var lista = await DidApi.Disponibles(_cuenta, est.Estado, ciudad.Ciudad, 25, null);
        if (consulta != _consulta) return;
        _numeros.Clear();
        foreach (var n in lista) _numeros.Add(n);
    }

    private void ListaNumeros_Changed(object sender, SelectionChangedEventArgs e)
    {
        // Contratar follows the list selection; clearing the list leaves nothing selected, which
        // disables it.
        BtnContratar.IsEnabled = ListaNumeros.SelectedItem != null;
    }

    private void BtnCerrar_Click(object sender, RoutedEventArgs e) => Close();
}
