/*
 * Event data that holds a RemoteServiceAuthData, assigned once in the constructor and not settable
 * from outside.
 */
namespace Belvivik.Remote.EventArgs {
    public class RegistrationSuccessEventArgs : System.EventArgs {
        public RemoteServiceAuthData AuthData { get; private set; }

        public RegistrationSuccessEventArgs(RemoteServiceAuthData authData) {
            AuthData = authData;
        }
    }
}
