/*
 * Follows the ball downward only, keeping the camera y units above it with SmoothDamp, so bounces
 * never raise the view.
 */
using UnityEngine;

public class CameraBehaviour : MonoBehaviour {

    [SerializeField] private Transform ball;
    [SerializeField] private float smoothTime;
    [SerializeField] private float y;

    private Vector3 velocity;

    // Use this for initialization
    void Start () {

        transform.position = new Vector3(transform.position.x, ball.position.y + 5, transform.position.z);

    }
	
	// Update is called once per frame
	void Update () {
		// For example, with y 5, the ball at 0 and the camera at 8, the target is 5; with the
		// camera at 4, it stays put.
		if(ball.position.y + y < transform.position.y)
        {
            Vector3 nextPosition = new Vector3(transform.position.x, ball.position.y + y, transform.position.z);
            transform.position = Vector3.SmoothDamp(transform.position, nextPosition, ref velocity, smoothTime);
        }
	}

    /// <summary>
    /// Called by ConeBehaviour.ReStart. It snaps both the ball and the camera without smoothing.
    /// </summary>
    public void ReSetPosition(float yPos)
    {
        ball.position = new Vector3(ball.position.x, yPos, ball.position.z);
        transform.position = new Vector3(transform.position.x, yPos + y, transform.position.z) ;
    }


}
