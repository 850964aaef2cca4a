/*
 * Loads tile textures one at a time through an ImageLoader, keyed by file path. _queue keeps the
 * order, and _requests maps each path to the tile and texture slot that asked for it. While a load
 * runs, its path is both _currentPath and _queue[0]. When a load finishes, the texture goes to the
 * tile, or is freed if the tile now wants another path, and the next queued path starts.
 */
using System.Collections.Generic;
using Platform;
using UnityEngine;

public class ObjTextureManager {

	private class ObjTextureRequest {
		private ObjTile _owner;
		private int _texType;
		
		public ObjTextureRequest(ObjTile owner, int texType) {
			_owner = owner;
			_texType = texType;
		}
		
		public void OnCompleteRequest(string path, Texture2D t) {
			// False means the tile has moved on to another path, so the texture is released here
			// instead.
			if(!_owner.SetLoadedTextureIfNeeded(path, _texType, t)) {
				if(t != null) {
					ImageLoader.FreeTextureMemory(t.GetNativeTextureID());
				}
			}
		}
	}

	private Dictionary<string, ObjTextureRequest> _requests;
	private List<string> _queue;
	private string _currentPath;
	private ImageLoader _imageLoader;
	
	public ObjTextureManager() {
		_requests = new Dictionary<string, ObjTextureRequest>();
		_queue = new List<string>();
		_imageLoader = new ImageLoader();
		_currentPath = null;
	}
	
	/// <summary>
	/// Drops every waiting request but keeps the one in flight at the head of the queue, since the
	/// callback removes it from index 0 and looks it up in _requests.
	/// </summary>
	public void Stop() {
		foreach(string p in _queue) {
			if(p != _currentPath) _requests.Remove(p);
		}
		_queue.Clear();
		if(_currentPath != null) _queue.Add(_currentPath);
	}

    public void Destroy() {
        _imageLoader.Destroy();
    }
	
	//если данные просят обновить, то как правило, запрос не срабатывает или устарел
	//тогда запрос просто удаляется. Движок потом сам запрашивает данные ещё раз, 
	//если ему они нужны
	public void Skip(ObjTile receiver, int texType) {
		string path = receiver.GetTexturePath(texType);
		// A load already in flight is never cancelled.
		if(_currentPath == path) return;
		if(_requests.ContainsKey(path)) {
			_requests.Remove(path);
		}
		_queue.Remove(path);
	}

	public void Load(ObjTile receiver, int texType) {
		string path = receiver.GetTexturePath(texType);
		
		// A path already requested is not queued twice, and the first tile keeps the request.
		if(_requests.ContainsKey(path)) return; //already in queue
		
		_queue.Add(path);
		_requests.Add(path, new ObjTextureRequest(receiver, texType));
        // Only an empty queue needs a kick; otherwise the running load's callback starts the next
        // one.
        if(_queue.Count == 1) {
            NextRequest();
        }
	}
	
	private void onTextureLoadedCallback(Texture2D t) {
		ObjTextureRequest request = _requests[_currentPath];
		_requests.Remove(_currentPath);
		request.OnCompleteRequest(_currentPath, t);
        _queue.RemoveAt(0);
        _currentPath = null;
		NextRequest();
	}
	
	private void NextRequest() {
		if(_queue.Count > 0) {
            _currentPath = _queue[0];
            _imageLoader.Load(_currentPath, onTextureLoadedCallback);
        }
	}
}
