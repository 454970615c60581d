// Stand-in for the Unity engine: AsyncOperation, finished by the player loop
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		float currentProgress;

		public bool isDone { get; private set; }

		public float progress { get { return isDone ? 1f : currentProgress; } }

		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed;

		internal void SetProgress(float value) { currentProgress = value; }

		internal void Finish()
		{
			isDone = true;
			completed?.Invoke(this);
		}
	}
}
