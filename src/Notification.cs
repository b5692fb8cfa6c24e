/*
 * Carries one posted message: the sending component, its name and optional data, which the first
 * constructor leaves null.
 */
using UnityEngine;

public class Notification
{
    public Component sender;
    public string name;
    public System.Object data;

    public Notification(Component aSender, string aName)
    {
        sender = aSender;
        name = aName;
        data = null;
    }

    public Notification(Component aSender, string aName, object aData)
    {
        sender = aSender;
        name = aName;
        data = aData;
    }
}
