/*
 * One bar of a ring. It forwards cut notices to its BarContainer and, when launched, becomes a
 * physics body flung away from the cone. It destroys itself after falling 10 units below its
 * starting height.
 */
using UnityEngine;

public class Bar : MonoBehaviour {


    public BarContainer bC;

    private float yPos;



    // Use this for initialization
    void Start () {
        yPos = transform.position.y;
    }
	
	// Update is called once per frame
	void Update () {
		// For example, a bar that starts at y 5 is destroyed once below -5.
		if(transform.position.y < yPos - 10) {

            Destroy(gameObject); 
        }
    }
    

    public void  Controlla()
    {
        bC.Controlla();
    }

    public void AddForce ()
    {

        // Reparented to the cone's parent, so the cone's rotation no longer carries it.
        gameObject.transform.parent = bC.parentNull.transform.parent;



        gameObject.AddComponent<Rigidbody>();

        GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;

        GetComponent <Rigidbody>().useGravity = true;

        GetComponent<Rigidbody>().AddTorque(transform.right * Random.Range(6, 9), ForceMode.Impulse);

        GetComponent<Rigidbody>().AddForce(transform.forward * Random.Range(15, 15) + transform.right * Random.Range(-8, 8) + transform.up * Random.Range(0, 15), ForceMode.Impulse);

        // With the trigger off, the bar collides physically instead of firing Ball's triggers.
        GetComponent<MeshCollider>().isTrigger = false;


        bC.enabled = false;
        

    }


}
