/*
 * Demonstrates the state machine and the notification center. Start registers this component for
 * the Loading and Home enter and exit notifications and for three test notifications, and
 * OnDestroy removes those registrations again. OnGUI offers buttons that change state, post each
 * test notification with no data, string data or a typed subclass, and run a timing test. The
 * handlers only print what they receive.
 */
using UnityEngine;
using System.Diagnostics;

public class StateMachineExample : MonoBehaviour
{
	void Start()
	{
		StateMachine.NC.AddObserver(this, StateMachine.Instance.Loading.OnEnter);
		StateMachine.NC.AddObserver(this, StateMachine.Instance.Loading.OnExit);
		StateMachine.NC.AddObserver(this, StateMachine.Instance.Home.OnEnter);
		StateMachine.NC.AddObserver(this, StateMachine.Instance.Home.OnExit);
		NotificationCenter.DefaultCenter.AddObserver(this, "TestNotification");
		NotificationCenter.DefaultCenter.AddObserver(this, "TestNotificationWithData");
		NotificationCenter.DefaultCenter.AddObserver(this, "TestNotificationWithTypedData");
	}

	void OnDestroy()
	{
		StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Loading.OnEnter);
		StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Loading.OnExit);
		StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Home.OnEnter);
		StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Home.OnExit);
		NotificationCenter.DefaultCenter.RemoveObserver(this, "TestNotification");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "TestNotificationWithData");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "TestNotificationWithTypedData");
		// Also removes the observers the performance test adds, which Start never registers.
		NotificationCenter.DefaultCenter.RemoveObserver(this, "PerformanceNotification");
	}

	void LoadingOnExit()
	{
		print("Loading exit!");
	}

	void LoadingOnEnter()
	{
		print("Loading enter!");
	}

	void HomeOnEnter(StateMachine.State.StateEnterNotification noti)
	{
		print("Home enter, previous state: " + noti.previousState);
	}

	void HomeOnExit()
	{
		print("Home exit!");
	}

	void TestNotification()
	{
		print("Received test notification");
	}

	void TestNotificationWithData(Notification noti)
	{
		// The cast matches the string OnGUI posts as data with this notification.
		string data = (string)noti.data;
		print(data);
	}

	void TestNotificationWithTypedData(NotificationWithString noti)
	{
		// Reads the string field of the typed subclass that OnGUI posts.
		print(noti.myStringData);
	}

	void NotificationPerformanceTest()
	{
		int count = 10000;
		Stopwatch stopwatch = new Stopwatch();

		stopwatch.Start();
		// Both loops run from 0 to count inclusive, which is 10001 iterations each.
		for (int i = 0; i <= count; i++)
		{
			// Registers this component under the same name on every pass; OnDestroy removes that
			// name.
			NotificationCenter.DefaultCenter.AddObserver(this, "PerformanceNotification");
		}
		stopwatch.Stop();
		print("Adding: " + count + " observers took: " + stopwatch.ElapsedMilliseconds + "ms");

		// Reset clears the elapsed time so that posting is timed separately from adding.
		stopwatch.Reset();
		stopwatch.Start();
		for (int i = 0; i <= count; i++)
		{
			NotificationCenter.DefaultCenter.PostNotification(this, "PerformanceNotification");
		}
		stopwatch.Stop();
		print("Posting: " + count + " notifications took: " + stopwatch.ElapsedMilliseconds + "ms");
	}

	/// <summary>
	/// Empty target for the performance posts, so the timing includes no handler work.
	/// </summary>
	void PerformanceNotification()
	{
	}

	void OnGUI()
	{
		if (GUILayout.Button("Change to Home state"))
		{
			StateMachine.Instance.ChangeState(StateMachine.Instance.Home);
		}
		if (GUILayout.Button("Change to loading state"))
		{
			StateMachine.Instance.ChangeState(StateMachine.Instance.Loading);
		}
		if (GUILayout.Button("Send test notification"))
		{
			NotificationCenter.DefaultCenter.PostNotification(this, "TestNotification");
		}
		if (GUILayout.Button("Send test notification with data"))
		{
			NotificationCenter.DefaultCenter.PostNotification(this, "TestNotificationWithData", "This Is Dynamic Data");
		}
		if (GUILayout.Button("Send test notification with typed data"))
		{
			// The typed variant builds the notification object itself, instead of passing sender,
			// name and data separately.
			NotificationCenter.DefaultCenter.PostNotification(new NotificationWithString(this, "TestNotificationWithTypedData", "This is typed dynamic data"));
		}
		if (GUILayout.Button("Run notification performance test"))
		{
			NotificationPerformanceTest();
		}
	}

	/// <summary>
	/// A Notification subclass carrying a string field, so its handler reads the data without a
	/// cast.
	/// </summary>
	public class NotificationWithString : Notification
	{
		public string myStringData;

		public NotificationWithString(Component aSender, string aName, string data) : base(aSender, aName)
		{
			myStringData = data;
		}
	}
}
