using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TelroRex;

/// <summary>
/// Registro del handler tel:/sip: en el HKCU del usuario (sin derechos de admin) al arrancar
/// la app. Además se declara como aplicación registrada en los
/// valores <c>Capabilities</c> de Windows para que aparezca en “Aplicaciones predeterminadas”.
/// </summary>
public static class EnlacesWindows
{
    private const string PROGID = "VALRELIOPhone.Enlace";
    private const string NOMBRE_REGISTRO = "VALRELIOPhone";
    private const string RUTA_CAPACIDADES = @"Software\VALRELIO\VALRELIOPhone\Capabilities";

    // Avisar al shell de que las asociaciones cambiaron, si no tarda en tomarse.
    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int wEventId, uint uFlags, nint dwItem1, nint dwItem2);
    private const int SHCNE_ASSOCCHANGED = 0x08000000;
    private const uint SHCNF_IDLIST = 0x0000;

    // Consulta del handler predeterminado de un esquema, preguntándole a Windows.
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern int AssocQueryString(int flags, int str, string pszAssoc, string? pszExtra, System.Text.StringBuilder pszOut, ref uint pcchOut);
    private const int ASSOCF_IS_PROTOCOL = 0x1000;
    private const int ASSOCSTR_EXECUTABLE = 2;

    /// <summary>
    /// Empty when neither source knows the path; Registrar returns early on that.
    /// </summary>
    private static string Exe => Environment.ProcessPath
        ?? System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName ?? "";

    /// <summary>
    /// Any path containing \bin\ counts as a dev build, e.g. ...\bin\Debug\TelroRex.exe is not
    /// installed.
    /// </summary>
    public static bool EsInstalado => Exe.IndexOf(@"\bin\", StringComparison.OrdinalIgnoreCase) < 0;

    /// <summary>Escribe las asociaciones bajo HKCU\Software\Classes (sin derechos de admin).</summary>
    public static void Registrar()
    {
        string exe = Exe;
        if (string.IsNullOrEmpty(exe) || !File.Exists(exe)) return;

        // Un build de desarrollo (bin\) no registra el handler.
        if (!EsInstalado) { Console.WriteLine(">>> enlaces: build de desarrollo, no se registra tel:/sip:"); return; }

        // "%1" is quoted so the link arrives as one argument, e.g. "C:\App\TelroRex.exe"
        // "tel:123".
        string comando = $"\"{exe}\" \"%1\"";
        // ",0" selects the first icon in the exe.
        string icono = $"\"{exe}\",0";

        // Clase de archivo: handler.
        using (var cls = Registry.CurrentUser.CreateSubKey(@$"Software\Classes\{PROGID}")!)
        {
            cls.SetValue("", "Enlace de llamada VALRELIO Phone");
            // The empty "URL Protocol" value is what makes Windows treat the key as a URL scheme.
            cls.SetValue("URL Protocol", "");
            using (var di = cls.CreateSubKey("DefaultIcon")!) di.SetValue("", icono);
            using (var sh = cls.CreateSubKey(@"shell\open\command")!) sh.SetValue("", comando);
        }

        // Esquemas tel: y sip: apuntando al mismo handler.
        foreach (string esquema in EnlaceMarcado.Esquemas)
        {
            // Overwrites whatever handler this user already had for the scheme.
            using var k = Registry.CurrentUser.CreateSubKey(@$"Software\Classes\{esquema}")!;
            k.SetValue("", "URL:" + esquema);
            k.SetValue("URL Protocol", "");
            using (var di = k.CreateSubKey("DefaultIcon")!) di.SetValue("", icono);
            using var sh = k.CreateSubKey(@"shell\open\command")!;
            sh.SetValue("", comando);
        }

        // Decirle a Windows que esta app gestiona tel:/sip: (aparece luego en
        // “Aplicaciones predeterminadas”).
        using (var cap = Registry.CurrentUser.CreateSubKey(RUTA_CAPACIDADES)!)
        {
            cap.SetValue("ApplicationName", "VALRELIO Phone");
            cap.SetValue("ApplicationDescription", "Telefono VoIP cifrado de VALRELIO Comunicaciones");
            cap.SetValue("ApplicationIcon", icono);
            using var ua = cap.CreateSubKey("URLAssociations")!;
            foreach (string esquema in EnlaceMarcado.Esquemas) ua.SetValue(esquema, PROGID);
        }
        using (var ra = Registry.CurrentUser.CreateSubKey(@"Software\RegisteredApplications")!)
            ra.SetValue(NOMBRE_REGISTRO, RUTA_CAPACIDADES);

        AvisarCambio();
        Console.WriteLine(">>> enlaces tel:/sip: registrados -> " + exe);
    }

    public static void Desregistrar()
    {
        string exe = Exe;
        foreach (string esquema in EnlaceMarcado.Esquemas)
        {
            // Solo quitamos lo que apunta a este exe (puede coexistir otra app con tel:).
            try
            {
                using var k = Registry.CurrentUser.OpenSubKey(@$"Software\Classes\{esquema}\shell\open\command");
                string cmd = k?.GetValue("") as string ?? "";
                // A scheme key is deleted only when its open command contains "TelroRex.exe"; any
                // other command is left untouched.
                if (cmd.IndexOf("TelroRex.exe", StringComparison.OrdinalIgnoreCase) >= 0)
                    Registry.CurrentUser.DeleteSubKeyTree(@$"Software\Classes\{esquema}", throwOnMissingSubKey: false);
            }
            catch { /* best-effort */ }
        }
        try { Registry.CurrentUser.DeleteSubKeyTree(@$"Software\Classes\{PROGID}", throwOnMissingSubKey: false); } catch { }
        // Removes the whole app key, Capabilities included.
        try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\VALRELIO\VALRELIOPhone", throwOnMissingSubKey: false); } catch { }
        try
        {
            using var ra = Registry.CurrentUser.OpenSubKey(@"Software\RegisteredApplications", writable: true);
            ra?.DeleteValue(NOMBRE_REGISTRO, throwOnMissingValue: false);
        }
        catch { }
        AvisarCambio();
    }

    /// <summary>¿VALRELIO Phone es el handler predeterminado de tel:?</summary>
    public static bool SomosPredeterminados()
    {
        try
        {
            // n is the buffer size in characters; the call writes the length it used back into it.
            uint n = 1024;
            var sb = new System.Text.StringBuilder((int)n);
            // Only tel is checked; sip is not.
            int hr = AssocQueryString(ASSOCF_IS_PROTOCOL, ASSOCSTR_EXECUTABLE, "tel", "open", sb, ref n);
            // Any non-zero result, such as no handler or a buffer that is too small, counts as not
            // being the default.
            if (hr != 0) return false; // ningún handler con comando open
            return string.Equals(
                Path.GetFullPath(sb.ToString()),
                Path.GetFullPath(Exe), StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    /// <summary>Abre la página de "Aplicaciones predeterminadas" de Windows.</summary>
    public static void AbrirConfiguracion()
    {
        try
        {
            // registeredAppUser must match the name under RegisteredApplications; if this fails,
            // the generic page opens instead.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                "ms-settings:defaultapps?registeredAppUser=" + NOMBRE_REGISTRO) { UseShellExecute = true });
        }
        catch
        {
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ms-settings:defaultapps") { UseShellExecute = true }); }
            catch { }
        }
    }

    private static void AvisarCambio()
    {
        try { SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, 0, 0); } catch { }
    }
}
