/*
 * An item of the ScrollScaleTest carousel: the image that test scales by the item's place.
 */
using UnityEngine;

public class ScrollTestItem : MonoBehaviour
{
	public GameObject image;
}
