/*
 * Receives a whitespace-separated message from the native loader and forwards its index, width,
 * height and grayscale flag to ImageLoader's static dispatch.
 */
using Platform;
using UnityEngine;

public class HDSurfaceLoaderDispatcher : MonoBehaviour 
{
	public void LoadedTextureCallback(string msg)
	{
	}
	public void ReadTextureDataCallback (string msg)
	{
		//Split the incoming data string
		string[] splitdata = msg.Split(new char[0]);

		//Map Datapoint
		int index = System.Convert.ToInt16(splitdata[0]);
		int width = System.Convert.ToInt16(splitdata[1]);
		int height = System.Convert.ToInt16(splitdata[2]);
		int grayscale = System.Convert.ToInt16(splitdata[3]);
		Platform.ImageLoader.OnImageDataLoadedStatic(index, width, height, grayscale);
	}
}
