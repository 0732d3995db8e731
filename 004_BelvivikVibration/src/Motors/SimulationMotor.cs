/*
 * An IDeviceMotor that runs Engine timing with the same 300–1000 ms interval bounds but drives no
 * hardware. Every setter and the tick handler are empty.
 */
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Patterns.Converters;

namespace Belvivik.Vibration.Motors;

public class SimulationMotor : Engine, IDeviceMotor
{
    public bool SuppressDeviceMotor { get; set; }

    public MotorType MotorType => MotorType.SimulationMotor;

    public override int MinIntervalValueInMs => 300;

    public override int MaxIntervalValueInMs => 1000;

    public SimulationMotor()
    {
    }

    public SimulationMotor(EngineSynchronizer synchronizer)
        : base(synchronizer)
    {
    }

    public void SetAmplitude(List<int> amplitude)
    {
    }

    public void SetAmplitude(int index, int amplitude)
    {
    }

    public void SetMasterAmplitude(int amplitude)
    {
    }

    public void SetPattern(int index, object value)
    {
    }

    public void SetPattern(int index, object value, IPatternValueConverter converter)
    {
    }

    public void SetPattern(IEnginePattern pattern, IPatternValueConverter converter, bool resetIndex = false)
    {
    }

    /// <summary>
    /// Called on each tick, but does nothing: the index is not advanced and nothing is sent.
    /// </summary>
    protected override void SendNextCommandToDevice()
    {
    }
}
