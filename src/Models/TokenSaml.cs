/*
 * SAML login payload that LoginSaml passes to LoginService.Authenticate.
 */
namespace CYBERO.MobileMaui.Models
{
    public class TokenSaml
    {
        public string Ciphered { get; set; }
        public string IV { get; set; }
        public string Email { get; set; }
    }
}
