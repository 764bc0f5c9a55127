// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, pointer event data and the handler interfaces; no input module runs here.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// Base of the UI components; its message methods are virtual so components can extend them.
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
	}

	public class EventSystem : UIBehaviour
	{
		/// The enabled event system, as Unity keeps it; null while none is enabled.
		public static EventSystem current { get; set; }

		protected override void OnEnable() { base.OnEnable(); current = this; }

		protected override void OnDisable() { if (current == this) current = null; base.OnDisable(); }

		/// No raycaster runs here, so nothing is ever hit.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		/// Screen position of the pointer.
		public Vector2 position { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
