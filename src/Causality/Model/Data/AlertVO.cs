using UnityEngine;

namespace Causality.Model.Data
{
	/// <summary>
	/// What OverlayAlert shows: text, okText and cancelText are localisation keys, tag names the
	/// alert for analytics, and a timeout above 0 runs a timer that ends as a cancel.
	/// </summary>
	public class AlertVO
	{
		public readonly Color color;
		public readonly string text;
		public readonly string tag;
		public readonly string okText;
		public readonly string cancelText;
		public readonly System.Action onOk;
		public readonly System.Action onCancel;
		public readonly float timeout;

		public AlertVO(Color color, string text, string tag, string okText, string cancelText, System.Action onOk = null, System.Action onCancel = null, float timeout = 0.0f)
		{
			this.color = color;
			this.text = text;
			this.tag = tag;
			this.okText = okText;
			this.cancelText = cancelText;
			this.onOk = onOk;
			this.onCancel = onCancel;
			this.timeout = timeout;
		}
	}
}
