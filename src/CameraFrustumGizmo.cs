using UnityEngine;

/// <summary>
/// Draws a gizmo of the camera's frustum in the scene editor.
/// </summary>
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class CameraFrustumGizmo : MonoBehaviour
{
    /// <summary>
    /// When the scene view is rendered, draws the frustum of the current camera.
    /// </summary>
    public virtual void OnDrawGizmos()
    {
        Matrix4x4 oldMatrix = Gizmos.matrix; // Save the matrix.
        // The gizmo is drawn in the camera's local space with unit scale, so the drawn frustum
        // ignores the transform's scale.
        Gizmos.matrix = Matrix4x4.TRS( transform.position, transform.rotation, Vector3.one ); // Sets the matrix.

		if ( camera.orthographic )
		{
			var depth = camera.farClipPlane - camera.nearClipPlane;
			// The box is centred halfway between the near and far planes. For example, near 1 and
			// far 11 put the centre at 6 with a depth of 10.
			var center = (camera.farClipPlane + camera.nearClipPlane) * 0.5f;
			Gizmos.DrawWireCube( new Vector3( 0, 0, center ),
			                     new Vector3( camera.orthographicSize * 2.0f * camera.aspect, camera.orthographicSize * 2.0f, depth )
						       );
		}
		else
		{
        	Gizmos.DrawFrustum(Vector3.zero, camera.fieldOfView, camera.farClipPlane,
                          camera.nearClipPlane, camera.aspect); // Matches cameras dimensions.
		}

        // Gizmos.matrix is shared state, so it is put back for any gizmo drawn after this one.
        Gizmos.matrix = oldMatrix; // Restore the old matrix.
    }
}
