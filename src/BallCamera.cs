using UnityEngine;

public class BallCamera : MonoBehaviour {

    [SerializeField] private Transform ball;

    // Use this for initialization
    void Start () {

        transform.position = ball.position;
    }
	
	// Update is called once per frame
	void Update () {

        // Follows only downward, and stops if the ball reference is destroyed.
        if(ball && ball.position.y < transform.position.y)
        {
            transform.position = ball.position;
        }

    }


    

    
}
