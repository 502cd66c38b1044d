/*
 * Puts a notification-area icon in front of one WPF window, with a context menu to reopen the
 * window or quit, plus short balloon notices. Double-click and the first menu item both go through
 * Restaurar. "Salir" only invokes AlSalir, so the owner decides what quitting does. Dispose hides
 * the icon before releasing it.
 */
using System.Drawing;
using System.Windows;
using WinForms = System.Windows.Forms;

namespace TelroRex;

/// <summary>
/// Icono en el área de notificación con menú y balloon tips.
/// </summary>
public sealed class Bandeja : IDisposable
{
    private readonly WinForms.NotifyIcon _icono;
    private readonly Window _ventana;
    /// <summary>
    /// If nobody assigns this callback, the "Salir" menu item does nothing.
    /// </summary>
    public Action? AlSalir;

    public Bandeja(Window ventana)
    {
        _ventana = ventana;
        _icono = new WinForms.NotifyIcon { Text = "VALRELIO Phone", Visible = true };
        try
        {
            // A missing or unreadable resource falls through to the catch, which logs the error
            // and uses the generic application icon.
            var rs = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Assets/valrelio.ico"));
            using (var s = rs!.Stream) _icono.Icon = new Icon(s);
        }
        catch (Exception ex)
        {
            Console.WriteLine(">>> bandeja icono: " + ex.Message);
            _icono.Icon = SystemIcons.Application;
        }
        var menu = new WinForms.ContextMenuStrip();
        menu.Items.Add("Abrir VALRELIO Phone", null, (s, e) => Restaurar());
        menu.Items.Add(new WinForms.ToolStripSeparator());
        menu.Items.Add("Salir", null, (s, e) => AlSalir?.Invoke());
        _icono.ContextMenuStrip = menu;
        _icono.DoubleClick += (s, e) => Restaurar();
    }

    public void Restaurar()
    {
        _ventana.Show();
        if (_ventana.WindowState == WindowState.Minimized) _ventana.WindowState = WindowState.Normal;
        _ventana.Activate();
        // Setting Topmost and then clearing it raises the window above others without leaving it
        // always on top.
        _ventana.Topmost = true; // truco habitual para traer al primer plano
        _ventana.Topmost = false;
    }

    public void Avisar(string titulo, string texto)
    {
        // The balloon is requested for 4000 ms, and any failure to show it is ignored.
        try { _icono.BalloonTipTitle = titulo; _icono.BalloonTipText = texto; _icono.ShowBalloonTip(4000); }
        catch { /* sin avisos por ahora */ }
    }

    public void Dispose()
    {
        try { _icono.Visible = false; _icono.Dispose(); } catch { }
    }
}
