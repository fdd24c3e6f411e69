/*
 * Shows the rewarded-video offer for 4 seconds each time the menu is enabled, draining videoImg as
 * it goes. Once the time runs out, it swaps the offer for EndObject.
 */
using UnityEngine;
using UnityEngine.UI;


public class EndMenuBehaviour : MonoBehaviour {

    [SerializeField] private GameObject rewadedGameObject;

    [SerializeField] private GameObject EndObject;

    [SerializeField] private Image videoImg;

    private float time;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

        time -= Time.deltaTime;

        // For example, one second after enabling, time is 3 and the fill is 0.75.
        videoImg.fillAmount = time/4;

        if (time <= 0)
        {
            rewadedGameObject.SetActive(false);
            EndObject.SetActive(true);

           
        }


    }

    private void OnEnable()
    {
        // Resetting the timer here restarts the offer on every show of the menu.
        time = 4;

       
        rewadedGameObject.SetActive(true);
        EndObject.SetActive(false);
        

    }




}
