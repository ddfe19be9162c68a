/*
 * Runtime setting names: versions, plan, platform, bundle data, feature switches, OBB and
 * GoogleLVL values.
 */
namespace DRATEREX.Deploy.Runtime
{
	public enum CommonRuntimeSettings
	{
		VCSVersion,
		UnityVersion,
		PlanName,
		Platform,
		BundleVersion,
		BundleIdentifier,
		BundleVersionCode,
		IAPEnabled,
		OverlayMode,
		AdvertisementEnabled,
		OBBMode,
		OBBVersion,
		GoogleLVLKey,
		GoogleLVLMod,
		GoogleLVLExp,
		AndroidTargetSDK
	}
}
