/*
 * Holds one surface layer as six Obj faces under a GameObject rotated about y. It also keeps the
 * layer's shader, its texture type names and an optional color, together with a tile pool and a
 * texture loader.
 */
using UnityEngine;
using Evrerel;

using System.Collections.Generic;

namespace Evrerel.Sky.HiRes {
public class Obj6Layer : MonoBehaviour {
	public Obj[] objArray;
	
	public string shaderString;
	public Shader sh;
	
	public float angleRot;
	public float angleDisp;
	
	public List<string> texType;	// example: "_Diffuse", "_Bump"
	
	public ObjTileManager tileManager;
	public ObjTextureManager textureManager;
	
	public Color mainColor;
	public bool hasColor;

	/// <summary>
	/// True only when every face reports ObjReady.
	/// </summary>
	public bool IsLayerReady {
		get {
			foreach(Obj o in objArray) {
				if(!o.ObjReady) {
					return false;
				}
			}
			return true;
		}
	}

    public void OnDestroy() {
        textureManager.Destroy();
    }

    public void Init() {
        // A throwaway template is cloned six times, and each clone gets an Obj and becomes a child
        // before the template is destroyed. texType and shaderString are reset here, so callers
        // must set them after Init.
        GameObject go = new GameObject("ObjTemplate");
		
		objArray = new Obj[6];	// lon+, lon-, lat+, lat- , hi, low
		for(int i = 0; i < 6; i++) {
			// Create empty object
			GameObject newGO = (GameObject)GameObject.Instantiate(go);
			// Add Obj component (script)
			objArray[i] = newGO.AddComponent<Obj>();
			// Set parent
			newGO.transform.parent = transform;
		}
		GameObject.DestroyObject(go);
		
		texType = null;
		shaderString = null;
		angleRot = 0.0f;
		
		tileManager = new ObjTileManager();		
		textureManager = new ObjTextureManager();
		
		// Reset pos & scale
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
	}
	
	public float AngleRot {
		set {
			angleRot = value;
			// The rotation about y is the set angle plus angleDisp; Update reapplies it every
			// frame, so changes to angleDisp show on the next frame.
			gameObject.transform.localRotation = Quaternion.AngleAxis(angleRot + angleDisp, Vector3.up);
		}
	}
	
	public void SetColor(Color c) {
		mainColor = c;
		hasColor = true;
	}
	
	public void Update() {
		gameObject.transform.localRotation = Quaternion.AngleAxis(angleRot + angleDisp, Vector3.up);	// Apply layer's angle
	}
	
	// Priority objects's rendering (to reduce artifacts on poles)
	public void UpdateOrder() {
		// Each flagged face whose curDrawLevel is lower than slot 0's is swapped in, so slot 0
		// ends up with the lowest level among the original slot 0 and the flagged faces.
		for(int i = 1; i < objArray.Length; i++) {
			if(objArray[i].drawLevelUpdated && objArray[i].curDrawLevel < objArray[0].curDrawLevel) {	
				Obj temp = objArray[0];	// swap()
				objArray[0] = objArray[i];
				objArray[i] = temp;
			}
		}
	}
}
}
