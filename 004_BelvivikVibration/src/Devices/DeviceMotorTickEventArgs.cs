/*
 * Carries a motor index and a pattern index for a motor tick event, fixed once the constructor
 * sets them.
 */
namespace Belvivik.Vibration.Devices;

public class DeviceMotorTickEventArgs : EventArgs
{
    public int MotorIndex { get; private set; }
    public int PatternIndex { get; private set; }

    public DeviceMotorTickEventArgs(int motorIndex, int patternIndex)
    {
        MotorIndex = motorIndex;
        PatternIndex = patternIndex;
    }
}
