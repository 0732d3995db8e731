/*
 * Starting modes for the BLE connection view: default or reconnect.
 */
namespace Belvivik.Ble.Enums;

public enum InitialBleConnectionViewState
{
    Default,
    Reconnect
}
