using System;
using System.Collections.Generic;
using UnityEngine;

using Evrerel.Sky;
using Evrerel.Interface;

using SimpleJSON;

namespace Evrerel.Interface.Menu
{
  /// The menu description provides data required for building a menu.
  public interface IMenuDescription
  {
    /// <summary>
    /// Raw parsed menu data keyed by name. Values are typed as object, so readers must cast them.
    /// </summary>
    Dictionary<string, object> DJson { get; }
  }

  /// The menu builder allows to instantiate necessary controls.
  public interface IMenuBuilder
  {
    T Create<T>(string path, Control parent = null, bool isEnabled = true) where T : Control;
    /// <summary>
    /// This takes a Transform parent instead of a Control, for parents that are not Controls.
    /// </summary>
    T CreateWithFullPath<T>(string path, Transform parent = null, bool isEnabled = true) where T : Control;
  }

  /// The menu controller determines the state of menu items and provides functions to respond on click events
  /// on controls.
  public interface IMenuController
  {
    event Action OrientationChanged;

    /// Check if an item is enabled.
    /// <param name="name">The name of an item.</param>
    bool IsItemEnabled(string name);
    /// Check if we need to draw a separator after this item.
    /// <param name="name">The name of an item.</param>
    bool? ItemHasSeparator(string name);
    /// Play click sound.
    void PlayClick();
    /// Perform an action.
    /// <param name="name">The name of an item.</param>
    /// <param name="parameter">Parameter for that action.</param>
    void PerformAction(string name, string parameter);
    /// Performs an action and returns its result.
    /// <param name="name">The name of an item.</param>
    /// <param name="parameter">Parameter for that action.</param>
    bool PerformResultAction(string name, string parameter);
    /// Gets boolean value for an item.
    /// <param name="name">The name of an item.</param>
    bool GetBoolean(string name);
    /// Sets boolean value for an item.
    /// <param name="name">The name of an item.</param>
    /// <param name="value">The value.</param>
    void SetBoolean(string name, bool value);
    /// Gets the value of the string.
    /// <param name="name">The name of an item.</param>
    string GetString(string name);
    /// Sets the string value.
    /// <param name="name">The name of an item.</param>
    /// <param name="value">The string value.</param>
    void SetString(string name, string value);
    /// Gets the float value.
    /// <param name="name">The name of an item.</param>
    float GetFloat(string name);
    /// Sets the float value.
    /// <param name="name">The name of an item.</param>
    /// <param name="value">The float value.</param>
    void SetFloat(string name, float value);
    /// <summary>
    /// Range counterpart of GetFloat and SetFloat, for items that hold a span of values.
    /// </summary>
    FloatRange GetFloatRange(string name);
    void SetFloatRange(string name, FloatRange value);
    /// The default height of menu item
    float DefaultItemHeight { get; }
    /// The default height of menu section header
    float DefaultSectionHeaderHeight { get; }
    /// Allows to draw default root titlebar.
    bool UseDefaultRootTitleBar { get; }
  }

  /// <summary>
  /// Update takes the controller again, so an item can re-read its state from it each time.
  /// </summary>
  public interface IMenuItem
  {
    void Init(IMenuController controller, IMenuBuilder builder, Transform parent);
    void Open();
    void Close();
    void Update(IMenuController controller);

    Control Control { get; }
    float Space { get; }
    string Name { get; }
    /// <summary>
    /// This is write-only: with no getter, callers cannot read the value back.
    /// </summary>
    bool IsEnabled { set; }
  }
}
