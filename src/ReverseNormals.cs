using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class ReverseNormals : MonoBehaviour
{
    /// <summary>
    /// Turns the mesh inside out so it renders from inside, then hands the flipped mesh to the
    /// collider.
    /// </summary>
    void Start()
    {
        MeshFilter filter = (MeshFilter)GetComponent(typeof(MeshFilter));
        if (filter != null)
        {
            // filter.mesh gives this object its own mesh instance, so the shared asset is not
            // changed.
            Mesh mesh = filter.mesh;
            
            // Invert the normals of the mesh to stop it looking transparent
            Vector3[] normals = mesh.normals;
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = -normals[i];
            }
            mesh.normals = normals;
                        
            // Reverse all the triangles, otherwise the object will be inside out
            for (int m = 0; m < mesh.subMeshCount; m++)
            {
                int[] triangles = mesh.GetTriangles(m);
                for (int i = 0;i < triangles.Length;i+=3)
                {
                    // Swapping the first two indices of each triangle flips its winding, e.g.
                    // (0,1,2) becomes (1,0,2), which turns its front face the other way.
                    int temp = triangles[i + 0];
                    triangles[i + 0] = triangles[i + 1];
                    triangles[i + 1] = temp;
                }
                mesh.SetTriangles(triangles, m);
            }
        }
        // This line is outside the null check and also needs a MeshCollider on the object.
        this.GetComponent<MeshCollider> ().sharedMesh = filter.mesh;
    }
}
