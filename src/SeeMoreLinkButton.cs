/*
 * Opens a fixed web page in the default browser when the button is clicked.
 */
using UnityEngine;

public class SeeMoreLinkButton : MonoBehaviour
{
	public void ButtonClicked()
	{
		Application.OpenURL("http://www.tourinfo.example/tour");
	}

}
