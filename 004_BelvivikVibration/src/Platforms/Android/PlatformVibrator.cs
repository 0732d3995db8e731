/*
 * Drives the Android device vibrator, looking up the system vibrator the first time any method
 * needs it and keeping it for later calls. Each public method first runs that lookup, then uses
 * the newest API the running Android version offers: vibration attributes from Android 13,
 * vibration effects with audio attributes from Android 8, and the legacy duration call before
 * that. If no vibrator can be found, every call does nothing and both capability checks report
 * false.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using AndroidX.Media;
using Belvivik.Vibration.Abstractions;

namespace Belvivik.Vibration.Platforms.Android
{
    public class PlatformVibrator : IPlatformVibrator
    {
        /// <summary>
        /// Builds audio attributes that mark the vibration as alarm-use sonification, converted
        /// from the AndroidX compatibility type to the platform type that the pre-Android 13
        /// overloads take.
        /// </summary>
        private static Lazy<AudioAttributes> LazyAudioAttributes => new(() => new AudioAttributesCompat.Builder()
            .SetContentType(AudioAttributesCompat.ContentTypeSonification)?
            .SetUsage(AudioAttributesCompat.UsageAlarm)?.Build().Unwrap() as AudioAttributes);

        private Vibrator PlatformVibratorInstance { get; set; }

        public void Cancel()
        {
            CheckAndTryLoadVibratorService();
            PlatformVibratorInstance?.Cancel();
        }

        public bool HasAmplitudeControl()
        {
            CheckAndTryLoadVibratorService();
            // Amplitude control is reported only from Android 8 on, and only when a vibrator was
            // found.
            return OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.O) && (PlatformVibratorInstance?.HasAmplitudeControl ?? false);
        }

        public bool HasVibrator()
        {
            CheckAndTryLoadVibratorService();
            return OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.Honeycomb) && (PlatformVibratorInstance?.HasVibrator ?? false);
        }

        public void Vibrate(long milliseconds)
        {
            CheckAndTryLoadVibratorService();
#pragma warning disable CA1416 // Validate platform compatibility
            if (OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.Tiramisu))
            {
                PlatformVibratorInstance?.Vibrate(VibrationEffect.CreateOneShot(milliseconds, VibrationEffect.DefaultAmplitude), VibrationAttributes.CreateForUsage(VibrationAttributes.UsageAlarm));
            }
            else if (OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.O))
            {
                PlatformVibratorInstance?.Vibrate(VibrationEffect.CreateOneShot(milliseconds, VibrationEffect.DefaultAmplitude), LazyAudioAttributes.Value);
            }
            else
            {
                PlatformVibratorInstance?.Vibrate(milliseconds, LazyAudioAttributes.Value);
            }
        }

        public void Vibrate(long milliseconds, int amplitude)
        {
            CheckAndTryLoadVibratorService();
            if (OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.Tiramisu))
            {
                // Amplitudes below 1 are raised to 1, so 0 or -5 becomes 1, while larger values
                // pass through unchanged.
                PlatformVibratorInstance?.Vibrate(VibrationEffect.CreateOneShot(milliseconds, amplitude < 1 ? 1 : amplitude), VibrationAttributes.CreateForUsage(VibrationAttributes.UsageAlarm));
            }
            else if (OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.O))
            {
                PlatformVibratorInstance?.Vibrate(VibrationEffect.CreateOneShot(milliseconds, amplitude < 1 ? 1 : amplitude), LazyAudioAttributes.Value);
            }
            else
            {
                // Below Android 8 the legacy call takes only a duration, so the amplitude argument
                // is ignored here.
                PlatformVibratorInstance?.Vibrate(milliseconds, LazyAudioAttributes.Value);
            }
#pragma warning restore CA1416 // Validate platform compatibility
        }

        private void CheckAndTryLoadVibratorService()
        {
            // While no vibrator is stored the lookup repeats on every call, so a vibrator that
            // becomes available later is still picked up.
            if (PlatformVibratorInstance is null)
            {
#pragma warning disable CA1416 // Validate platform compatibility
                // From Android 12 the default vibrator comes from the vibrator manager service;
                // earlier versions ask for the vibrator service directly.
                if (OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.S))
#pragma warning restore CA1416 // Validate platform compatibility
                {
                    var vibratorManager = global::Android.App.Application.Context?.GetSystemService(Context.VibratorManagerService) as VibratorManager;
                    PlatformVibratorInstance = vibratorManager?.DefaultVibrator;
                }
                else
                {
                    PlatformVibratorInstance = global::Android.App.Application.Context?.GetSystemService(Context.VibratorService) as Vibrator;
                }
            }
        }
    }
}
