/*
 * Starts the Skylive scene: it links the audio switches to the saved States, opens the Skylive
 * panel, and loads levelToLoad once any panel closes. A shortcut call that does not end in
 * openskylive is saved and closes the panel, which starts that load. The saved shortcut is then
 * passed on through a BroadcastObject that is kept alive across the level change.
 */
using UnityEngine;
using System;
using System.Collections;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{

public class SkyLiveInterfaceScript : BaseInterfaceScript
{

	public override void Awake ()
	{
		base.Awake ();
		Audio.IsSoundsOn = () => States.isSounds;
		Audio.IsMusicOn = () => States.isMusic;
		panelManager.RegisterPanel<SkyliveScript> ("Skylive/Skylive");
	}

	private void Start()
	{
		States.Load();
		Layout(null);
		panelManager.Open<SkyliveScript>();
		// Any panel closing triggers the load, not only SkyliveScript.
		panelManager.OnPanelDidClose += (Panel panel) =>
		{
			StartCoroutine (LoadLevel());
		};

		RunApplication.Step();


		Singleton<ExternalActivity>.Instance.Subscribe(ExternalActivity.Type.Shortcut, OnShortcutCall);
	}

	public string levelToLoad;
	string broadcastShortcutMessage;

	IEnumerator LoadLevel()
	{
		if(!string.IsNullOrEmpty(levelToLoad))
		{
			NativeLog.Log("SkyLiveInterfaceScript.LoadLevel");
			// Unsubscribes before the level change, so no further shortcut calls reach this
			// script.
			Singleton<ExternalActivity>.Instance.Unsubscribe(ExternalActivity.Type.Shortcut, OnShortcutCall);
			BroadcastShortcut();
			Application.LoadLevel(levelToLoad);
			yield break;
		}
	}

	void BroadcastShortcut()
	{
		if(string.IsNullOrEmpty(broadcastShortcutMessage))
			return;
		var broadcastObject = GameObject.Find("BroadcastObject");
		if(broadcastObject == null)
			return;
		var broadcastComponent = broadcastObject.GetComponent<BroadcastObject>();
		if(broadcastComponent == null)
			return;
		GameObject.DontDestroyOnLoad(broadcastObject); // ignore Unity bugs: http://forum.unity3d.com/threads/137522-DontDestroyOnLoad-not-working
		broadcastComponent.SendMessage("Interface", "OnShortcutCall", broadcastShortcutMessage);
	}

	void OnShortcutCall(string type)
	{
		NativeLog.Log("SkyLiveInterfaceScript.OnShortcutCall: " + type);
		if(!type.EndsWith("openskylive"))
		{
			broadcastShortcutMessage = type;
			panelManager.Close<SkyliveScript>();
		}
	}
}

}
