// Stand-in for Android.OS, Android.Media and AndroidX.Media: bundles, the phone's vibrator and the
// attribute objects its calls take. The vibrator records every call and prints one line each.
using Android.Media;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Honeycomb = 11,
        O = 26,
        S = 31,
        Tiramisu = 33
    }

    /// <summary>Keeps each value with its own type, as Android's Bundle does.</summary>
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new();

        public ICollection<string> KeySet() => _values.Keys;

        public object? Get(string key) => _values.GetValueOrDefault(key);

        public void PutString(string key, string value) => _values[key] = value;
        public void PutStringArray(string key, string[] value) => _values[key] = value;
        public void PutStringArrayList(string key, IList<string> value) => _values[key] = value;
        public void PutInt(string key, int value) => _values[key] = value;
        public void PutIntArray(string key, int[] value) => _values[key] = value;
        public void PutDouble(string key, double value) => _values[key] = value;
        public void PutDoubleArray(string key, double[] value) => _values[key] = value;
        public void PutLong(string key, long value) => _values[key] = value;
        public void PutLongArray(string key, long[] value) => _values[key] = value;
        public void PutFloat(string key, float value) => _values[key] = value;
        public void PutFloatArray(string key, float[] value) => _values[key] = value;
        public void PutShort(string key, short value) => _values[key] = value;
        public void PutShortArray(string key, short[] value) => _values[key] = value;
        public void PutChar(string key, char value) => _values[key] = value;
        public void PutCharArray(string key, char[] value) => _values[key] = value;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public void PutBooleanArray(string key, bool[] value) => _values[key] = value;
    }

    /// <summary>One call the vibrator received; Amplitude is null where the call gives none.</summary>
    public record VibratorCall(string Kind, long Milliseconds, int? Amplitude);

    public class Vibrator : Java.Lang.Object
    {
        private readonly List<VibratorCall> _calls = new();

        /// <summary>
        /// Always true here. On a device, both this and HasAmplitudeControl depend on the hardware.
        /// </summary>
        public bool HasVibrator => true;

        public bool HasAmplitudeControl => true;

        /// <summary>Every Vibrate and Cancel so far, oldest first.</summary>
        public IReadOnlyList<VibratorCall> Calls
        {
            get { lock (_calls) return _calls.ToList(); }
        }

        public void ClearCalls()
        {
            lock (_calls) _calls.Clear();
        }

        public void Cancel() => Record(new VibratorCall("cancel", 0, null));

        public void Vibrate(long milliseconds, AudioAttributes? attributes) => Record(new VibratorCall("vibrate", milliseconds, null));

        public void Vibrate(VibrationEffect effect, AudioAttributes? attributes) => Record(new VibratorCall("vibrate", effect.Milliseconds, effect.Amplitude));

        public void Vibrate(VibrationEffect effect, VibrationAttributes attributes) => Record(new VibratorCall("vibrate", effect.Milliseconds, effect.Amplitude));

        private void Record(VibratorCall call)
        {
            lock (_calls) _calls.Add(call);
            Console.WriteLine(call.Kind == "cancel"
                ? "[vibrator] cancel"
                : $"[vibrator] vibrate {call.Milliseconds} ms" + (call.Amplitude is int amplitude ? $" at {amplitude}" : string.Empty));
        }
    }

    public class VibratorManager : Java.Lang.Object
    {
        public VibratorManager(Vibrator defaultVibrator) => DefaultVibrator = defaultVibrator;

        public Vibrator DefaultVibrator { get; }
    }

    public class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;

        private VibrationEffect(long milliseconds, int amplitude)
        {
            Milliseconds = milliseconds;
            Amplitude = amplitude;
        }

        public long Milliseconds { get; }

        public int Amplitude { get; }

        /// <summary>
        /// This stub does no checks. Android throws when milliseconds is not positive, or when
        /// amplitude is neither DefaultAmplitude nor 1 to 255.
        /// </summary>
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new(milliseconds, amplitude);
    }

    public class VibrationAttributes : Java.Lang.Object
    {
        public const int UsageAlarm = 17;

        /// <summary>
        /// The usage is ignored, and blank attributes are returned.
        /// </summary>
        public static VibrationAttributes CreateForUsage(int usage) => new();
    }
}

namespace Android.Media
{
    public class AudioAttributes : Java.Lang.Object
    {
    }
}

namespace AndroidX.Media
{
    public class AudioAttributesCompat : Java.Lang.Object
    {
        public const int ContentTypeSonification = 4;
        public const int UsageAlarm = 4;

        private readonly AudioAttributes _attributes;

        private AudioAttributesCompat(AudioAttributes attributes) => _attributes = attributes;

        public Java.Lang.Object Unwrap() => _attributes;

        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Both setters ignore their values, so Build always wraps plain attributes.
            /// </summary>
            public Builder SetContentType(int contentType) => this;

            public Builder SetUsage(int usage) => this;

            public AudioAttributesCompat Build() => new(new AudioAttributes());
        }
    }
}
