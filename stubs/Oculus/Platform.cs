// Stand-in for the Oculus Platform SDK parts the game's Oculus.Platform files call: a sign-in service that is never initialized here.
using System;

namespace Oculus.Platform {
	public static class Core {
		public static bool IsInitialized() {
			return false;
		}
	}

	public static class CAPI {
		public static ulong ovr_Party_GetCurrent() { return 0; }
		public static void ovr_UnityResetTestPlatform() { }
		public static void ovr_UnityInitGlobals(IntPtr loggingCB) { }
		public static ulong ovr_PlatformInitializeWithAccessToken(ulong appID, string accessToken) { return 0; }
	}

	public class Request<T> {
		public Request(ulong requestID) {
		}
	}

	public static class PlatformSettings {
		public static string AppID = "";
	}

	public static class StandalonePlatformSettings {
		public static string OculusPlatformTestUserAccessToken = "";
	}
}

namespace Oculus.Platform.Models {
	public class Party { }

	public class PlatformInitialize { }
}
