/*
 * Builds per-motor pattern entries for a pattern and judges how well a pattern fits a device. Both
 * build methods append to the existing Patterns list without clearing it. Each entry gets a
 * 1-based index within its motor type and a 0-based position across the device. The compatibility
 * check compares motor counts by type.
 */
using System;
using System.Linq;
using Belvivik.Vibration.Devices;
using Belvivik.Vibration.Motors;
using Belvivik.Vibration.Patterns;

namespace Belvivik.Vibration.Extensions
{
    public static class BelvivikPatternExtensions
    {
        /// <summary>
        /// Walks the device's motors in their listed order. For example, motors [Vibration,
        /// Rotation, Vibration] become Vibration(virtual 1, physical 0), Rotation(virtual 1,
        /// physical 1) and Vibration(virtual 2, physical 2).
        /// </summary>
        public static void ConstructPatternsFromDevice(this BelvivikPattern belvivikPattern, IDevice device)
        {
            if (belvivikPattern == null)
                throw new ArgumentNullException(nameof(belvivikPattern));
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            var physicalOrderIndex = 0;
            var virtualVibrateIndex = 1;
            var virtualRotateIndex = 1;
            var virtualLinearIndex = 1;
            foreach (var m in device.Motors)
            {
                if (m.MotorType == MotorType.VibrationMotor)
                {
                    belvivikPattern.Patterns.Add(new VibrationPattern(10, 600) { VirtualOrderIndex = virtualVibrateIndex, PhysicalOrderIndex = physicalOrderIndex });
                    virtualVibrateIndex++;
                }
                else if (m.MotorType == MotorType.RotationMotor)
                {
                    belvivikPattern.Patterns.Add(new RotationPattern(10, 600) { VirtualOrderIndex = virtualRotateIndex, PhysicalOrderIndex = physicalOrderIndex });
                    virtualRotateIndex++;
                }
                else if (m.MotorType == MotorType.LinearMotor)
                {
                    belvivikPattern.Patterns.Add(new LinearPattern(10, 600) { VirtualOrderIndex = virtualLinearIndex, PhysicalOrderIndex = physicalOrderIndex });
                    virtualLinearIndex++;
                }
                // Counts every motor, including any of another type that added no entry, so
                // physical indexes stay aligned with the device's motor positions even when they
                // have gaps.
                ++physicalOrderIndex;
            }
        }

        /// <summary>
        /// Has no motor list, so it groups entries by type: all vibrators first, then rotators,
        /// then linear. For example, 2 vibrators and 1 linear motor give Vibration(1,0),
        /// Vibration(2,1) and Linear(1,2).
        /// </summary>
        public static void ConstructPatternsFromDevice(this BelvivikPattern belvivikPattern, DeviceInfo deviceInfo)
        {
            if (belvivikPattern == null)
                throw new ArgumentNullException(nameof(belvivikPattern));

            var physicalOrderIndex = 0;

            for (var i = 0; i < deviceInfo.VibratorMotorCount; i++)
                belvivikPattern.Patterns.Add(new VibrationPattern(10, 600) { VirtualOrderIndex = i + 1, PhysicalOrderIndex = physicalOrderIndex++ });

            for (var i = 0; i < deviceInfo.RotatorMotorCount; i++)
                belvivikPattern.Patterns.Add(new RotationPattern(10, 600) { VirtualOrderIndex = i + 1, PhysicalOrderIndex = physicalOrderIndex++ });

            for (var i = 0; i < deviceInfo.LinearMotorCount; i++)
                belvivikPattern.Patterns.Add(new LinearPattern(10, 600) { VirtualOrderIndex = i + 1, PhysicalOrderIndex = physicalOrderIndex++ });
        }

        /// <summary>
        /// Returns Compatible if the stored DeviceInfo equals the given one, or if the per-type
        /// counts match exactly. Otherwise it returns Partial if any motor type appears on both
        /// sides, and None if none does.
        /// </summary>
        public static DevicePatternCompatibility CheckDevicePatternCompatibility(this BelvivikPattern belvivikPattern, DeviceInfo deviceInfo)
        {
            if (belvivikPattern.DeviceInfo == deviceInfo)
                return DevicePatternCompatibility.Compatible;

            var allMotorsExist = deviceInfo.VibratorMotorCount == belvivikPattern.Patterns.Count(pattern => pattern is VibrationPattern) &&
            deviceInfo.RotatorMotorCount == belvivikPattern.Patterns.Count(pattern => pattern is RotationPattern) &&
            deviceInfo.LinearMotorCount == belvivikPattern.Patterns.Count(pattern => pattern is LinearPattern);


            if (allMotorsExist)
                return DevicePatternCompatibility.Compatible;

            // For example, a device with 2 vibrators against a pattern with 1 vibration and 1
            // rotation entry fails the exact count check. It still shares vibration, so the result
            // is Partial.
            var atLeastOneMotorTypeExists = (deviceInfo.VibratorMotorCount > 0 && belvivikPattern.Patterns.Any(pattern => pattern is VibrationPattern))
            || (deviceInfo.RotatorMotorCount > 0 && belvivikPattern.Patterns.Any(pattern => pattern is RotationPattern))
            || (deviceInfo.LinearMotorCount > 0 && belvivikPattern.Patterns.Any(pattern => pattern is LinearPattern));

            if (atLeastOneMotorTypeExists)
                return DevicePatternCompatibility.Partial;

            // Reached when no type is shared, for example a device with only linear motors against
            // a pattern with only vibration entries.
            return DevicePatternCompatibility.None;
        }
    }
}
