/*
 * Wraps a Java plugin for sharing and for saving images to the gallery. Every call passes the
 * dispatcher object's name, so the plugin can address its answer to that object, and each
 * Sharing...Callback method tags the answer with its mode before raising onSharingFinished. Get
 * the object through Instance, which creates the dispatcher, so that answers have a receiver.
 */
using UnityEngine;

namespace Evrerel.Share
{
    /// <summary>
    /// Share sheet, e-mail and picture gallery through the Android sharing plugin. The plugin answers
    /// by method name to the SharingDispatcher object, which hands the result back here.
    /// </summary>
    public class Sharing
    {
        public enum SharingMode
        {
            Email,
            Twitter,
            Facebook,
            Instagram,
            Gallery,
            Activity
        }

        public enum SharingResult
        {
            Success,
            Cancelled,
            Failed
        }

        public delegate void SharingFinished(SharingMode mode, SharingResult result);

        public event SharingFinished onSharingFinished;

        /// <summary>
        /// Used both to name the dispatcher object and as the receiver in every plugin call, so the
        /// two always match.
        /// </summary>
        private const string DispatcherName = "SharingDispatcher";

        private static Sharing instance;
        private static SharingDispatcher dispatcher;

        /// <summary>
        /// The Java class handle is created along with the single Sharing instance.
        /// </summary>
        private readonly AndroidJavaClass plugin = new AndroidJavaClass("com.vitotechnology.plugin.SharingPlugin");

        /// <summary>
        /// The dispatcher object is made with the first use and again if it has been destroyed.
        /// </summary>
        public static Sharing Instance
        {
            get
            {
                // The engine's == null is also true for a destroyed object, so a destroyed
                // dispatcher is rebuilt; the same Sharing instance is handed to it, so existing
                // subscribers keep receiving results.
                if (dispatcher == null)
                {
                    dispatcher = new GameObject(DispatcherName).AddComponent<SharingDispatcher>();
                    // The dispatcher survives scene loads, so an answer that arrives after a scene
                    // change still has a receiver.
                    Object.DontDestroyOnLoad(dispatcher.gameObject);
                    dispatcher.sharing = instance ?? (instance = new Sharing());
                }
                return instance;
            }
        }

        public void ShareEmail(string text, string attachmentPath, string subject, string recipient)
        {
            plugin.CallStatic("ShareEmail", DispatcherName, text, attachmentPath, subject, recipient);
        }

        public void ShareActivity(string text, string subject, string url, string tag, string imagePath, string mimeType)
        {
            plugin.CallStatic("ShareActivity", DispatcherName, text, subject, url, tag, imagePath, mimeType);
        }

        public void ShareTwitter(string text)
        {
            plugin.CallStatic("ShareTwitter", DispatcherName, text);
        }

        public void ShareFacebook(string text)
        {
            plugin.CallStatic("ShareFacebook", DispatcherName, text);
        }

        public void SaveImageToGallery(string title, string description, string album, string imagePath)
        {
            plugin.CallStatic("SaveImageToGallery", DispatcherName, title, description, album, imagePath);
        }

        /// <summary>
        /// Each callback only adds its mode to the result.
        /// </summary>
        public void SharingEmailCallback(SharingResult result)
        {
            Finished(SharingMode.Email, result);
        }

        public void SharingTwitterCallback(SharingResult result)
        {
            Finished(SharingMode.Twitter, result);
        }

        public void SharingFacebookCallback(SharingResult result)
        {
            Finished(SharingMode.Facebook, result);
        }

        public void SharingInstagramCallback(SharingResult result)
        {
            Finished(SharingMode.Instagram, result);
        }

        public void SharingGalleryCallback(SharingResult result)
        {
            Finished(SharingMode.Gallery, result);
        }

        public void SharingActivityCallback(SharingResult result)
        {
            Finished(SharingMode.Activity, result);
        }

        public void OpenStoreCallback()
        {
        }

        private void Finished(SharingMode mode, SharingResult result)
        {
            // With no subscriber the result is dropped.
            if (onSharingFinished != null)
                onSharingFinished(mode, result);
        }
    }
}
