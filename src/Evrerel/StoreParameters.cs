/*
 * Exposes the store public key as a compile-time constant.
 */
using UnityEngine;
 
namespace Evrerel {
  public class StoreParameters {
    public const string StoreKey = "YOUR_STORE_PUBLIC_KEY";
	}
}  
