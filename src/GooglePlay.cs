using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Asks Google Play's licensing service whether this install is licensed. The answer comes later;
/// it counts as licensed only when the service says LICENSED and its signed data, naming this
/// request's nonce and package, verifies against the public key.
/// </summary>
public class GooglePlay : MonoBehaviour
{
	public const int Licensed = 0x0;
	public const int NotLicensed = 0x1;

	public string PublicKey_Modulus_Base64;
	public string PublicKey_Exponent_Base64;

	private long nonce;

	public bool IsLicensed { get; private set; }

	/// <summary>
	/// -1 until the service answers.
	/// </summary>
	public int ResponseCode { get; private set; } = -1;

	private void Start()
	{
		// The keys are set after the component is added, so the request waits for Start.
		nonce = new System.Random().NextInt64();
		AndroidJavaObject service = new AndroidJavaObject("com.android.vending.licensing.ILicensingService");
		service.Call("checkLicense", nonce, Application.identifier, new ResultListener(this));
	}

	private void OnLicenseResult(int responseCode, string signedData, string signature)
	{
		ResponseCode = responseCode;
		IsLicensed = responseCode == Licensed && Verify(signedData, signature);
		Debug.Log("GooglePlay: licence " + (IsLicensed ? "confirmed" : "refused") + ", response " + responseCode);
	}

	/// <summary>
	/// signedData is "responseCode|nonce|packageName|versionCode|userId|timestamp", signed with
	/// SHA1withRSA.
	/// </summary>
	private bool Verify(string signedData, string signature)
	{
		if (string.IsNullOrEmpty(signedData) || string.IsNullOrEmpty(signature))
			return false;

		try
		{
			RSAParameters key = new RSAParameters();
			key.Modulus = Convert.FromBase64String(PublicKey_Modulus_Base64);
			key.Exponent = Convert.FromBase64String(PublicKey_Exponent_Base64);
			using (RSA rsa = RSA.Create())
			{
				rsa.ImportParameters(key);
				if (!rsa.VerifyData(Encoding.UTF8.GetBytes(signedData), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
					return false;
			}
		}
		catch (Exception e)
		{
			Debug.LogError("GooglePlay.Verify: " + e.Message);
			return false;
		}

		string[] fields = signedData.Split('|');
		return fields.Length > 2 && fields[0] == Licensed.ToString() && fields[1] == nonce.ToString() && fields[2] == Application.identifier;
	}

	private class ResultListener : AndroidJavaProxy
	{
		private readonly GooglePlay owner;

		public ResultListener(GooglePlay owner) : base("com.android.vending.licensing.ILicenseResultListener")
		{
			this.owner = owner;
		}

		public void verifyLicense(int responseCode, string signedData, string signature)
		{
			owner.OnLicenseResult(responseCode, signedData, signature);
		}
	}
}
