namespace Evritra.Voice.Common
{
    /// <summary>
    /// Called by the native sign-in library with the service ticket and the result code.
    /// </summary>
    public delegate void LOGIN_CALLBACK(string st, int errorCode);

    /// <summary>
    /// Called by the native sign-in library with the result code of a sign-out.
    /// </summary>
    public delegate void LOGOUT_CALLBACK(int errorCode);
}
