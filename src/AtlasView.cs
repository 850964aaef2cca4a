/*
 * Drives a searchable atlas list. Typing in the edit field sends the text to atlasProvider as a
 * search, then empties the list and scrolls it back to the start so it is rebuilt. Prepare loads a
 * planet's atlas and clears both the text and the search. atlasProvider must be set, through
 * SetAtlasProvider or the public field, before Prepare or any text change. Enabling the view
 * resets the list and shows the edit field; disabling hides the field.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Sky.Atlas;

public class AtlasView : Control {
	public delegate void OnAtlasItemSelectedDelegate(FeatureData item);
	private AtlasList commonList;
	private ClippingPanel listClippingPanel;
	private Control editBar;
	private EditText editText;

	public AtlasProvider atlasProvider;

	public OnAtlasItemSelectedDelegate OnAtlasItemSelected;

	public void CloseKeyboard()
	{
		editText.SetVisibility(false);
		editText.SetVisibility(true);
	}

	public override void Awake() {
		// The list stays inactive until OnReset turns it on when the view is enabled.
		commonList = transform.Find("CommonList").GetComponent<AtlasList>();
		commonList.SetActive(false);
		listClippingPanel = transform.Find("ListClippingPanel").GetComponent<ClippingPanel>();
		editBar = transform.Find("EditBar").GetComponent<Control>();
		editText = editBar.transform.Find("SearchBar/EditField").GetComponent<EditText>();
		// This subscription is undone in OnDestroy.
		editText.OnTextChanged += OnSearchTextChanged;
		// Only z changes; x and y keep their current values.
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -10000);
	}

	void OnDestroy() {
		editText.OnTextChanged -= OnSearchTextChanged;
	}

	public void SetAtlasProvider(AtlasProvider atlasProvider) {
		this.atlasProvider = atlasProvider;
	}

	public void Prepare(string planetTag, float planetRadius) {
		// Loads the atlas first, so later resets and searches run against the new planet. An empty
		// search string takes the provider out of search mode.
		atlasProvider.LoadAtlasForPlanet(planetTag, planetRadius);
		commonList.ResetContent();
		editText.SetText(string.Empty);
		atlasProvider.UpdateSearchResults(string.Empty);
	}

	private void ScrollToStart() {
		commonList.ScrollToItem(0, 0, false);
	}

	public override void OnEnableImplEvrerel () {
		OnReset();
		ChangeState(true);
	}

	public override void OnDisableImplEvrerel() {
		ChangeState(false);
	}

	private void OnReset()
	{
		commonList.SetActive(true);
		ScrollToStart ();
		commonList.BorderMin.y = 0f;

		commonList.ResetContent();
		listClippingPanel.BorderMin.y = 0f;
	}

	

	void OnSearchTextChanged(EditText who, string text)
	{
		// Both branches rebuild from the provider's updated results. Only the empty-text branch
		// also reactivates the list, through OnReset.
		if(text.Length == 0) {
			atlasProvider.UpdateSearchResults(text);
			OnReset();
			return;
		}
        else {
			atlasProvider.UpdateSearchResults(text);
			commonList.BorderMin.y = 0f;
			commonList.ResetContent();
			commonList.ScrollToItem(0, 0, false);
			listClippingPanel.BorderMin.y = 0f;
		}
	}

	public void ChangeState(bool val) {
		editText.SetVisibility(val);
	}

	public bool IsProcessingAnimation {
		get {
			return false;
		}
	}
}
