/*
 * Switches, frame by frame, between nothing, the animated object's children, and a static
 * replacement, based on m_animator.GetTime(). Before showAnimatedObjectTime both are hidden. From
 * then until switchToStaticTime the children show. After that the static version shows. For
 * example, with 1 and 3, a time of 2 shows the animated children. The state field makes sure
 * SetActive runs only when the phase changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimatorControlledSwitchToNonAnimatedGameObject : MonoBehaviour
{
	public enum State
	{
		ShowingAnimated,
		ShowingStatic,
		BothHidden
	}

	public GameObject animatedObject;
	public GameObject nonAnimatedVersion;
	public float showAnimatedObjectTime;
	public float switchToStaticTime;
	private Animator m_animator;
	public State state;
	private double m_currentTime = 0;

	private List<GameObject> m_animatorChildren = new List<GameObject>();

	void Awake ()
	{
		// Children are cached once, so any added later are never toggled.
		foreach (Transform child in animatedObject.transform)
		{
			m_animatorChildren.Add(child.gameObject);
		}
		m_animator = animatedObject.GetComponent<Animator> ();
		Reset ();
	}

	void OnDisable ()
	{
		Reset ();
	}

	void Reset ()
	{
		HideBoth ();
	}

	void HideBoth ()
	{
		// The animated object itself stays active so its Animator keeps running. Only its children
		// are hidden.
		animatedObject.SetActive(true);
		for (int i = 0; i < m_animatorChildren.Count; i++)
		{
			m_animatorChildren[i].SetActive(false);	
		}
		nonAnimatedVersion.SetActive(false);
		state = State.BothHidden;
	}

	void ShowAnimated ()
	{
		for (int i = 0; i < m_animatorChildren.Count; i++)
		{
			m_animatorChildren[i].SetActive(true);	
		}
		nonAnimatedVersion.SetActive (false);
		state = State.ShowingAnimated;
	}

	void SwapToStatic ()
	{
		for (int i = 0; i < m_animatorChildren.Count; i++)
		{
			m_animatorChildren[i].SetActive(false);	
		}
		
		nonAnimatedVersion.SetActive (true);
		state = State.ShowingStatic;
	}
	
	void Update ()
	{
		m_currentTime = m_animator.GetTime();
		if (m_currentTime < showAnimatedObjectTime && state != State.BothHidden)
		{
			HideBoth();
		}
		else if (m_currentTime >= showAnimatedObjectTime && m_currentTime < switchToStaticTime && state != State.ShowingAnimated)
		{
			ShowAnimated();
		}
		else if ((m_currentTime >= switchToStaticTime && state != State.ShowingStatic))
		{
			SwapToStatic();
		}
	}
}
