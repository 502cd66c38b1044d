/*
 * A WPF dialog that links this machine to an existing client account in two steps driven by one
 * main button, with _enPasoCodigo choosing the step. Step one checks the email with the clients
 * API, keeps the email, id and name it returns, and asks for a code to be emailed. Step two
 * validates that code, may refresh the id and name from the reply, saves them through the store
 * and closes with a true dialog result. The resend button reuses the stored email and name. The
 * JSON helpers read fields from a nested "data" object when there is one, else from the root, and
 * give empty or zero when a value is missing or unreadable.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TelroRex.Alta;
using TelroRex.Prov;

namespace TelroRex
{
    /// Vincula el equipo a una cuenta existente con correo + código:
    ///   clientes/verificar (correo) → enviar código por correo → validar → guardar.
    public partial class VentanaVincular : Window
    {
        /// <summary>
        /// Set to true only after the account has been saved in ConfirmarCodigo.
        /// </summary>
        public bool Vinculado { get; private set; }

        private readonly AccountStore _store;
        private string _email = "";
        private string _nombre = "";
        private int _socid;
        /// <summary>
        /// Becomes true only after both the email check and the code request succeed; until then a
        /// failed attempt leaves the dialog on step one so the button retries.
        /// </summary>
        private bool _enPasoCodigo;

        public VentanaVincular(AccountStore store) { InitializeComponent(); _store = store; }

        // ----------------------------------------------------------------
        // Helpers de UI
        // ----------------------------------------------------------------
        private void MostrarError(string msg)
        {
            // A null or empty message hides the error area, so MostrarError(null) clears it.
            TxtError.Text = msg ?? "";
            TxtError.Visibility = string.IsNullOrEmpty(msg) ? Visibility.Collapsed : Visibility.Visible;
        }
        private void Ocupado(bool si)
        {
            BtnPrincipal.IsEnabled = !si;
            // When not busy, the label follows the current step.
            BtnPrincipal.Content = si ? "Espera…" : (_enPasoCodigo ? "Confirmar" : "Enviar código");
        }

        // ----------------------------------------------------------------
        // Paso 1 – correo → enviar código
        // ----------------------------------------------------------------
        private async Task EnviarCodigo()
        {
            string email = TxtEmail.Text.Trim().ToLowerInvariant();
            if (email.Length == 0 || !email.Contains('@') || !email.Contains('.'))
            {
                MostrarError("Escribe un correo válido.");
                return;
            }
            MostrarError(null);
            Ocupado(true);

            var r = await ClientesApiClient.Verificar(email);
            if (!r.Ok)
            {
                Ocupado(false);
                // A 404 or the reason "no_encontrado" gets the not-yet-a-client message; any other
                // failure shows the server's error text.
                MostrarError(r.Code == 404 || r.Motivo == "no_encontrado"
                    ? "No encontramos una cuenta con ese correo. Si aún no eres cliente, usa la opción Contratar."
                    : r.Error);
                return;
            }

            _email = email;
            // SocId del cliente: viene como "socid" (o "id").
            _socid = LeerInt(r.Data, "socid");
            // If "socid" is absent or 0, the code falls back to "id"; if neither is present, the
            // id stays 0.
            if (_socid == 0) _socid = LeerInt(r.Data, "id");
            _nombre = LeerTexto(r.Data, "nombre");
            if (string.IsNullOrEmpty(_nombre)) _nombre = LeerTexto(r.Data, "nom");

            var otp = await ClientesApiClient.OtpEmailSolicitar(email, _nombre);
            Ocupado(false);
            if (!otp.Ok) { MostrarError(otp.Error); return; }

            _enPasoCodigo = true;
            TxtTitulo.Text = "Revisa tu correo";
            TxtSub.Text = "Enviamos un código de 6 dígitos a " + email + ".";
            PasoCorreo.Visibility = Visibility.Collapsed;
            PasoCodigo.Visibility = Visibility.Visible;
            // Set by hand because Ocupado(false) ran before the flag flipped and left the step-one
            // label.
            BtnPrincipal.Content = "Confirmar";
            TxtOtp.Focus();
        }

        // ----------------------------------------------------------------
        // Paso 2 – código del correo → validar y guardar
        // ----------------------------------------------------------------
        private async Task ConfirmarCodigo()
        {
            string otp = TxtOtp.Text.Trim();
            // Only a minimum length is checked here; the server decides whether the code is right.
            if (otp.Length < 4) { MostrarError("Escribe el código completo."); return; }
            MostrarError(null);
            Ocupado(true);
            var r = await ClientesApiClient.OtpEmailValidar(_email, otp);
            Ocupado(false);
            if (!r.Ok) { MostrarError(r.Motivo == "expirado" ? "El código venció. Pide uno nuevo." : r.Motivo == "incorrecto" ? "El código no coincide." : r.Error); return; }

            int socid = LeerInt(r.Data, "socid");
            // Only a positive id or a non-empty name from validation replaces what step one found,
            // so the saved id can still be 0.
            if (socid > 0) _socid = socid;
            string nombre = LeerTexto(r.Data, "nombre");
            if (!string.IsNullOrEmpty(nombre)) _nombre = nombre;

            _store.GuardarCliente(_email, _socid, _nombre);
            Vinculado = true;
            DialogResult = true;
            Close();
        }

        // ----------------------------------------------------------------
        // Entradas
        // ----------------------------------------------------------------
        private async void BtnPrincipal_Click(object sender, RoutedEventArgs e)
        {
            if (!_enPasoCodigo) await EnviarCodigo();
            else await ConfirmarCodigo();
        }

        private async void BtnReenviar_Click(object sender, RoutedEventArgs e)
        {
            MostrarError(null);
            BtnReenviar.IsEnabled = false;
            var r = await ClientesApiClient.OtpEmailSolicitar(_email, _nombre);
            BtnReenviar.IsEnabled = true;
            MostrarError(r.Ok ? null : r.Error);
            if (r.Ok) TxtSub.Text = "Enviamos un código nuevo a " + _email + ".";
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false; Close();
        }

        // ----------------------------------------------------------------
        // JSON helpers
        // ----------------------------------------------------------------
        private static System.Text.Json.Nodes.JsonObject LeerCuerpo(System.Text.Json.Nodes.JsonObject d)
        {
            // For {"data":{"socid":7}} fields come from the inner object; for {"socid":7}, or when
            // "data" is not an object, they come from the root.
            try { if (d?["data"] is System.Text.Json.Nodes.JsonObject di) return di; } catch { }
            return d;
        }
        private static string LeerTexto(System.Text.Json.Nodes.JsonObject d, string clave)
        {
            var body = LeerCuerpo(d); if (body == null) return "";
            // A non-string value such as the number 5 makes GetValue<string> throw, and ToString
            // then yields "5".
            try { return body[clave]?.GetValue<string>() ?? ""; }
            catch { try { return body[clave]?.ToString() ?? ""; } catch { return ""; } }
        }
        private static int LeerInt(System.Text.Json.Nodes.JsonObject d, string clave)
        {
            var body = LeerCuerpo(d); if (body == null) return 0;
            // A numeric node is read directly; a string "42" throws here and is parsed below to
            // 42, while "abc" gives 0.
            try { return body[clave]?.GetValue<int>() ?? 0; } catch { }
            try { return int.TryParse(body[clave]?.ToString(), out var n) ? n : 0; } catch { return 0; }
        }
    }
}
