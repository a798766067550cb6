/*
 * Wraps the native current-party call in a typed request, returning null before Core is
 * initialized.
 */
namespace Oculus.Platform
{
  using UnityEngine;
  using Oculus.Platform.Models;

  public static class Parties
  {
    public static Request<Party> GetCurrent()
    {
      if (!Core.IsInitialized())
      {
        return null;
      }

      return new Request<Party>(CAPI.ovr_Party_GetCurrent());
    }
  }
}
