/*
 * Outcome values for a connection attempt; None is the zero default.
 */
namespace Belvivik.Ble.Enums;

public enum ConnectionResult
{
    None,
    Success,
    Failed,
    Canceled
}
