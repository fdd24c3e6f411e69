/*
 * Handlers for the tare panel that ConeBehaviour.ReStart shows.
 */
using UnityEngine;

public class TareBehaviour : MonoBehaviour {

    // Use this for initialization
    void Start () {
		
	}
	
	public void Via()
    {
        // With "tare" at 1, ReStart never shows the panel again.
        PlayerPrefs.SetInt("tare", 1);
        Application.OpenURL("https://play.google.com/store/apps/details?hl=en&id=com.example.stackgame");
        gameObject.SetActive(false);

    }

    public void CloseApp()
    {
        gameObject.SetActive(false);

        // With "tareLevel" at 0, the panel stays hidden until the next LevelUpdate sets it back to
        // 1.
        PlayerPrefs.SetInt("tareLevel", 0);
    }


}
