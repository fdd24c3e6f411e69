/*
 * Drives the ball down the spinning cone. With no touch, it bounces on bars it lands on. While a
 * touch is held, it is pushed straight down and cuts through rings. Start finds the cone, both
 * audio managers and the ads manager by tag, so those objects must exist. Hitting an enemy bar
 * while touching starts a short grace state (deth): releasing in time bounces the ball, and
 * holding on ends the run through BallEnd. The "End" trigger advances the level through
 * ConeBehaviour.LevelUpdate.
 */
using UnityEngine;

public class Ball : MonoBehaviour {

    private Rigidbody rb;
    [SerializeField] private float jumpSpeed;

    [SerializeField] private float minimamVelocity;

    [SerializeField] private GameObject splat;

    [SerializeField] private GameObject startMenu;

    [SerializeField] private GameObject menu;

    public GameObject endMenu;
    private bool primoTocco;

    private GameObject checkMultiObject;
    private bool deth;
    private Vector3 dethPosition;

    private float dethTime;

    private float tempRotationSpeed;

    private ConeBehaviour myConeBehaviour;

    private AudioManager myAudioManager;

    private AudioManager myAudioManager2;

    private AdsManager adsManager;

    // Use this for initialization
    void Start () {
        rb = GetComponent<Rigidbody>();
        // Negated once so the inspector value is a positive speed; for example, 10 becomes a
        // downward velocity of -10.
        minimamVelocity *= -1;
        myConeBehaviour = GameObject.FindGameObjectWithTag("Cone").GetComponent<ConeBehaviour>();
        myAudioManager = GameObject.FindGameObjectWithTag("AudioManager").GetComponent<AudioManager>();
        myAudioManager2 = GameObject.FindGameObjectWithTag("AudioManager2").GetComponent<AudioManager>();
        adsManager = GameObject.FindGameObjectWithTag("AdsManager").GetComponent<AdsManager>();
    }
	
	// Update is called once per frame
	void Update () {
		// Touch is ignored while the end menu is shown.
		if(Input.touchCount > 0 && !endMenu.active){

            Touch touch = Input.GetTouch(0);

           // The first touch swaps the start menu for the in-game menu.
           if( startMenu.active){
                startMenu.SetActive(false);
                menu.SetActive(true);
            }

            if (deth)
            {
                transform.position = dethPosition;
                dethTime += Time.deltaTime;
                // Counts only the frames where the touch is still held. At about 60 fps, deltaTime
                // of 0.016 already passes 0.01, so a held touch ends the run on the next frame.
                if (dethTime > 0.01f)
                {
                    deth = false;
                    BallEnd();
                }

            }
            else
            {

                // Set every held frame, which overrides gravity and any bounce.
                rb.velocity = new Vector3(0, minimamVelocity, 0);


                if (touch.phase == TouchPhase.Began)
                {
                    // primoTocco marks a touch that began. It is cleared when a ring is cut or
                    // after surviving deth.
                    primoTocco = true;
                }

            }

        }
        else if (deth)
        {
            // Touch released during deth: the ball bounces instead of ending, and the cone's saved
            // speed is restored.
            rb.velocity = new Vector3(0, jumpSpeed, 0);
            deth = false;
            dethTime = 0;
            primoTocco = false;
            myConeBehaviour.rotationSpeed = tempRotationSpeed;


        }




    }
    private void OnTriggerEnter(Collider other){
        // Bounce happens only while falling or still, with no touch and no pending primoTocco.
        if ((other.gameObject.tag == "Bar" && rb.velocity.y <= 0 && Input.touchCount == 0 && !primoTocco) || (other.gameObject.tag == "Enemy" && rb.velocity.y <= 0 && Input.touchCount == 0 && !primoTocco)) {

            rb.velocity = new Vector3(0, jumpSpeed, 0);

            

            myAudioManager.PlaySound("jump");


            }

         // An enemy hit after a tap, with the finger already lifted, ends the run immediately.
         if(other.gameObject.tag == "Enemy" && rb.velocity.y <= 0 && Input.touchCount == 0 && primoTocco)
        {
            // BallEnd restores the saved speed, so it is saved here too.
            tempRotationSpeed = myConeBehaviour.rotationSpeed;
            BallEnd();
        }

        // Any trigger reaching this with primoTocco set must carry a Bar component, or
        // GetComponent returns null here.
        if ((other.gameObject.tag == "Bar" && Input.touchCount > 0) || (primoTocco && other.gameObject.tag != "Enemy" && other.gameObject.tag != "End"))
        {
            // Bars of one ring share a BarContainer. Only the first bar hit in that container
            // cuts; the rest are skipped until another container is hit.
            if (other.gameObject.GetComponent<Bar>().bC.gameObject != checkMultiObject)
            {


                myAudioManager2.PlaySound("bar");

                GetComponentInChildren<CutSimpleConvex>().Taglia(other.gameObject);
                // Launches every bar of the ring through BarContainer.Controlla.
                other.gameObject.GetComponent<Bar>().Controlla();
                primoTocco = false;
                checkMultiObject = other.gameObject.GetComponent<Bar>().bC.gameObject;
            }
            
        }

         // Starts the grace state: the position is frozen and the cone stops, and the speed is
         // saved for restoring later.
         if((other.gameObject.tag == "Enemy" && Input.touchCount > 0))
        {
            deth = true;
            dethPosition = transform.position;

            tempRotationSpeed = myConeBehaviour.rotationSpeed;
            myConeBehaviour.rotationSpeed = 0;

        }

        if (other.gameObject.tag == "End")
        {
            myConeBehaviour.LevelUpdate();
        }

    }

    private void OnTriggerExit(Collider other)
    {
        // Leaving a bar that sits above the ball also cuts and launches its ring.
        if (other.gameObject.transform.position.y > transform.position.y && other.gameObject.tag == "Bar") {

            GetComponentInChildren<CutSimpleConvex>().Taglia(other.gameObject);
            other.gameObject.GetComponent<Bar>().Controlla();
        }
    }

    /// <summary>
    /// Plays the fall sound, restores the cone speed, lifts the ball 1.5 units and deactivates it,
    /// which stops its Update. It then shows the end menu and sets "morto" to 1.
    /// ConeBehaviour.RewadedLoad or ReStart reactivates it.
    /// </summary>
    private void BallEnd()
    {
       

        myAudioManager.PlaySound("fall");

        myConeBehaviour.rotationSpeed = tempRotationSpeed;
        transform.position = new Vector3(transform.position.x, transform.position.y + 1.5f, transform.position.z);
        gameObject.SetActive(false);
        endMenu.SetActive(true);

        PlayerPrefs.SetInt("morto", 1);
    }

    
}
