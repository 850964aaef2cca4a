/*
 * Shows one of detailsControls, chosen by using the ItemDetailsType's integer value as the array
 * index, and takes that control's size as its own.
 */
using UnityEngine;

namespace Evrerel.Interface {
public class ListItemDetails : Control {

  private ItemDetailsType        _currentType = ItemDetailsType.None;
  public Control[] detailsControls;

  public enum ItemDetailsType {
    None,
    Group,
    SelectableGroup,
    /// <summary>
    /// An alias of Group, so both select index 1.
    /// </summary>
    DetailsDisclosure = Group
  }

  public ItemDetailsType CurrentType {
    get { return _currentType; }

    set {
      _currentType = value;
      for(int i = 0; i < detailsControls.Length; i++) {
        if (detailsControls[i] != null) {
          detailsControls[i].SetActive(i == (int) _currentType);
        }
      }
      // detailsControls needs an entry at the type's index; a null entry leaves this control's
      // size at zero.
      if (detailsControls[(int) _currentType] != null) {
        DesignSize = detailsControls[(int) _currentType].DesignSize;
      } else {
        DesignSize = Vector2.zero;
      }
      
    }
  }

  public Button.OnClickDelegate OnDetailClick {
    set {
      // Only the current type's control gets the handler, and only if it has a Button; a later
      // change to CurrentType does not move the handler.
      if (detailsControls[(int) _currentType] == null) return;
      var butt = detailsControls[(int) _currentType].GetComponent<Button>();
      if (butt != null) {
        butt.OnButtonClick = value;
      }
    }
  }
}

}
