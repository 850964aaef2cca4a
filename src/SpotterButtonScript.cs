using UnityEngine;
using Evrerel.Interface;

public class SpotterButtonScript : MonoBehaviour
{
	private Evrerel.Interface.Sprite arrow;

	private void Awake()
	{
		arrow = transform.Find("arrow").GetComponent<Evrerel.Interface.Sprite>();
		GetComponent<Button>().OnButtonClick = who => Evrerel.StarWalk.SkyCore.spotterSwitcher.Switch();
	}

	private void Update()
	{
		float heading = 0;

#if UNITY_EDITOR
		heading = Mouse.GetX() * 360 / Screen.width;
#else
		heading = Evrerel.StarWalk.SkyCore.gyroCompass.Heading();
#endif
		
		arrow.transform.localRotation = Quaternion.AngleAxis(heading, Vector3.forward);
	}
}
