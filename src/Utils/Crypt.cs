using System.Security.Cryptography;
using System.Text;

namespace CYBERO.MobileMaui.Utils;

public static class Crypt
{
    /// <summary>
    /// Lower-case hex MD5 of the UTF-8 text.
    /// </summary>
    public static string md5(string text)
    {
        return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }
}
