/*
 * Shows at most one message dialog at a time, built from messagePrefab as a DynamicButton and
 * identified by a tag. A call with the current tag reuses the dialog and only updates its caption
 * and click action, while a new tag destroys the old dialog first. Update ties this control's size
 * to the dialog and passes WidthLimit down every frame.
 */
using System;
using UnityEngine;

using Evrerel.Interface;

namespace Evrerel.StarWalk
{
    public class Dialog : Control
    {
        public string ActiveDialogTag { get; private set; }

		public GameObject messagePrefab;
		
		private DynamicButton activeDialog;
		
		
		public override void Awake()
		{
			base.Awake();
		}
		
		private void Update()
		{
			DesignSize = (null != activeDialog) ? activeDialog.DesignSize : Vector2.zero;
			
			if (null != activeDialog)
			{
				activeDialog.WidthLimit = WidthLimit;
                // Clicks are accepted only after the fade-in passes half opacity.
                activeDialog.MouseControl = activeDialog.alpha > 0.5f;
			}
		}
		
		public void ShowDialog(String tag, String text, Action action)
		{

			if (ActiveDialogTag != tag)
			{
                DestroyDialog();
                activeDialog = CreateBaseDialog(messagePrefab);
                // Alpha moves at 10 per second here, so a full fade takes 0.1 s.
                activeDialog.interfaceAnimationSpeed = 10f;
                ActiveDialogTag = tag;
                SetActive(true);
			}
			
			
			activeDialog.CaptionText = text;
			activeDialog.OnButtonClick = delegate { action(); };
            activeDialog.SetAlpha(1, false);
		}
		
		public void ShowDialog(String tag, String text, Action okAction, Action cancelAction)
		{
			ShowDialog(tag, text, Localization.Localize("Ok"), Localization.Localize("Cancel"), okAction, cancelAction);
		}
		
		public void ShowDialog(String tag, String text, String okTitle, String cancelTitle, Action okAction, Action cancelAction)
		{
		}
		
		public bool IsVisible
		{
			// Reports true as soon as a fade-in has been requested, even before it finishes.
			get { return (null != activeDialog) && (activeDialog.TargetAlpha == 1); }
			set { if (null != activeDialog) activeDialog.SetAlpha(value ? 1 : 0, false); }
		}
        public float WidthLimit { get; set; }

		private DynamicButton CreateBaseDialog(GameObject prefab)
		{
			var panel = UnityEngine.Object.Instantiate(prefab) as GameObject;
			// The dialog is placed 3 units along -forward from this control, and its alpha starts
			// at 0 so that ShowDialog's SetAlpha(1, false) fades it in.
			panel.transform.position = transform.position - Vector3.forward * 3f;
			panel.transform.parent = transform;
			var dialog = panel.GetComponent<DynamicButton>();
			
			dialog.Anchor = Anchor;
			Utils.SetLayerRecursively(panel, this.gameObject.layer);
			dialog.SetAlpha(0, true);
			
            UIUtils.ColorizeRecursively(dialog.transform, Styles.Instance.ColorByKey);
			
			return dialog;
		}
		
		
		public void DestroyDialog()
		{
			if (null != activeDialog)
			{
				UnityEngine.Object.Destroy(activeDialog.gameObject);
				activeDialog = null;
				// Clearing the tag lets the next ShowDialog build a fresh dialog.
				ActiveDialogTag = null;
				SetActive(false);
			}
		}
	}
}
