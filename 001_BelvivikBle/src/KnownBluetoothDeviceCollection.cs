/*
 * Observable list of remembered BLE devices that mirrors itself into storage. Each add or remove
 * attaches or detaches the item's remove-click handler and writes the whole collection back to
 * IBleStorage, so a remove click on an item deletes and persists it. On construction, stored
 * devices whose names match no cached supported device are pruned first, and the rest are loaded
 * sorted by name.
 */
using MvvmHelpers;
using Belvivik.Ble.Models;

namespace Belvivik.Ble;

using IBleStorage = Belvivik.Ble.Storage.IBleStorage;
public class KnownBluetoothDeviceCollection : ObservableRangeCollection<KnownBluetoothDevice>
{
    private readonly IBleStorage _cacheStorage;

    public KnownBluetoothDeviceCollection(IBleStorage cacheStorage)
    {
        _cacheStorage = cacheStorage;

        RemoveUnsupportedKnownDevices();
        
        // This calls the AddRange declared below, so loaded items get their click handler and the
        // sorted list is written back to storage.
        AddRange(_cacheStorage.KnownBluetoothDevices.OrderBy(item => item.Name));
    }

    /// <summary>
    /// These methods hide the base members with new rather than overriding them. A call made
    /// through a base-class reference skips the handler wiring and the storage write.
    /// </summary>
    public new void Add(KnownBluetoothDevice item)
    {
        base.Add(item);
        item.OnRemoveItemClicked += OnRemoveItemClicked;
        _cacheStorage.KnownBluetoothDevices = this;
    }

    public new void Remove(KnownBluetoothDevice item)
    {
        item.OnRemoveItemClicked -= OnRemoveItemClicked;
        base.Remove(item);
        _cacheStorage.KnownBluetoothDevices = this;
    }

    public new void AddRange(IEnumerable<KnownBluetoothDevice> items)
    {
        items.ToList().ForEach(item => item.OnRemoveItemClicked += OnRemoveItemClicked);
        base.AddRange(items);
        _cacheStorage.KnownBluetoothDevices = this;
    }

    public new void RemoveRange(IEnumerable<KnownBluetoothDevice> items)
    {
        items.ToList().ForEach(item => item.OnRemoveItemClicked -= OnRemoveItemClicked);
        base.RemoveRange(items);
        _cacheStorage.KnownBluetoothDevices = this;
    }
    
    /// <summary>
    /// The sender must be the device itself; any other sender is ignored.
    /// </summary>
    private void OnRemoveItemClicked(object? sender, EventArgs e)
    {
        if (sender is KnownBluetoothDevice device)
        {
            Remove(device);
        }
    }

    private void RemoveUnsupportedKnownDevices()
    {
        var newCollection = new List<KnownBluetoothDevice>();
        var removeCount = 0;

        foreach (var knownDevice in _cacheStorage.KnownBluetoothDevices)
        {
            // The known name has its spaces removed and is upper-cased, then it must contain a
            // supported name. For example, "Max 2 Pro" becomes "MAX2PRO" and matches "max2", but
            // it does not match "Max 2", because the supported name keeps its space.
            if (_cacheStorage.CachedSupportedDevice.Data.Any(item => knownDevice.Name.Replace(" ", "").ToUpper().Contains((item.DeviceName ?? "").ToUpper())))
            {
                newCollection.Add(knownDevice);
            }
            else
            {
                removeCount++;
            }
        }
        // Storage is rewritten only when at least one device was removed.
        if (removeCount > 0)
        {
            _cacheStorage.KnownBluetoothDevices = newCollection;
        }
    }
}
