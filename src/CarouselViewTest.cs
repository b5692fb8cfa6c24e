/*
 * Fills the carousel with twelve test items and logs the selections it receives through
 * NotificationCenter. Start initializes the view before adding items, each keyed by its index with
 * order, label and name strings. It then registers this object as an observer, which OnDestroy
 * removes.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarouselViewTest : MonoBehaviour {
    public CarouselView carouselView;


    // Use this for initialization
    void Start () {

        if (carouselView != null)
        {
            carouselView.Init();

            for (int i = 0; i < 12; i++)
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("order", i.ToString());
                dict.Add("label", "Item " + i);
                dict.Add("name", "EventName " + i);

                carouselView.AddItem(i, dict);
            }
        }


        TestNotifications();
	}




    void TestNotifications()
    {
        NotificationCenter.DefaultCenter.AddObserver(this, "HandleCarouselSelectionWithName");
    }


    void HandleCarouselSelectionWithName(Notification noti)
    {
        // The cast assumes the notification data is a string; any other type throws
        // InvalidCastException.
        string str = (string)noti.data;
        Debug.Log("HandleCarouselSelectionWithName :" + str);
    }


    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "HandleCarouselSelectionWithName");
    }



    void TestAddNew()
    {
    }

    void TestRemoveItem()
    {
    }
}
