// Stand-in for the Google Play licence check component (GooglePlay): the licence service always refuses.
using UnityEngine;

// The player adds it to a hidden object and gives it the public key; the check never allows.
public class GooglePlay : MonoBehaviour
{
    // The Google Play answer for an unlicensed copy.
    public const int NotLicensed = 0x0561;

    public string PublicKey_Modulus_Base64;
    public string PublicKey_Exponent_Base64;

    public bool IsLicensed
    {
        get { return false; }
    }

    public int ResponseCode
    {
        get { return NotLicensed; }
    }
}
