/*
 * Extracts a zip on a background thread and reports the outcome on the main thread. Extract
 * creates a hidden runner component once and starts ExtractCoroutine. That coroutine constructs an
 * extractor, which starts the thread, waits until _isDone is set, then calls SetNoBackupFlag and
 * passes the result to onFinish. When extraction throws, the thread tests the archive to tell a
 * bad archive from other errors.
 */
using UnityEngine;
using System.Threading;

using System.Collections;
using Evrerel;

public class ThreadedExtractor {
  public enum ExtractMode {
    FileMode = 0,
    FolderMode
  }

  public enum ExtractResult {
    NotReady = 0,
    Extracted,
    ErrorBadArchive,
    ErrorUndefined
  }

  public ExtractResult result;

  public string ErrorString;

  /// <summary>
  /// Written by the worker thread as its last step; WaitForComplete polls it once per frame.
  /// </summary>
  bool _isDone;

  public ThreadedExtractor(string srcPath, string dstPath, ExtractMode mode) {
    Thread threadExtract = new Thread(() => {
      try {
        if (mode == ExtractMode.FolderMode) {
          Zip.ExtractFiles(srcPath, dstPath);
        } else {
          Zip.UnzipFile(srcPath, dstPath);
        }
        result = ExtractResult.Extracted;
      } catch (System.Exception e) {
        ErrorString = e.Message;
        result = ExtractResult.ErrorUndefined;
        Debug.Log("ThreadedExtractor.ThreadedExtractor exception: " + e.Message);
      }

      // After a failure, TestArchive returning false gives ErrorBadArchive. Returning true, or
      // throwing, keeps ErrorUndefined, and a throw replaces ErrorString with the test's message.
      if (result == ExtractResult.ErrorUndefined) {
        try {
          if (!Zip.TestArchive(srcPath)) {
            result = ExtractResult.ErrorBadArchive;
            Debug.Log("TestArchive " + srcPath + " failed");
          }
        } catch (System.Exception e) {
          ErrorString = e.Message;
          Debug.Log("ThreadedExtractor.ThreadedExtractor exception: " + e.Message);
        }
      }

      // Set only after result is final, so the waiter never reads a result that is still changing.
      _isDone = true;
    });

    threadExtract.Start();
  }

  /// <summary>
  /// Empty component that exists only to host coroutines.
  /// </summary>
  class ThreadedExtractorRunner : MonoBehaviour { }

  /// <summary>
  /// ExtractCoroutine relies on this runner, so it must not run before Extract has created it.
  /// </summary>
  static MonoBehaviour _instance = null;

  public static void Extract(string srcPath, string dstPath, ExtractMode mode, System.Action<ExtractResult> onFinish) {
    if (_instance == null) {
      var ExtractorGameObject = new GameObject();
      _instance = ExtractorGameObject.AddComponent<ThreadedExtractorRunner>();

      ExtractorGameObject.name = "Extractor";
      ExtractorGameObject.hideFlags = HideFlags.HideInInspector;
    }

    _instance.StartCoroutine(ExtractCoroutine(srcPath, dstPath, mode, onFinish));
  }

  public static IEnumerator ExtractCoroutine(string srcPath, string dstPath, ExtractMode mode, System.Action<ExtractResult> onFinish) {
    var extractAction = new ThreadedExtractor(srcPath, dstPath, mode);
    yield return _instance.StartCoroutine(extractAction.WaitForComplete());

    SetNoBackupFlag(dstPath);

    // onFinish is invoked without a null check, so callers must supply it.
    onFinish.Invoke(extractAction.result);
  }

  static void SetNoBackupFlag(string dstPath)
  {
  }

  public IEnumerator WaitForComplete() {
    while (!_isDone) {
      yield return null;
    }
  }
}
