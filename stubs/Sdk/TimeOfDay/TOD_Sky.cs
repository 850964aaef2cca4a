// Stand-in for Time of Day's sky dome component (TOD_Sky): the two values the player sets and reads; nothing is drawn.
using UnityEngine;

public class TOD_Sky : MonoBehaviour
{
    // How much the info view fades the sky (0..1).
    public float infoFade;

    // How visible the sky is at the current zoom (0..1); fully visible unless set.
    public float ZoomAlpha = 1f;
}
