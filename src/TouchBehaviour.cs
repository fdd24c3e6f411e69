/*
 * Tracks a press from the TouchDown and TouchUp calls. GetTouch reports whether the press is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchBehaviour : MonoBehaviour {

    private bool myTouch;

    private bool firstTouch;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
     // firstTouch, set by TouchDown, lasts only until this object's next Update clears it, so
     // GetFirstTouch marks a fresh press briefly.
     firstTouch = false;
	}

    public void TouchDown()
    {
        myTouch = true;
        firstTouch = true;
    }

    public void TouchUp()
    {
        myTouch = false;
    }

    public bool GetTouch()
    {
        return myTouch;
    }

    public bool GetFirstTouch()
    {
        return firstTouch;
    }
}
