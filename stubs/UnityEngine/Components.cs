// Stand-in for the Unity engine: the rendering, physics and effect components that keep plain state only
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class Collider2D : Behaviour { }

	public class PolygonCollider2D : Collider2D { }

	public class Renderer : Component
	{
		Material[] shared = new Material[0];

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set { shared = value == null ? new Material[0] : new[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set { shared = (Material[])(value ?? new Material[0]).Clone(); }
		}

		// As in Unity, reading material gives this renderer its own copy of the shared one.
		public Material material
		{
			get
			{
				if (shared.Length == 0) return null;
				if (!ownMaterial)
				{
					shared[0] = new Material(shared[0]);
					ownMaterial = true;
				}
				return shared[0];
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = true;
			}
		}

		// As in Unity, reading materials gives this renderer its own copies of all the shared ones.
		public Material[] materials
		{
			get
			{
				if (!ownMaterials)
				{
					for (int i = ownMaterial ? 1 : 0; i < shared.Length; i++) shared[i] = new Material(shared[i]);
					ownMaterial = ownMaterials = true;
				}
				return (Material[])shared.Clone();
			}
		}

		bool ownMaterial, ownMaterials;
	}

	public class MeshRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }

	public class SpriteRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public sealed class RectTransform : Transform { }
}
