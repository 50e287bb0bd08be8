// Stand-in for the engine's event and UI modules (UnityEngine.Events, .EventSystems, .UI): events with
// persistent calls (set up in a scene, kept by Instantiate) and runtime listeners, and the UI
// components the game reads and writes. Nothing is drawn; the host's `screen` command lists them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A call set up in the scene: the target object, the method's name and its argument, if any.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
		public string stringArgument;
		public int intArgument;
		public bool boolArgument;
		public Object objectArgument;
		public int argumentKind;

		internal void Invoke(object dynamicArg)
		{
			if (!target) return;
			MethodInfo m = null;
			for (Type t = target.GetType(); t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == (argumentKind == 0 && dynamicArg == null ? 0 : 1));
			if (m == null) throw new MissingMethodException(target.GetType().Name, methodName);
			object arg = argumentKind == 1 ? stringArgument : argumentKind == 2 ? intArgument : argumentKind == 3 ? boolArgument : argumentKind == 4 ? objectArgument : dynamicArg;
			m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		/// <summary>Scene set-up: calls the public method of that name on the target.</summary>
		public void AddPersistentListener(Object target, string methodName) { m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName }); }
		public void AddPersistentListener(Object target, string methodName, string argument) { m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, stringArgument = argument, argumentKind = 1 }); }
		public void AddPersistentListener(Object target, string methodName, int argument) { m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, intArgument = argument, argumentKind = 2 }); }
		public void AddPersistentListener(Object target, string methodName, bool argument) { m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, boolArgument = argument, argumentKind = 3 }); }
		public void AddPersistentListener(Object target, string methodName, Object argument) { m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, objectArgument = argument, argumentKind = 4 }); }
		public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
		protected void InvokePersistent(object arg)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToList())
			{
				try { call.Invoke(arg); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { (listeners ??= new List<UnityAction>()).Add(call); }
		public void RemoveListener(UnityAction call) { listeners?.Remove(call); }
		public void RemoveAllListeners() { listeners?.Clear(); }
		public void Invoke()
		{
			InvokePersistent(null);
			foreach (UnityAction a in (listeners ?? new List<UnityAction>()).ToList())
			{
				try { a(); } catch (Exception e) { Debug.LogException(e); }
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { (listeners ??= new List<UnityAction<T0>>()).Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners?.Remove(call); }
		public void RemoveAllListeners() { listeners?.Clear(); }
		public void Invoke(T0 arg)
		{
			InvokePersistent(arg);
			foreach (UnityAction<T0> a in (listeners ?? new List<UnityAction<T0>>()).ToList())
			{
				try { a(arg); } catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public enum MoveDirection { Left, Up, Right, Down, None }
	public class BaseEventData { }
	public class PointerEventData : BaseEventData
	{
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public GameObject pointerPress { get; set; }
		public int pointerId { get; set; }
	}
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public class UIBehaviour : MonoBehaviour { }
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public Material material;
		public bool raycastTarget = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { color = new Color(color.r, color.g, color.b, alpha); }
		public void SetNativeSize() { }
	}
	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize = 14;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite;
		public Sprite overrideSprite;
		public float fillAmount = 1f;
		public Type type;
		public bool preserveAspect;
	}

	public class RawImage : MaskableGraphic { public Texture texture; }

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		public bool IsInteractable() { return interactable && isActiveAndEnabled; }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
		public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) m_OnClick.Invoke(); }
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();
		public bool isOn { get { return m_IsOn; } set { if (m_IsOn != value) { m_IsOn = value; onValueChanged.Invoke(value); } } }
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		[SerializeField] float m_Value;
		public float minValue, maxValue = 1f;
		public SliderEvent onValueChanged = new SliderEvent();
		public float value { get { return m_Value; } set { float v = Mathf.Clamp(value, minValue, maxValue); if (v != m_Value) { m_Value = v; onValueChanged.Invoke(v); } } }
	}

	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[SerializeField] string m_Text = "";
		public Text textComponent;
		public Graphic placeholder;
		public int characterLimit;
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public string text { get { return m_Text; } set { m_Text = value ?? ""; if (textComponent != null) textComponent.text = m_Text; onValueChanged.Invoke(m_Text); } }
	}

	/// <summary>Dragging moves the normalized position by the drag over the content's overhang.</summary>
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public RectTransform content;
		public bool horizontal = true, vertical = true;
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; } = 1f;
		public Vector2 velocity { get; set; }
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData)
		{
			Vector2 view = transform is RectTransform r ? r.sizeDelta : Vector2.zero;
			Vector2 size = content != null ? content.sizeDelta : view;
			if (horizontal && size.x > view.x) horizontalNormalizedPosition = Mathf.Clamp01(horizontalNormalizedPosition - eventData.delta.x / (size.x - view.x));
			if (vertical && size.y > view.y) verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition - eventData.delta.y / (size.y - view.y));
		}
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}

	[Serializable] public class RectOffset { public int left, right, top, bottom; }
	public class LayoutGroup : UIBehaviour { public RectOffset padding = new RectOffset(); public float spacing; }
	public class HorizontalOrVerticalLayoutGroup : LayoutGroup { public bool childControlWidth, childControlHeight, childForceExpandWidth, childForceExpandHeight; }
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class LayoutElement : UIBehaviour { public float minWidth, minHeight, preferredWidth, preferredHeight, flexibleWidth, flexibleHeight; public bool ignoreLayout; }
	public class Shadow : UIBehaviour { public Color effectColor; public Vector2 effectDistance; }
	public class Outline : Shadow { }
}

namespace UnityEngine
{
	public class Canvas : Behaviour { public int sortingOrder; }
	public class CanvasGroup : Behaviour { public float alpha = 1f; public bool interactable = true; public bool blocksRaycasts = true; }
}
