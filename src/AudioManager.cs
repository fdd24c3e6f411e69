/*
 * Plays one-shot effect clips chosen by a string key, through the AudioSource on the same object,
 * whose own clip starts in Start. Ball holds two of these.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {

    public AudioClip bar;
    public AudioClip jump;
    public AudioClip fall;

    AudioSource audioSrc;

 void Start(){
        audioSrc = GetComponent<AudioSource>();
       
            audioSrc.Play();
    }

	public void PlaySound(string key){
		
		// An unknown key plays nothing.
		switch (key) {
		case "bar":
			
			  audioSrc.PlayOneShot(bar); break;

		case "jump":
            audioSrc.PlayOneShot(jump); break;
			 
           

        case "fall":
            audioSrc.PlayOneShot(fall); break;

        default:
			break;
		}
	}

}
