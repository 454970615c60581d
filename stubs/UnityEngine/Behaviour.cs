// Stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (owner == null || destroyed || !owner.activeInHierarchy) return;
				if (value) Lifecycle.Enable(this);
				else Lifecycle.Disable(this);
			}
		}

		public bool isActiveAndEnabled { get { return isEnabled && owner != null && owner.activeInHierarchy; } }

		internal void SetEnabledSilently(bool value) { isEnabled = value; }
	}
}
