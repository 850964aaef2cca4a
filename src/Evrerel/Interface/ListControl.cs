/*
 * Shows a scrolling list of sections, each with a header and items, along one axis (Dimension),
 * and keeps controls alive only for entries that overlap the visible range. Subclasses supply the
 * counts, sizes and controls through the virtual methods. CalculateOffsets caches every size and
 * its running offset. OnLayout compares these with scrollPosition to create, place and remove
 * controls. OnMove, OnSlide and OnWheel set the position, speed and target. Update then eases
 * scrollPosition toward targetPosition while the list is not being dragged. A totalSpace of zero
 * marks the cached offsets as stale, and the next OnLayout, ScrollToPos or ScrollToItem
 * recalculates them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Evrerel.Interface {

public class ListControl : Control, IListControl {
	/**
		Количество разделов
	*/
	public virtual int SectionCount() {
		return 1;
	}
	/**
		Количество элементов в разделе
	*/
	public virtual int ItemCount(int section) {
		return 0;
	}

	/**
		Создает разделитель. Возвращенный рукстволами распоряжаеться этот объект
		обычно это объект на основе Control, хотя может быть любым
		*/
	public virtual Control CreateHeader(int section) {
		return null;
	}

	/**
		Создает заполнитель раздела. Возвращенный рукстволами распоряжаеться этот
		объект обычно это объект на основе Control, хотя может быть любым
		*/
	public virtual Control CreateItem(int section, int index) {
		return null;
	}

	/**
		Определяет, должен ли разделитель раздела быть декструирован при удалении
		за область видимости или лучше сдать на склад/кешировать
		*/
	public virtual bool WillHeaderDestroy(Control ctrl, int section) {
		return true;
	}

	/**
		Определяет, должен ли заполнитель элемента быть декструирован при удалении
		за область видимости или лучше сдать на склад/кешировать
		*/
	public virtual bool WillItemDestroy(Control ctrl, int section, int index) {
		return true;
	}

	/**
		Размер разделителя
		*/
	public virtual float GetHeaderSpace(int section) {
		return 0.0f;
	}

	/**
		Размер заполнителя
		*/
	public virtual float GetItemSpace(int section, int index) {
		return 0.0f;
	}

	/**
		Вызывается при тачк на определенном элементе
		*/
	public virtual void OnItemClick(int section, int index) {
	}

	/**
		Вызывается при тачк на определенном разделителе
		*/
	public virtual void OnHeaderClick(int section) {
	}

	/**
		Вызывается при тачк в область без выделения/рамок
	*/
	public virtual void OnBesideClick() {
	}

	/**
		Вставки
	*/
	public float InsetedSize {
		get {
			// Gives the viewport length in design units. For example, a size of 1000 px with
			// PixelScale 2 and insets of 10 and 20 gives 1000/2 - 10 - 20 = 470.
			return size[Dimension] / PixelScale - minInset - maxInset;
		}
	}

	/**
		Определяет, является ли элемент последним в разделе
		*/
	public bool IsLastItemInSection(int section, int index) {
		// With zero items this compares against -1, so no index matches.
		return index == ItemCount(section) - 1;
	}

	//---------------------------------------------

	public int Dimension = 1;

	/// <summary>
	/// Can hold null values when CreateHeader returned null. The key stays, so the header is not
	/// requested again until it is removed.
	/// </summary>
	private Dictionary<int, Control> visibleHeaders = new Dictionary<int, Control>();
	private List<float> headerSpaces = new List<float>();
	private List<float> headerOffsets = new List<float>();
	/// <summary>
	/// Keyed by (section, index), and, like the headers, can hold null controls.
	/// </summary>
	private Dictionary<KeyValuePair<int, int>, Control> visibleItems = new Dictionary<KeyValuePair<int, int>, Control>();
	/// <summary>
	/// Parallel per-section lists filled by CalculateOffsets. Offsets are measured from the start
	/// of the list and include all earlier headers.
	/// </summary>
	private List<List<float>> itemSpaces = new List<List<float>>();
	private List<List<float>> itemOffsets = new List<List<float>>();

	public ClippingPanel clippingPanel;

	/// <summary>
	/// Sum of all header and item sizes. Zero means the offsets must be recalculated.
	/// </summary>
	private float totalSpace;

	/// <summary>
	/// Distance the content has scrolled past the viewport start. While dragging it can go below 0
	/// or beyond totalSpace - InsetedSize.
	/// </summary>
	protected float scrollPosition;
	private float scrollSpeed;
	private float targetPosition;
	/// <summary>
	/// Turns a distance into a speed: speed = distance * 2.
	/// </summary>
	private const float scrollFriction = 2f;

	/// <summary>
	/// Starting point of the easing that Update runs toward targetPosition. A releaseTime of 0
	/// means no easing is active.
	/// </summary>
	private float releasePosition;
	private float releaseTime;

	public bool useWholePixelDisplacement;

	public float minInset;
	public float maxInset;

	// discrete magnet
	public bool discreteMagnet = true;

	//---------------------------------------------

	public override void OnClick(Vector2 pos) {
		// Swallows the tap and stops scrolling when the list is still moving fast, or is
		// overscrolled past ClickLimit() at either end.
		if(ScrollMousePriority && Mathf.Abs(scrollSpeed) > 50
			|| scrollPosition < -ClickLimit() || scrollPosition > Mathf.Max(0f, totalSpace-InsetedSize) + ClickLimit()) {
			// парируем тачк при быстром или запредельном скроле
			StopScrolling();
			return;
		}

		// Tap coordinate along the axis, measured from the screen centre. It is compared with each
		// control's position and half its size. Headers are tested first, so a header wins over an
		// item beneath it.
		float dim = (pos - new Vector2(Screen.width, Screen.height) / 2)[Dimension];
		foreach(var hc in visibleHeaders) {
			if(hc.Value == null) {
				continue;
			}
			float hpos = hc.Value.position[Dimension];
			float hsize = hc.Value.GetSize(false)[Dimension];
			if(hpos - hsize / 2 < dim && hpos + hsize / 2 > dim) {
				OnHeaderClick(hc.Key);
				return;
			}
		}
		foreach(var ic in visibleItems) {
			if(ic.Value == null) {
				continue;
			}
			float ipos = ic.Value.position[Dimension];
			float isize = ic.Value.GetSize(false)[Dimension];
			if(ipos - isize / 2 < dim && ipos + isize / 2 > dim) {
				OnItemClick(ic.Key.Key, ic.Key.Value);
				return;
			}
		}
		OnBesideClick();
	}

	public override void OnMove(Vector2 pos, Vector2 deltaPos) {
		float inset = InsetedSize;
		// Content that fits in the viewport is pinned at 0 and cannot be dragged.
		if(totalSpace <= inset) {
			targetPosition = 0f;
			scrollPosition = 0f;
			return;
		}

		float deltaScrollPos = deltaPos[Dimension] / PixelScale;
		float max = 	Mathf.Max(0, totalSpace - inset);
		// Rubber-band damping scales the drag by 0.5 - overscroll/inset, floored at 0. For
		// example, with inset 400 and 100 overscroll the factor is 0.25, and dragging stops adding
		// distance at half a viewport.
		if(scrollPosition < 0 || scrollPosition > max) {
			float disp = scrollPosition < 0 ? -scrollPosition : scrollPosition - max;
			deltaScrollPos *= Mathf.Max(0f, 0.5f - (inset <= 0 ? 0 : disp / inset));
		}
		if(Dimension == 0) {
			deltaScrollPos *= -1;
		}
		if(deltaScrollPos != 0f && Time.deltaTime != 0f) {
			// The speed from the latest drag step feeds the projection in TargetPos when the
			// finger lifts.
			scrollSpeed = deltaScrollPos / Time.deltaTime;
		}
		scrollPosition += deltaScrollPos;
		// The target follows the finger, so Update's easing has no distance left to cover during
		// the drag.
		targetPosition = scrollPosition;

		SaveReleaseState();
	}

	public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
		if(totalSpace <= InsetedSize) {
			return;
		}

		float deltaScrollPos = deltaPos[Dimension] / PixelScale;
		if(Dimension == 0) {
			deltaScrollPos *= -1;
		}
		if(deltaScrollPos != 0f && deltaTime != 0f) {
			scrollSpeed = deltaScrollPos / deltaTime;
		}
		else if(Time.time > releaseTime + 0.1f) {
			scrollSpeed = 0f;
		}

		targetPosition = TargetPos(discreteMagnet);
		// The release speed only shapes the projected target. It is then replaced by the speed
		// needed to reach that target.
		scrollSpeed = (targetPosition-scrollPosition) * scrollFriction;

		SaveReleaseState();
	}

	public override void OnWheel(float deltaY) {
		// The wheel step is tripled, and the position is clamped to [0, max] at once, so the wheel
		// never overscrolls.
		deltaY *= 3;
		float inset = size[1] / PixelScale;
		if(totalSpace <= inset) {
			return;
		}

		float scroll = -deltaY / PixelScale;
		float max = Mathf.Max(0, totalSpace - inset);
		if(scroll != 0) {
			scrollSpeed = scroll * 2 / Time.deltaTime; // *2 потому что в след кадре скорость ещё раз умножается на трение
		}
		else {
			scrollSpeed = 0f;
		}
		scrollPosition += scroll;
		scrollPosition = Mathf.Clamp(scrollPosition, 0, max);

		targetPosition = TargetPos(discreteMagnet);
		SaveReleaseState();
	}

	/// <summary>
	/// Flat list of the start offsets of every header and item, in order. Item offsets are added
	/// only when the content is longer than the viewport, so a short list snaps to headers only.
	/// </summary>
	protected List<float> listOffsets() {
		List<float> vals = new List<float>();
		float inset = InsetedSize;
		float offset = 0;
		for(int section = 0; section != headerSpaces.Count; section++) {
			vals.Add(offset);
			offset += headerSpaces[section];
			if(totalSpace > inset) {
				for(int item = 0; item != itemSpaces[section].Count; item++) {
					vals.Add(offset);
					offset += itemSpaces[section][item];
				}
			}
		}
		return vals;
	}

	// target positional based on scrollPosition and scrollSpeed
	protected virtual float TargetPos(bool discrete) {
		if(totalSpace == 0f) {
			return 0f;
		}
		List<float> offsets = listOffsets();
		if(offsets.Count == 0) {
			return 0f;
		}
		float desired = scrollPosition + scrollSpeed / 2;
		float max = Mathf.Max(0f, totalSpace - InsetedSize);
		if(desired <= 0 || desired >= max) {
			desired = Mathf.Clamp(desired, 0, max);
		}
		else if(discrete && offsets.Count > 0) {
			// binary search
			int idx0 = 0;
			int idx1 = offsets.Count - 1;
			while(idx1 > idx0 + 1) {
				int mid = (idx0 + idx1) / 2;
				if(desired < offsets[mid]) {
					idx1 = mid;
				}
				else {
					idx0 = mid;
				}
			}
			// choose closest
			idx0 = desired - offsets[idx0] < offsets[idx1] - desired ? idx0 : idx1;
			// clamp to max pos
			desired = Mathf.Min(offsets[idx0], max);
		}
		return desired;
	}

	private void SaveReleaseState() {
		releasePosition = scrollPosition;
		releaseTime = Time.time;
	}

	public override bool IsScrollable() {
		return true;
	}

	public override bool ScrollMousePriority {
		get {
			// True while the list is more than one unit away from its target.
			return Mathf.Abs(scrollPosition - targetPosition) > 1f;
		}
	}

	/// <summary>
	/// Makes headers stick. A header never goes above the viewport start, and the next section's
	/// header pushes it up. For example, with headerOffsets [0,200], header 0 size 30 and scroll
	/// 180: max(0,-180)=0, then min(200-180-30, 0) = -10, so header 0 rides 10 units above the
	/// edge.
	/// </summary>
	private float HeaderPos(int s) {
		float offs = Mathf.Max(0, headerOffsets[s] - scrollPosition); // item cannot stick over upper border
		if(s < headerOffsets.Count - 1) {
			offs = Mathf.Min(headerOffsets[s + 1] - scrollPosition - headerSpaces[s], offs);
		} // when last item reaches upper border, it stops, and so does all the list then

		return offs;
	}

	/// <summary>
	/// Limits a position to [0, max(0, totalSpace - InsetedSize)].
	/// </summary>
	private float ClampPos(float pos) {
		return Mathf.Clamp(pos, 0f, Mathf.Max(0, totalSpace - InsetedSize));
	}

	public override void OnLayout () {
		// создадим клиппер, если его не было, и условимся что он растянутъ по обоим краямъ
		if(clippingPanel == null) {
			var go = new GameObject("ClippingPanel");
			go.transform.parent = gameObject.transform;
			clippingPanel = go.AddComponent<ClippingPanel>();
			clippingPanel.Anchor = new anchor[]{anchor.BOTH_SIDE, anchor.BOTH_SIDE};
		}
		gameObject.layer = LayerMask.NameToLayer(clippingPanel.layerName);

		float inset = InsetedSize;

		// On recalculation, keeps the scroll on the same (section, index) at the same fraction
		// scrolled past. For example, scroll 320 over an item at 300 of size 50 gives 0.4. If that
		// item moves to offset 350, the scroll becomes 370 and the speed aims at 350, the nearer
		// edge. The -1 key skips this step when no items were visible.
		if(totalSpace == 0f) { // first time
			var cur = new KeyValuePair<int, int>(-1, 0); // bad coords
			float itemProportion = 0;
			if(visibleItems.Count > 0) {
				// пытаемся сохранить прокрутку на те же проценты от текущего не выступающего итема
				// уменьшение кол-ва строк хотя сохраняет итем ближайший к центру вообще не сохраняет кроме как по проценту
				cur = FirstVisibleItem;
				if(itemOffsets != null
					&& cur.Key < itemOffsets.Count
					&& cur.Value < itemOffsets[cur.Key].Count
					&& itemSpaces[cur.Key][cur.Value] > 0) {
					itemProportion = (scrollPosition - itemOffsets[cur.Key][cur.Value]) / itemSpaces[cur.Key][cur.Value];
				}
			}
			// пересчитываем свойство total space
			CalculateOffsets();

			// зададим прокрутку согласно проценту, сохранённому от первого видимого элемента
			if(itemOffsets != null
				&& cur.Key >= 0 && cur.Key < itemOffsets.Count
				&& cur.Value < itemOffsets[cur.Key].Count) {
				float offset = itemOffsets[cur.Key][cur.Value];
				float space = itemSpaces[cur.Key][cur.Value];
				scrollPosition = ClampPos(offset + itemProportion * space);

				float target = ClampPos(itemProportion > 0.5f ? offset + space : offset); // adapt to discrete
				scrollSpeed = (target - scrollPosition) * scrollFriction;
				SaveReleaseState();
			}
		}

		int sectionCount = SectionCount();

		// Removals are collected first because a dictionary's keys cannot be changed while they
		// are being enumerated.
		headersToRemove.Clear();
		itemsToRemove.Clear();

		foreach(var hc in visibleHeaders.Keys) {
			if(hc >= sectionCount) {
				headersToRemove.Add(hc);
				continue;
			}
			float hspace = headerSpaces[hc];
			float hpos = HeaderPos(hc);
			// The live range is [-minInset, inset + maxInset], so controls inside the inset
			// margins are kept.
			if(hpos + hspace <= -minInset || hpos >= inset + maxInset) { // outside
				headersToRemove.Add(hc);
			}
		}

		foreach(var ic in visibleItems.Keys) {
			if(ic.Key >= itemOffsets.Count || ic.Value >= itemOffsets[ic.Key].Count) {
				itemsToRemove.Add(ic);
				continue;
			}
			float ispace = itemSpaces[ic.Key][ic.Value];
			float ipos = itemOffsets[ic.Key][ic.Value] - scrollPosition;
			if(ipos + ispace <= -minInset || ipos >= inset + maxInset) {// outside
				itemsToRemove.Add(ic);
				continue;
			}
		}


		RemoveHeadersAndItems(headersToRemove, itemsToRemove);
		

		// The creation pass skips entries that end before the range and stops at the first one
		// that starts past it.
		for(int s = 0; s < sectionCount; s++) {
			float hspace = headerSpaces[s];
			float hpos = HeaderPos(s);
			if(hpos + hspace <= -minInset) {
				continue;
			}
			if(hpos >= inset + maxInset) {
				break;
			}

			// заполнитель
			Control hctrl;
			if(!visibleHeaders.TryGetValue(s, out hctrl)) {
				hctrl = CreateHeader(s);
				visibleHeaders[s] = hctrl;
				if(hctrl != null) {
					hctrl.transform.parent = gameObject.transform;
					Utils.SetLayerRecursively(hctrl.gameObject, LayerMask.NameToLayer(clippingPanel.layerName));
					hctrl.gameObject.SetActive(true);
				}
			}
			if(hctrl != null) {
				if(Dimension == 1) {
					hctrl.Anchor[Dimension] = anchor.MAX_SIDE;
					// minInset is added, so position 0 lands just inside the leading inset. Axis 1
					// places controls from the max side, axis 0 from the min side.
					hctrl.BorderMax[Dimension] = (useWholePixelDisplacement ? WholePixel(hpos) : hpos) + minInset;
					hctrl.DesignSize[Dimension] = hspace;
				}
				else {
					hctrl.Anchor[Dimension] = anchor.MIN_SIDE;
					hctrl.BorderMin[Dimension] = (useWholePixelDisplacement ? WholePixel(hpos) : hpos) + minInset;
					hctrl.DesignSize[Dimension] = hspace;
				}
			}
		}

		for(int s = 0; s < sectionCount; s++) {
			for(int item = 0; item < itemSpaces[s].Count; item++) {
				float ispace = itemSpaces[s][item];
				float ipos = itemOffsets[s][item] - scrollPosition;
				// A tolerance that stops items touching an edge within 0.001 from being created.
				float eps = 0.001f;
				if(ipos + ispace <= eps - minInset) {
					continue;
				}
				if(ipos >= inset - eps + maxInset) {
					break;
				}
				// ячейка
				Control ictrl;
				var key = new KeyValuePair<int, int>(s, item);
				if(!visibleItems.TryGetValue(key, out ictrl)) {
					ictrl = CreateItem(s, item);
					visibleItems[key] = ictrl;
					if(ictrl != null) {
						ictrl.transform.parent = gameObject.transform;
						Utils.SetLayerRecursively(ictrl.gameObject, LayerMask.NameToLayer(clippingPanel.layerName));
						ictrl.gameObject.SetActive(true);
					}
				}
				if(ictrl != null) {
					if(Dimension == 1) {
						ictrl.Anchor[Dimension] = anchor.MAX_SIDE;
						ictrl.BorderMax[Dimension] = (useWholePixelDisplacement ? WholePixel(ipos) : ipos) + minInset;
						ictrl.DesignSize[Dimension] = ispace;
					}
					else {
						ictrl.Anchor[Dimension] = anchor.MIN_SIDE;
						ictrl.BorderMin[Dimension] = (useWholePixelDisplacement ? WholePixel(ipos) : ipos) + minInset;
						ictrl.DesignSize[Dimension] = ispace;
					}
				}
			}
		}
	}

	List<int> headersToRemove = new List<int>();
	List<KeyValuePair<int, int>> itemsToRemove = new List<KeyValuePair<int, int>>();

	/// <summary>
	/// Each control is deactivated, then destroyed unless the subclass's Will*Destroy returns
	/// false. It is always dropped from the visible dictionary.
	/// </summary>
	void RemoveHeadersAndItems(List<int> headersToRemove, List<KeyValuePair<int, int>> itemsToRemove) {
		// removify
		for(int j = 0; j != headersToRemove.Count; j++) {
			int hc = headersToRemove[j];
			Control ctrl;
			if(visibleHeaders.TryGetValue(hc, out ctrl)) {
				if(ctrl != null) {
					ctrl.gameObject.SetActive(false);
					if(WillHeaderDestroy(ctrl, hc)) {
						UnityEngine.Object.Destroy(ctrl.gameObject);
					}
				}
				visibleHeaders.Remove(hc);
			}
		}

		for(int j = 0; j != itemsToRemove.Count; j++) {
			KeyValuePair<int, int> ic = itemsToRemove[j];
			Control ctrl;
			if(visibleItems.TryGetValue(ic, out ctrl)) {
				if(ctrl != null) {
					ctrl.gameObject.SetActive(false);
					if(WillItemDestroy(ctrl, ic.Key, ic.Value)) {
						UnityEngine.Object.Destroy(ctrl.gameObject);
					}
				}
				visibleItems.Remove(ic);
			}
		}
	}

	/** Пересчитывает позиции скроллинга */
	protected void CalculateOffsets() {
		int sections = SectionCount();
		totalSpace = 0;
		headerSpaces.Clear();
		headerOffsets.Clear();
		itemSpaces.Clear();
		itemOffsets.Clear();
		for(int s = 0; s < sections; s++) {
			headerSpaces.Add(GetHeaderSpace(s));
			headerOffsets.Add(totalSpace);
			totalSpace += headerSpaces[s];

			int items = ItemCount(s);
			itemSpaces.Add(new List<float>());
			itemOffsets.Add(new List<float>());


			for(int j = 0; j < items; j++) {
				itemSpaces[s].Add(GetItemSpace(s, j));
				itemOffsets[s].Add(totalSpace);
				totalSpace += itemSpaces[s][j];
			}
		}
	}

	/// <summary>
	/// Content that fits is pinned at 0 every frame. While another control, or none, is being
	/// scrolled, this list eases toward targetPosition.
	/// </summary>
	public virtual void Update() {
		float inset = InsetedSize;
		if(!CanScrollContent) {
			scrollPosition = 0;
			scrollSpeed = 0f;
			SaveReleaseState();
		}
		if(MouseManager.ScrolledControl != this) { // no movement
			float max = Mathf.Max(0, totalSpace - inset);

			// reset scroll speed if needs to adjust back and forth
			// also reset release state if needs
			if(releaseTime > 0) {
				// When overscrolled with the speed pointing outward, the speed is turned back
				// inward and the easing restarts from here.
				if(scrollPosition < 0 || scrollPosition > max) {
					float disp = scrollPosition < 0 ? -scrollPosition : max - scrollPosition;
					float speedNeeded = disp * scrollFriction;
					if(Mathf.Sign(scrollSpeed) * Mathf.Sign(speedNeeded) < 0) {
						scrollSpeed = speedNeeded;
						SaveReleaseState();
					}
				}

				// magnetism
				float t = Time.time - releaseTime;
				float slowness = 4f;
				float vMul = 1f;
				if(targetPosition != releasePosition) {
					float minDeltaY = 10;

					// The easing decays exponentially (vMul = e^(-4t)) until 10 units remain, then
					// continues in a straight line. For example, at a distance of 100, endTime =
					// ln(10)/4 ≈ 0.58 s, with vMul = 0.1. The line has slope -0.4, so it covers
					// the last 10 units in about 0.25 s.
					float endTime = Mathf.Log((Mathf.Abs(targetPosition - releasePosition)) / minDeltaY) / slowness;
					if(t > endTime) {
						// over the limit, flying prolonged, not accelerated
						float v = Mathf.Exp(-endTime * slowness);
						float k = -slowness * v;
						float b = k;
						float c = v - endTime * b;

						vMul = b * t + c;
					}
					else {
						vMul = Mathf.Exp(-t * slowness);
					}
				}
				float displacement = (targetPosition - releasePosition) * vMul;
				// Once the remainder is negligible, the list snaps to the target and releaseTime 0
				// ends the easing.
				if(vMul <= 1e-05f) {
					scrollSpeed = 0f;
					scrollPosition = targetPosition;
					releaseTime = 0f;
				}
				else {
					scrollPosition = targetPosition - displacement;
				}
			}

			// magnetize
			if(releaseTime == 0) {
				// With no easing active, any leftover overscroll is clamped away at once.
				if(scrollPosition < 0 || scrollPosition > max) {
					scrollPosition = Mathf.Clamp(scrollPosition, 0, max);
					scrollSpeed = 0f;
				}
			}
		}
	}

	/// <summary>
	/// Returns only a currently visible control. It returns null when the entry is off screen or
	/// CreateItem gave null.
	/// </summary>
	public Control GetItem(int section, int index) {
		KeyValuePair<int, int> key = new KeyValuePair<int, int>(section, index);
		Control ctrl;
		if(visibleItems.TryGetValue(key, out ctrl)) {
			return ctrl;
		}
		return null;
	}

	public void ResetContent(int fromSection, int fromItem) {
		var hTTR = new List<int>();
		var iTTR = new List<KeyValuePair<int, int>>();
		foreach(var hc in visibleHeaders.Keys) {
			// Removes every control from (fromSection, fromItem) onward. That section's header
			// goes only when fromItem is 0. For example, (2,3) keeps header 2 and items (2,0..2),
			// and removes everything after them.
			if(hc > fromSection || hc == fromSection && fromItem == 0) {
				hTTR.Add(hc);
			}
		}
		foreach(var ic in visibleItems.Keys) {
			if(ic.Key > fromSection || (ic.Key == fromSection && ic.Value >= fromItem)) {
				iTTR.Add(ic);
			}
		}
		RemoveHeadersAndItems(hTTR, iTTR);

		totalSpace = 0f;
	}

	/// <summary>
	/// Only marks the offsets stale. Existing controls are reused if their keys are still in range.
	/// </summary>
	public void SimpleResetContent() {
		totalSpace = 0f;
	}

	public void ResetContent() {
		ResetContent(0, 0);
	}

	/**
		Скроллинг в позицию
	*/
	public void ScrollToPos(float newPos, bool animated = true, bool discrete = false) {
		if(totalSpace == 0) {
			CalculateOffsets();
		}
		float resPos = ClampPos(newPos);

		// The animated case sets only the speed. With friction 2, TargetPos's scrollPosition +
		// speed/2 comes out exactly at resPos, which Update then eases toward.
		if(animated) {
			float delta = resPos - scrollPosition;
			scrollSpeed = delta * scrollFriction;
		}
		else {
			scrollPosition = resPos;
			scrollSpeed = 0f;
		}

		if(discrete) {
			targetPosition = TargetPos(discrete);
			scrollSpeed = (targetPosition - scrollPosition) * scrollFriction;
		}
		else {
			targetPosition = TargetPos(discrete);
		}

		SaveReleaseState();
	}

	/**
		Скроллинг на пиксель-другой относительно текущей позиции
	*/
	public void ScrollBySpace(float space, bool discrete) {
		ScrollToPos(scrollPosition + space, true, discrete);
	}

	/**
		Скроллинг к определенному элементу
	*/
	public void ScrollToItem(int section, int index = 0, bool animated = false) {
		if(totalSpace == 0) {
			CalculateOffsets();
		}
		float newPos = 0;
		if(section < itemOffsets.Count
		   && index < itemOffsets[section].Count) {
			// Subtracts the section's header size, so item 0 scrolls to its header's offset.
			newPos = itemOffsets[section][index] - headerSpaces[section];
			newPos = ClampPos(newPos);
		}

		if(animated) {
			float delta = newPos - scrollPosition;
			scrollSpeed = delta * scrollFriction;
		}
		else {
			scrollPosition = newPos;
			scrollSpeed = 0f;
		}

		targetPosition = newPos;
		SaveReleaseState();
	}

	public void StopScrolling() {
		scrollSpeed = 0f;
		// Clamps away any overscroll as scrolling stops.
		scrollPosition = ClampPos(scrollPosition);
		SaveReleaseState();
	}

	public override void OnDisableImplEvrerel() {
		StopScrolling();
	}

	public float TotalSpace {
		get { return totalSpace; }
	}

	public bool CanScrollContent {
		get { return TotalSpace > InsetedSize; }
	}

	/// <summary>
	/// Returns the lexicographically smallest (section, index) key, or (0,0) when nothing is
	/// visible.
	/// </summary>
	public KeyValuePair<int, int> FirstVisibleItem {
		get {
			if(visibleItems.Count == 0) {
				return new KeyValuePair<int, int>();
			}
			var res = new KeyValuePair<int, int>(int.MaxValue, int.MaxValue);
			foreach(var ic in visibleItems.Keys) {
				if(ic.Key < res.Key || ic.Key == res.Key && ic.Value < res.Value) {
					res = ic;
				}
			}
			return res;
		}
	}

	public void UpdateVisibleItems(Action<Control,KeyValuePair<int, int>> action) {
		// Entries whose control is null are skipped.
		foreach(var ic in visibleItems) {
			if(ic.Value == null) {
				continue;
			}
			action(ic.Value, ic.Key);
		}
	}
}

}
