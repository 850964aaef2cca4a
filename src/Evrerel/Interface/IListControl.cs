/*
 * Declares the data source for a sectioned list: section and item counts, header and item controls
 * with their space, bool destroy checks that get the control and its position, and header, item
 * and OnBesideClick clicks.
 */
using UnityEngine;

namespace Evrerel.Interface
{
  public interface IListControl
  {
    int SectionCount();
    int ItemCount(int section);

    Control CreateHeader(int section);
    Control CreateItem(int section, int index);

    bool WillHeaderDestroy(Control ctrl, int section);
    bool WillItemDestroy(Control ctrl, int section, int index);

    float GetHeaderSpace(int section);
    float GetItemSpace(int section, int index);

    void OnItemClick(int section, int index);
    void OnHeaderClick(int section);
    void OnBesideClick();
  }
}
