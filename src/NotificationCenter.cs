/*
 * Message bus: observers register a component under a notification name, and posting that name
 * calls the method of the same name on each observer at once, in posting order, passing the
 * Notification (SendMessage: a method with no argument or one Notification argument, missing
 * receivers ignored). DefaultCenter is the shared center; every instance keeps its own table.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationCenter : MonoBehaviour
{
	private static NotificationCenter defaultCenter;
	public static NotificationCenter DefaultCenter {
		get {
			// Tested with ! so a center destroyed by the engine is replaced.
			if (!defaultCenter) {
				GameObject go = new GameObject("NotificationCenter");
				defaultCenter = go.AddComponent<NotificationCenter>();
				DontDestroyOnLoad(go);
			}
			return defaultCenter;
		}
	}

	private Dictionary<string, List<Component>> observers = new Dictionary<string, List<Component>>();

	public void AddObserver(Component observer, string name) {
		List<Component> list;
		if (!observers.TryGetValue(name, out list)) {
			list = new List<Component>();
			observers[name] = list;
		}
		if (!list.Contains(observer)) {
			list.Add(observer);
		}
	}

	public void AddObserver(Component observer, Notification notification) {
		AddObserver(observer, notification.name);
	}

	public void RemoveObserver(Component observer, string name) {
		List<Component> list;
		if (observers.TryGetValue(name, out list)) {
			list.Remove(observer);
		}
	}

	public void RemoveObserver(Component observer, Notification notification) {
		RemoveObserver(observer, notification.name);
	}

	public void PostNotification(Component sender, string name) {
		PostNotification(new Notification(sender, name));
	}

	public void PostNotification(Component sender, string name, object data) {
		PostNotification(new Notification(sender, name, data));
	}

	public void PostNotification(Notification notification) {
		List<Component> list;
		if (!observers.TryGetValue(notification.name, out list)) {
			return;
		}
		list.RemoveAll(observer => !observer);
		// A copy, since handlers add and remove observers while they run.
		foreach (Component observer in list.ToArray()) {
			if (observer) {
				observer.SendMessage(notification.name, notification);
			}
		}
	}
}
