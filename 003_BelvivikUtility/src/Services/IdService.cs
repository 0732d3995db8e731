/*
 * Awaits the Firebase installation ID through AsAsync and returns it via ToString; failures are
 * not caught, so they reach the caller.
 */
using Android.Gms.Extensions;
using Java.Lang;
using System.Threading.Tasks;
using Firebase.Installations;

namespace Belvivik.Utility.Services;

public class IdService : IIdService
{


    public async Task<string> GetFid()
    {
        return (await FirebaseInstallations.Instance.GetId().AsAsync<Java.Lang.Object>()).ToString();
    }
}
