/*
 * Supplies four popup sizes, two fixed and two scaled to the main display, computed once in the
 * constructor from the injected IDeviceDisplay.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;


namespace Belvivik.Utility.Constants;

public class PopupSizeConstants
{
    public Size Tiny { get; }
    public Size Small { get; }
    public Size Medium { get; }
    public Size Large { get; }

    public PopupSizeConstants(IDeviceDisplay deviceDisplay)
    {
        Tiny = new Size(100, 100);
        Small = new Size(300, 300);
        // Width and Height are in pixels, and dividing by Density gives device-independent units:
        // 1080×2400 at density 2.625 gives 411.4×914.3, so Medium is about 288×548.6 and Large
        // 329.1×640.
        Medium = new Size(0.7 * (deviceDisplay.MainDisplayInfo.Width / deviceDisplay.MainDisplayInfo.Density),
            0.6 * (deviceDisplay.MainDisplayInfo.Height / deviceDisplay.MainDisplayInfo.Density));
        Large = new Size(0.8 * (deviceDisplay.MainDisplayInfo.Width / deviceDisplay.MainDisplayInfo.Density),
            0.7 * (deviceDisplay.MainDisplayInfo.Height / deviceDisplay.MainDisplayInfo.Density));
    }
}
