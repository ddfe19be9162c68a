/*
 * Fields for the URL encoder: mostly Android options, plus iOS languages, settings version and IAP
 * modes.
 */
namespace DRATEREX.Deploy
{
	public enum URLEncoderFields
	{
		AndroidOBBMode,
		AndroidKeyAlias,
		AndroidOBBExcludes,
		AndroidVersion,
		iOSLanguages,
		SettingsVersion,
		IAPModes,
		GoogleLVL,
		OBBVersion,
		GoogleLVLMod,
		GoogleLVLExp,
		Android360AppKey,
		Android360AppID,
		AndroidHuaweiDrmKey,
		AndroidHuaweiDrmID
	}
}
