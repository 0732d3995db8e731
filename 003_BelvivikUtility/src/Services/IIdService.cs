/*
 * Supplies an installation identifier as a string; IdService reads it from Firebase Installations.
 */
using System.Threading.Tasks;

namespace Belvivik.Utility.Services;

public interface IIdService
{
    Task<string> GetFid();
}
