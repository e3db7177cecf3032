/*
 * Carries the caller's user name and password as a SOAP header.
 */
using System.Web.Services.Protocols;

namespace RenroRa
{
    public class AuthHeader : SoapHeader
    {
        public string UserName;
        public string Password;
    }
}
