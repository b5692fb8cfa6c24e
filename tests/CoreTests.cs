// NotificationCenter's dispatch rules, as the screens and the state machine rely on them.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoreTests : AppTest {
	static readonly List<string> Log = new List<string>();

	class Probe : MonoBehaviour {
		public NotificationCenter Center { get { return NotificationCenter.DefaultCenter; } }
		public Probe addOnPing;
		void Ping() {
			Log.Add(name + " ping");
			if (addOnPing) {
				Center.RemoveObserver(this, "Ping");
				Center.AddObserver(addOnPing, "Ping");
				Center.PostNotification(this, "Pong");
			}
		}
		void Pong(Notification n) { Log.Add(name + " pong " + n.name); }
		void HomeOnEnter(StateMachine.State.StateEnterNotification n) { Log.Add(name + " home from " + n.previousState); }
	}

	static Probe NewProbe(string name) { return new GameObject(name).AddComponent<Probe>(); }

	[Fact]
	public void NotificationsDispatchSynchronouslyAndSafely() {
		Log.Clear();
		NotificationCenter nc = NotificationCenter.DefaultCenter;
		Probe a = NewProbe("a"), b = NewProbe("b"), c = NewProbe("c"), d = NewProbe("d"), gone = NewProbe("gone");
		a.addOnPing = d;
		nc.AddObserver(a, "Ping");
		nc.AddObserver(a, "Ping");
		nc.AddObserver(b, "Ping");
		nc.AddObserver(gone, "Ping");
		nc.AddObserver(c, new Notification(null, "Pong"));
		Object.Destroy(gone.gameObject);
		Engine.Step();
		// a removes itself, adds d and posts Pong, which c gets before b gets Ping; d joins from the next post.
		nc.PostNotification(a, "Ping");
		Assert.Equal(new[] { "a ping", "c pong Pong", "b ping" }, Log);
		Log.Clear();
		nc.PostNotification(a, "Ping", "data");
		Assert.Equal(new[] { "b ping", "d ping" }, Log);

		// The state machine posts through its own center: a state change reaches HomeOnEnter with the state left.
		Log.Clear();
		StateMachine.NC.AddObserver(b, StateMachine.Instance.Home.OnEnter);
		nc.PostNotification(a, "HomeOnEnter");
		Assert.Empty(Log);
		StateMachine.Instance.ChangeState(StateMachine.Instance.Home);
		Assert.Equal(new[] { "b home from State: Loading" }, Log);
		Assert.True(IsState(StateMachine.Instance.Home));

		// A change before anything has read NC, as on a fresh start, still goes through.
		typeof(StateMachine).GetField("nc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		StateMachine.Instance.ChangeState(StateMachine.Instance.Gallery);
		Assert.True(IsState(StateMachine.Instance.Gallery));
	}
}
