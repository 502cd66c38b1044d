using Velopack.Locators;

namespace TelroRex;

/// <summary>Versión de la app según Velopack (el instalador y las actualizaciones).</summary>
public static class Actualizador
{
    /// <summary>La versión instalada; un build sin instalar (desarrollo) da la de su ensamblado.</summary>
    public static string VersionActual =>
        (VelopackLocator.IsCurrentSet ? VelopackLocator.Current.CurrentlyInstalledVersion?.ToString() : null)
        ?? typeof(Actualizador).Assembly.GetName().Version?.ToString(3) ?? "";
}
