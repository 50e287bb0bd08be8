// The example host's typed commands: what a player does on the device, one line each, applied to the
// running game between frames. `screen` prints what the player sees.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
	public static class Commands
	{
		/// <summary>
		/// Parses with the invariant culture, so "0.5" reads the same whatever the machine's
		/// locale; a missing argument or a malformed number throws instead of returning a value.
		/// </summary>
		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		/// <summary>Runs one command line; false when it is `quit`.</summary>
		public static bool Execute(string line)
		{
			// Splitting on spaces while dropping empty entries lets any run of spaces separate
			// words; a blank line yields no words and is ignored below.
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return true;
			// The first argument. It is the target name for every command after the first switch,
			// and null when the command has none.
			string arg = words.Length > 1 ? words[1] : null;
			switch (words[0])
			{
				case "quit": return false;
				case "wait": Engine.Run(F(arg)); return true;
				case "screen": Console.Write(Screen()); return true;
				// Only the x component is set, and y and z are reset to zero each time, so "tilt
				// -0.5" gives (-0.5, 0, 0) whatever the previous tilt was.
				case "tilt": Input.acceleration = new Vector3(F(arg), 0, 0); return true;
				// The key name is matched case-insensitively, so "space" and "Space" both parse;
				// an unknown name or a missing argument throws.
				case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); return true;
				case "pause": Engine.SendToAll("OnApplicationPause", true); return true;
				case "resume": Engine.SendToAll("OnApplicationPause", false); return true;
				case "push":
					// Each word after "push" becomes one data entry split at its first '='. "push
					// title=a=b x" gives {title: "a=b", x: ""}, and a key given twice throws from
					// ToDictionary.
					FirebaseMessaging.Deliver(words.Skip(1).Select(w => w.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : ""));
					return true;
			}
			// Every command below needs a target name, so a bare word that matched nothing above
			// ends here.
			if (arg == null) { Console.WriteLine("Unknown command: " + line); return true; }
			// The target is looked up before the command word is checked, so an unknown command
			// whose argument names nothing reports "Not on screen" rather than "Unknown command".
			GameObject target = Find(arg);
			if (target == null) { Console.WriteLine("Not on screen: " + arg); return true; }
			switch (words[0])
			{
				case "click": Click(target); break;
				case "press": Press(target, true); break;
				case "release": Press(target, false); break;
				// dx is required and dy defaults to 0, so "drag Slider 100" drags 100 pixels along
				// x only.
				case "drag": Drag(target, F(words[2]), words.Length > 3 ? F(words[3]) : 0); break;
				case "type":
					InputField field = target.GetComponent<InputField>();
					if (field == null) { Console.WriteLine("Not a text field: " + arg); break; }
					// The words after the field name are rejoined with single spaces, so repeated
					// spaces in the typed text collapse to one.
					field.text = string.Join(" ", words.Skip(2));
					// Invoking onEndEdit after setting the text lets listeners react as if the
					// player had finished editing.
					field.onEndEdit.Invoke(field.text);
					break;
				default: Console.WriteLine("Unknown command: " + line); break;
			}
			return true;
		}

		/// <summary>An active object of that name; one with a button or pointer handler first.</summary>
		public static GameObject Find(string name)
		{
			// FindObjectsOfType returns only active objects, so a hidden panel's children are
			// never found; the result is null when no object has that name.
			GameObject[] all = Object.FindObjectsOfType<GameObject>().Where(g => g.name == name).ToArray();
			// Among objects that share the name, one with a Button or any event-system handler
			// wins; otherwise the first match is used.
			return all.FirstOrDefault(g => g.GetComponent<Button>() != null || g.GetComponent<IEventSystemHandler>() != null) ?? all.FirstOrDefault();
		}

		/// <summary>
		/// Tries the most specific input first: a Button's click, then a pointer down and up pair,
		/// then the legacy mouse messages.
		/// </summary>
		static void Click(GameObject target)
		{
			Button button = target.GetComponent<Button>();
			if (button != null)
			{
				// A non-interactable button is reported and not clicked, which matches what a
				// player tapping it would get.
				if (!button.IsInteractable()) Console.WriteLine("Not interactable: " + target.name);
				else button.OnPointerClick(new PointerEventData());
				return;
			}
			if (target.GetComponent<IPointerDownHandler>() != null || target.GetComponent<IPointerUpHandler>() != null)
			{
				Press(target, true);
				Press(target, false);
				return;
			}
			Mouse(target, "OnMouseDown");
			Mouse(target, "OnMouseUp");
		}

		/// <summary>A mouse message, which the engine sends only to an enabled collider under the pointer.</summary>
		static void Mouse(GameObject target, string message)
		{
			// Objects with no enabled 3D collider and no enabled BoxCollider2D silently get
			// nothing. DontRequireReceiver keeps a collider with no handler from raising an error.
			if (target.GetComponents<Collider>().Any(c => c.enabled) || target.GetComponents<BoxCollider2D>().Any(c => c.enabled))
				target.SendMessage(message, null, SendMessageOptions.DontRequireReceiver);
		}

		static void Press(GameObject target, bool down)
		{
			// Presses always land at the screen's centre, because the handlers receive no real
			// pointer position.
			var data = new PointerEventData { position = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f) };
			bool handled = false;
			// A press only calls down handlers and a release only up handlers; handled is set only
			// when one of them actually ran.
			foreach (IPointerDownHandler h in target.GetComponents<IPointerDownHandler>()) if (down) { h.OnPointerDown(data); handled = true; }
			foreach (IPointerUpHandler h in target.GetComponents<IPointerUpHandler>()) if (!down) { h.OnPointerUp(data); handled = true; }
			// An object with only up handlers therefore still gets OnMouseDown on a press, because
			// no down handler ran.
			if (!handled) Mouse(target, down ? "OnMouseDown" : "OnMouseUp");
		}

		/// <summary>A drag of DX, DY pixels from the screen's centre: drag handlers, else a mouse press moved and released.</summary>
		static void Drag(GameObject target, float dx, float dy)
		{
			var start = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
			// On an 800x600 screen, "drag X 100 -20" gives press (400,300), position (500,280) and
			// delta (100,-20).
			var data = new PointerEventData { pressPosition = start, position = start + new Vector2(dx, dy), delta = new Vector2(dx, dy) };
			IDragHandler[] drags = target.GetComponents<IDragHandler>();
			if (drags.Length == 0)
			{
				// The mouse position is moved between the down and up messages, so an OnMouseUp
				// handler that reads it sees the drag's end point.
				Input.mousePosition = start;
				Mouse(target, "OnMouseDown");
				Input.mousePosition = start + new Vector2(dx, dy);
				Mouse(target, "OnMouseUp");
				return;
			}
			// The whole movement is delivered as one OnDrag step between begin and end, not as a
			// series of small moves.
			foreach (IBeginDragHandler h in target.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
			foreach (IDragHandler h in drags) h.OnDrag(data);
			foreach (IEndDragHandler h in target.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
		}

		/// <summary>The active, enabled texts, fields and buttons, in scene order.</summary>
		public static string Screen()
		{
			// The header names the active scene, so a scene change shows up in the output.
			var s = new StringBuilder("--- screen: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " ---\n");
			foreach (GameObject g in Object.FindObjectsOfType<GameObject>())
			{
				Button b = g.GetComponent<Button>();
				InputField f = g.GetComponent<InputField>();
				Text t = g.GetComponent<Text>();
				// Buttons are checked before fields and plain texts, so an object carrying several
				// of these components is listed once, as its first match.
				if (b != null && b.enabled)
				{
					// GetComponentsInChildren also includes the button's own Text, and empty or
					// disabled texts are left out of the label.
					string label = string.Join(" ", g.GetComponentsInChildren<Text>().Where(x => x.enabled && x.text != "").Select(x => x.text));
					s.Append("[" + g.name + "] " + label + (b.interactable ? "" : " (disabled)") + "\n");
				}
				else if (f != null && f.enabled) s.Append("<" + g.name + "> " + f.text + "\n");
				else if (t != null && t.enabled && t.text != "" && g.GetComponentInParent<Button>() == null && g.GetComponentInParent<InputField>() == null)
					s.Append(g.name + ": " + t.text + "\n");
			}
			return s.ToString();
		}
	}
}
