/*
 * Moves a puzzle piece along a straight line with rising speed, dragging a trail that stretches
 * with that speed. InitPuzzlePiece places the piece and the trail, and StartTween activates them
 * and sets the speed and direction. Update then advances the piece each frame until tweenDistance
 * has been covered. OnDisable stops the tween and hides the trail.
 */
using UnityEngine;

public class PuzzlePiece : MonoBehaviour
{
	public float tweenDistance;
	public Transform spawnPoint;
	public Transform centerOfHead;
	public GameObject trail;
	public Transform trailAnchor;
	private Vector3 m_tweenDirection;
	private float m_currentDistance;
	public bool isTweening;
	private float m_currentVelocity;
	public float velocity = 1.0f;
	public float startVelocityPercentage = 0.1f;
	public float velocityIncreasePerFrame = 0.05f;

	void OnDisable()
	{
		isTweening = false;
		trail.SetActive(false);
	}

	public void InitPuzzlePiece(Vector3 puzzlePieceStartPos, Vector3 trailStartPos, Vector3 TrailLookDirection)
	{
		this.transform.position = puzzlePieceStartPos;
		trailAnchor.transform.position = trailStartPos;
		trail.transform.position = trailStartPos;
		trail.transform.rotation = Quaternion.LookRotation( TrailLookDirection );
	}
	
	public void StartTween(Vector3 startPos, Vector3 tweenDirection, float tweenVelocity)
	{
		gameObject.SetActive(true);
		trail.SetActive(true);
		trail.transform.localScale = new Vector3(1.0f,1.0f,0.0f);
		velocity = tweenVelocity;
		m_currentVelocity = startVelocityPercentage * velocity;
		m_tweenDirection = tweenDirection.normalized;
		m_currentDistance = 0.0f;
		isTweening = true;
	}
	
	// Update is called once per frame
	void Update()
	{
		if(isTweening)
		{
			// Each frame the speed moves velocityIncreasePerFrame of the way toward velocity, so
			// it depends on frame rate. With the defaults, as fractions of velocity, it goes 0.1,
			// 0.145, 0.188, and so on.
			m_currentVelocity = Mathf.Lerp(m_currentVelocity, velocity, velocityIncreasePerFrame);
			
			if(velocity != 0)
			{
				// The trail's z scale is the speed as a fraction of velocity, growing from near 0
				// toward 1.
				trail.transform.localScale = new Vector3(1.0f,1.0f,m_currentVelocity/velocity);
			}

			Vector3 tweenVector = m_currentVelocity * m_tweenDirection * Time.deltaTime;

			Vector3 targetPos = this.transform.localPosition + tweenVector;

			Vector3 dirToCameraCenter = Camera.main.transform.position - this.transform.position;

			trail.transform.position = trailAnchor.position;
			trail.transform.rotation = Quaternion.LookRotation(m_tweenDirection, dirToCameraCenter);

			this.transform.localPosition = targetPos;
			m_currentDistance += tweenVector.magnitude;
			
			// Distance is the sum of the step lengths applied to localPosition, so the last step
			// can overshoot tweenDistance.
			if( m_currentDistance > tweenDistance )
			{
				isTweening = false;
			}
		}
	}
}
