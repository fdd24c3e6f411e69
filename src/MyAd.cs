/*
 * Button handlers for a promo panel: Download opens an external store page, and Close hides the
 * panel.
 */
using UnityEngine;

public class MyAd : MonoBehaviour {

    public void Download()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.smashgame");
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
