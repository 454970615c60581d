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
		Material[] materials = new Material[0];

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		public Material sharedMaterial
		{
			get { return materials.Length > 0 ? materials[0] : null; }
			set { materials = value == null ? new Material[0] : new[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])materials.Clone(); }
			set { materials = (Material[])(value ?? new Material[0]).Clone(); }
		}

		// As in Unity, reading material gives this renderer its own copy of the shared one.
		public Material material
		{
			get
			{
				if (materials.Length == 0) return null;
				if (!ownMaterial)
				{
					materials[0] = new Material(materials[0]);
					ownMaterial = true;
				}
				return materials[0];
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = true;
			}
		}

		bool ownMaterial;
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
