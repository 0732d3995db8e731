/*
 * Carries an activity result's request code, result code and optional payload to event handlers;
 * Data defaults to null.
 */
namespace Belvivik.Utility.Lifecycle
{
    public class ActivityResultEventArgs : EventArgs
    {
        public int RequestCode { get; }
        public int ResultCode { get; }
        public object Data { get; }

        public ActivityResultEventArgs(int requestCode, int resultCode, object data = null)
        {
            RequestCode = requestCode;
            ResultCode = resultCode;
            Data = data;
        }
    }
}
