/*
 * Plain row objects that WPF lists bind to: recent calls, conversations and chat bubbles. They
 * hold ready-to-show text and brushes, and derive visibility from their own values.
 */
using System.Windows;
using System.Windows.Media;

namespace TelroRex;

/// <summary>Fila del listado de Recientes.</summary>
public class FilaReciente
{
    public string Numero { get; set; }
    public string Real { get; set; }
    public string Titulo { get; set; }
    public string Detalle { get; set; }
    public string Cuando { get; set; }
    public Brush Color { get; set; }
    public System.Windows.Media.Geometry Flecha { get; set; }
    public string? LogoUrl { get; set; }
    /// <summary>
    /// VisLogo and VisFlecha are always opposite. With a null or empty LogoUrl the arrow shows and
    /// the logo collapses; any non-empty URL swaps them.
    /// </summary>
    public Visibility VisLogo => string.IsNullOrEmpty(LogoUrl) ? Visibility.Collapsed : Visibility.Visible;
    public Visibility VisFlecha => string.IsNullOrEmpty(LogoUrl) ? Visibility.Visible : Visibility.Collapsed;
}

/// <summary>Fila de la lista de conversaciones.</summary>
public class FilaConversacion
{
    public string Linea { get; set; }
    public string Par { get; set; }
    public string Titulo { get; set; }
    public string Resumen { get; set; }
    public string Cuando { get; set; }
    public int NoLeidos { get; set; }
    /// <summary>
    /// The badge shows only when NoLeidos is above zero, so 0 or a negative count hides it.
    /// </summary>
    public Visibility VisBadge => NoLeidos > 0 ? Visibility.Visible : Visibility.Collapsed;
}

/// <summary>Burbuja del chat.</summary>
public class Burbuja
{
    public string Texto { get; set; }
    public string Cuando { get; set; }
    public Brush Fondo { get; set; }
    public Brush Tinta { get; set; }
    public HorizontalAlignment Lado { get; set; }
}
