/*
 * Starts the Oculus Platform inside the Unity editor using the app ID and the test-user access
 * token from settings. It throws a UnityException if either is empty, then resets the test
 * platform, sets up globals and returns the initialize request.
 */
namespace Oculus.Platform
{
  using System;
  using System.Runtime.InteropServices;
  using UnityEngine;
  using Oculus.Platform.Models;

  public sealed class StandalonePlatform
  {
    public StandalonePlatform()
    {
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UnityLogDelegate(IntPtr tag, IntPtr msg);

    public Request<PlatformInitialize> InitializeInEditor()
    {
      if (string.IsNullOrEmpty(PlatformSettings.AppID))
      {
        throw new UnityException(
          "Update your App ID by selecting 'Oculus Platform' -> 'Edit Settings'");
      }
      String appId = PlatformSettings.AppID;

      if (string.IsNullOrEmpty(StandalonePlatformSettings.OculusPlatformTestUserAccessToken))
      {
        throw new UnityException(
          "Update your standalone credentials by selecting 'Oculus Platform' -> 'Edit Settings'");
      }
      String accessToken = StandalonePlatformSettings.OculusPlatformTestUserAccessToken;

      CAPI.ovr_UnityResetTestPlatform();
      CAPI.ovr_UnityInitGlobals(IntPtr.Zero);
      // UInt64.Parse throws FormatException or OverflowException if the app ID is not a decimal
      // number within ulong range.
      return new Request<PlatformInitialize>(CAPI.ovr_PlatformInitializeWithAccessToken(UInt64.Parse(appId), accessToken));
    }
  }
}
