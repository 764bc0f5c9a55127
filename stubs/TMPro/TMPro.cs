// Stand-in for TextMesh Pro (TMP_Text, TMP_InputField): inert holders of their values; their events call their listeners.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
	}

	public class TMP_InputField : Selectable
	{
		[Serializable]
		public class SelectionEvent : UnityEvent<string> { }

		public SelectionEvent onSelect { get; set; } = new SelectionEvent();
		public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
		public Color caretColor { get; set; }
		public Color selectionColor { get; set; }
	}
}
