/*
 * Supplies a title, an icon prefab and a checked state per group for each of Count entries.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
public interface INagProvider
{
    int Count { get; }
    string Title(int index);
    GameObject IconPrefab(int index);
    bool IsChecked(int index, int group);
}
}
