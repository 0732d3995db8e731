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
    /// A null name gives an empty string; an empty name gives "\0", since FirstOrDefault
    /// returns '\0' there.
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
