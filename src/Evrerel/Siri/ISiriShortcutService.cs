/*
 * Declares a disposable shortcut service that donates an intent by name, with an optional
 * suggested phrase, and reports success through a bool callback. It can also show a record
 * controller for an intent.
 */
using System;

using UnityEngine;

namespace Evrerel.Siri
{
  public delegate void RegisterResultReceivedCallback(bool success);

  public interface ISiriShortcutService : IDisposable
  {
    bool IsAvailable { get; }
    void DonateInteraction(string intentName, RegisterResultReceivedCallback resultCallback);
    void DonateInteraction(string intentName, string suggestedInvocationPhrase, RegisterResultReceivedCallback resultCallback);
    void ShowRecordController(string intentName);
  }
}
