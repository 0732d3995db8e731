/*
 * Why a device connection ended; the disconnect analytics event logs it as text.
 */
namespace Belvivik.Ble.Enums;

public enum DisconnectReason
{
    UserDisconnected,
    LostConnection,
    ReconnectionFailed
}
