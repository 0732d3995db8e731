/*
 * Backend calls for the minimum app version, supported Bluetooth devices and Android purchase
 * checks; RestService returns null, an empty list or false on failure.
 */
using System;
using Belvivik.Utility;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belvivik.Utility.Services;

public interface IRestApiService {
    Task<Version?> GetMinimumRequiredVersionForRemote();

    Task<List<T>> GetSupportedBluetoothDeviceList<T>() where T : class, new();
    Task<bool> VerifyPurchaseAndroid(string receipt);

    Task<bool> VerifyRedeemedPurchaseAndroid(string receipt);
}
