/*
 * Only stores two inspector flags: a test toggle and quit-on-check-failure.
 */
using UnityEngine;

public class OculusPlatformEntitlementCheck : MonoBehaviour
{
	public bool doTest;

	[Tooltip("Quit app on Entitlement Check Fail")]
	public bool quitOnFail = true;
}
