using System.Windows;
using System.Windows.Media;

namespace TelroRex;

/// <summary>
/// Paletas de color de la app. Cada tema trae un conjunto completo de colores y se aplican de golpe al
/// cambiar de tema: como los colores se leen con DynamicResource, la interfaz entera se repinta sola.
///
/// El verde y el rojo NO entran en el tema: se fijan siempre igual para que los estados se lean de un vistazo.
/// </summary>
public sealed class Tema
{
    public string Id { get; private set; }
    public string Nombre { get; private set; }

    /// <summary>False = tema claro.</summary>
    public bool EsOscuro { get; private set; }

    public string FondoHex { get; private set; }
    public string SuperficieHex { get; private set; }
    public string RealceHex { get; private set; }
    public string LineaHex { get; private set; }
    public string TextoHex { get; private set; }
    public string TextoTenueHex { get; private set; }
    /// <summary>Color de acento: se aplica como el recurso "Oro".</summary>
    public string AcentoHex { get; private set; }
    /// <summary>Color del texto sobre los botones primarios (relleno con el acento). Casi siempre oscuro.</summary>
    public string SobreAcentoHex { get; private set; }
    public string HoverHex { get; private set; }
    public string PresionadoHex { get; private set; }

    /// <summary>
    /// These are constants, shared by every palette.
    /// </summary>
    public const string VerdeHex = "#3FB27F";
    public const string RojoHex = "#D9534F";

    // ---- Paletas -------------------------------------------------------------------------

    /// <summary>Azul marino y dorado. El tema base.</summary>
    public static readonly Tema AzulOro = new()
    {
        Id = "azul_oro", Nombre = "Azul noche", EsOscuro = true,
        FondoHex = "#0E1620", SuperficieHex = "#16212E", RealceHex = "#1E2C3C", LineaHex = "#253243",
        TextoHex = "#E8EDF2", TextoTenueHex = "#7D8FA3",
        AcentoHex = "#D4A03C", SobreAcentoHex = "#0E1620",
        HoverHex = "#1E2C3C", PresionadoHex = "#2A3B4E",
    };

    public static readonly Tema NegroOro = new()
    {
        Id = "negro_oro", Nombre = "Negro", EsOscuro = true,
        FondoHex = "#000000", SuperficieHex = "#0D0D0D", RealceHex = "#1A1A1A", LineaHex = "#262626",
        TextoHex = "#F2F2F2", TextoTenueHex = "#8C8C8C",
        AcentoHex = "#D4A03C", SobreAcentoHex = "#000000",
        HoverHex = "#1F1F1F", PresionadoHex = "#2E2E2E",
    };

    /// <summary>Gris antracita con acento azul.</summary>
    public static readonly Tema GrafitoAzul = new()
    {
        Id = "grafito_azul", Nombre = "Gris carbón", EsOscuro = true,
        FondoHex = "#1C1F24", SuperficieHex = "#25292F", RealceHex = "#31363E", LineaHex = "#3B414A",
        TextoHex = "#E9EBEE", TextoTenueHex = "#8E959F",
        AcentoHex = "#4C9AFF", SobreAcentoHex = "#0B1220",
        HoverHex = "#333941", PresionadoHex = "#3F4650",
    };

    /// <summary>
    /// This is the only light palette, so its text on accent is white.
    /// </summary>
    public static readonly Tema BlancoAzul = new()
    {
        Id = "blanco_azul", Nombre = "Blanco", EsOscuro = false,
        FondoHex = "#F5F7FA", SuperficieHex = "#FFFFFF", RealceHex = "#E8EDF3", LineaHex = "#D5DCE5",
        TextoHex = "#16212E", TextoTenueHex = "#5F6B7A",
        AcentoHex = "#1565C0", SobreAcentoHex = "#FFFFFF",
        HoverHex = "#DDE4EC", PresionadoHex = "#C9D3DE",
    };

    /// <summary>En este orden sale en el menú.</summary>
    public static readonly Tema[] Todos = { AzulOro, GrafitoAzul, NegroOro, BlancoAzul };

    /// <summary>El tema que se está aplicando ahora.</summary>
    public static Tema Actual { get; private set; } = AzulOro;

    /// <summary>Aplica una paleta a toda la interfaz. NO guarda nada.</summary>
    public static void Aplicar(Tema t)
    {
        // A null theme is ignored, and both Actual and the resources keep the previous theme.
        if (t == null) return;
        Actual = t;
        var rec = Application.Current.Resources;
        // Each key gets a new brush object instead of an edit to the old one. That replacement is
        // what makes DynamicResource consumers repaint.
        rec["Fondo"] = Pincel(t.FondoHex);
        rec["Superficie"] = Pincel(t.SuperficieHex);
        rec["Realce"] = Pincel(t.RealceHex);
        rec["Linea"] = Pincel(t.LineaHex);
        rec["Texto"] = Pincel(t.TextoHex);
        rec["TextoTenue"] = Pincel(t.TextoTenueHex);
        // The key stays "Oro" even when the accent is blue, so XAML references don't depend on the
        // palette.
        rec["Oro"] = Pincel(t.AcentoHex);
        rec["SobreAcento"] = Pincel(t.SobreAcentoHex);
        rec["Hover"] = Pincel(t.HoverHex);
        rec["Presionado"] = Pincel(t.PresionadoHex);
        // Verde y rojo no pertenecen al tema: se fijan igual en cada cambio.
        rec["Verde"] = Pincel(VerdeHex);
        // These keys are written on every apply, so they exist after the first call whichever
        // theme is chosen.
        rec["Rojo"] = Pincel(RojoHex);
    }

    /// <summary>Busca una paleta por su id; si no existe, devuelve la base.</summary>
    public static Tema PorId(string id)
    {
        // Ids are compared exactly and case-sensitively. A null, empty or unknown id falls back to
        // AzulOro.
        foreach (var t in Todos) if (t.Id == id) return t;
        return AzulOro;
    }

    private static SolidColorBrush Pincel(string hex)
    {
        // ConvertFromString throws on a string it can't parse, so one bad hex value stops Aplicar
        // partway through. Each call builds a fresh brush, and nothing reuses an old one.
        var b = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        b.Freeze();   // congelado: ya no cambia
        return b;
    }
}
