/*
 * Declares SAML sign-in from received content, and sign-out.
 */
namespace CYBERO.MobileMaui.Helpers
{
    public interface ISharedHelper
    {
        Task LoginSaml(string content);
        Task Logout();
    }
}
