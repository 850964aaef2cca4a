/*
 * Holds one global static flag, nightColor, which starts false.
 */
using UnityEngine;
using Evrerel.Sky;
using Evrerel;

public static class TuneHTML {
	public static bool nightColor=false;
    
}
