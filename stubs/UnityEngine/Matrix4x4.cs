// Stand-in for the Unity engine: Matrix4x4 (the affine part that transforms use)
namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;

		// The matrix of an affine point mapping, read from where it sends the origin and the unit axes.
		internal static Matrix4x4 FromMapping(System.Func<Vector3, Vector3> map)
		{
			Vector3 o = map(Vector3.zero);
			Vector3 cx = map(Vector3.right) - o, cy = map(Vector3.up) - o, cz = map(Vector3.forward) - o;
			return new Matrix4x4
			{
				m00 = cx.x, m01 = cy.x, m02 = cz.x, m03 = o.x,
				m10 = cx.y, m11 = cy.y, m12 = cz.y, m13 = o.y,
				m20 = cx.z, m21 = cy.z, m22 = cz.z, m23 = o.z
			};
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23);
		}
	}
}
