/// <summary>
/// The app's licence public key (RSA modulus and exponent, base64). Placeholders that must be
/// replaced with the real key; with them no licence answer verifies.
/// </summary>
public static class GooglePublicKeys
{
	public const string ModulusBase64 = "YOUR_LICENCE_KEY_MODULUS_BASE64";
	public const string ExponentBase64 = "YOUR_LICENCE_KEY_EXPONENT_BASE64";
}
