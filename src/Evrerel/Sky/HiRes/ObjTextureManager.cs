/*
 * Loads tile textures one path at a time through a single ImageLoader. Load queues each path only
 * once, because _requests is keyed by path, and starts loading when the queue was empty. The head
 * of _queue is the path in flight, recorded in _currentPath. The callback hands the texture to the
 * requesting tile, frees it if the tile rejects it, and starts the next path. Stop and Skip drop
 * pending work but keep the in-flight entry, because the callback looks it up by _currentPath.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky.HiRes
{
	public class ObjTextureManager
	{
		private Dictionary<string, ObjTextureRequest> _requests;
		private List<string> _queue;

		private string _currentPath;

		private ImageLoader _imageLoader;

		public ObjTextureManager()
		{
			_requests = new Dictionary<string, ObjTextureRequest>();
			_queue = new List<string>();
			_imageLoader = new ImageLoader();
			_currentPath = null;
		}

		public void Stop()
		{
			// The path being loaded now cannot be cancelled; keep it so its callback still finds it.
			ObjTextureRequest current = null;
			if(_currentPath != null)
				_requests.TryGetValue(_currentPath, out current);
			_queue.Clear();
			_requests.Clear();
			if(current != null)
			{
				_queue.Add(_currentPath);
				_requests.Add(_currentPath, current);
			}
		}

		public void Destroy()
		{
			_imageLoader.Destroy();
			_imageLoader = null;
		}

		public void Skip(ObjTile receiver, int texType)
		{
			string path = receiver.GetTexturePath(texType);
			if(_currentPath == path)
				return;
			if(_requests.ContainsKey(path))
			{
				_requests.Remove(path);
			}
			_queue.Remove(path);
		}

		public void Load(ObjTile receiver, int texType)
		{
			string path = receiver.GetTexturePath(texType);

			if(_requests.ContainsKey(path))
				return;
			_queue.Add(path);
			_requests.Add(path, new ObjTextureRequest(receiver, texType));
			// Starting only when this is the sole entry keeps one load in flight; otherwise the
			// running load's callback picks the path up later.
			if(_queue.Count == 1)
				NextRequest();
		}

		private void onTextureLoadedCallback(Texture2D t)
		{
			// A false result means the tile now maps this texture type to another path, as after
			// reuse for other coordinates, so the texture is freed; a null texture counts as
			// handled.
			var added = _requests[_currentPath].OnCompleteRequest(_currentPath, t, _imageLoader.FreeTextureMemory);
			if(!added && t != null)
			{
				_imageLoader.FreeTextureMemory(t);
			}
			// The finished path is at index 0, since NextRequest only ever loads _queue[0].
			_queue.RemoveAt(0);
			_requests.Remove(_currentPath);
			_currentPath = null;
			NextRequest();
		}

		private void NextRequest()
		{
			if(_queue.Count > 0)
			{
				_currentPath = _queue[0];
				_imageLoader.Load(_currentPath, onTextureLoadedCallback);
			}
		}

		private class ObjTextureRequest
		{
			private ObjTile _owner;
			private int _texType;

			public ObjTextureRequest(ObjTile owner, int texType)
			{
				_owner = owner;
				_texType = texType;
			}

			public bool OnCompleteRequest(string path, Texture2D t, ObjTile.Texture2DWithCounter.FreeTextureDelegate freeDelegate)
			{
				return(t == null || _owner.SetLoadedTextureIfNeeded(path, _texType, t, freeDelegate));
			}
		}
	}
}
