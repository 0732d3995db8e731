using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;

namespace Belvivik.Ble.Models;

public partial class KnownBluetoothDevice
{
    public event EventHandler<EventArgs>? OnRemoveItemClicked;

    //--- properties: --------------------------------------------------------

    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty(PropertyName = "bluetoothaddress")]
    public Guid BluetoothAddress { get; set; } = Guid.Empty;

    /// <summary>
    /// An empty name gives an empty string, since FirstOrDefault returns '\0' which is then
    /// converted.
    /// </summary>
    [JsonIgnore]
    public string FirstLetterOfName => Name?.FirstOrDefault().ToString() ?? string.Empty;

    //--- commands: ----------------------------------------------------------

    [RelayCommand]
    public void RemoveItemClicked()
    {
        OnRemoveItemClicked?.Invoke(this, EventArgs.Empty);
    }
}
