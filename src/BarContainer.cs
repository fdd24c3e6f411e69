/*
 * Groups the bars of one ring. The first Controlla launches every bar through Bar.AddForce, and
 * fatto makes every later call do nothing.
 */
using UnityEngine;

public class BarContainer : MonoBehaviour {

    public Bar[] childs;

    public GameObject parentNull;

    bool fatto;

    // Use this for initialization
    void Start () {
        // Bar.AddForce reads parentNull, so this Start must run before any bar is launched.
        parentNull = GameObject.FindGameObjectWithTag("Cone");
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void Controlla()
    {
        if (!fatto)
        {
            for (int i = 0; i < childs.Length; i++)
            {
                childs[i].AddForce();

            }
            fatto = true;
        }
    }


}
