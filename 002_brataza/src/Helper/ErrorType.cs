/*
 * Error kinds: none, connect, HTTP, certificate, network or application failures.
 */
namespace brataza.Helper
{
    public enum ErrorType
    {
        NoError,
        ConnectError,
        HttpError,
        CertificateError,
        Network,
        Application
    }
}
