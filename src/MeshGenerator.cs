/*
 * Builds a tube-like mesh from a chain of rectangular cross-sections and assigns it to this
 * object's MeshFilter. Each AddRib call appends four corner vertices and, after the first call,
 * the triangles joining them to the previous rib, so ribs must be added in order. Start adds six
 * ribs, closes the last one, then copies the vertices, planar UVs and triangles into a new Mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshGenerator : MonoBehaviour {

    private List<Vector3> newVertices = new List<Vector3> ();
    private Vector2 [] newUV;
    private List<int> newTriangles;
    private float width = 10f;
    private float height = 10f;
    private int ribCount;


    void AddRib (Vector3 center, bool last = false) {
        float x = center.x;
        float y = center.y;
        float z = center.z;
        newVertices.Add (new Vector3 (x + width/2, y + height/2, z));
        newVertices.Add (new Vector3 (x - width/2, y + height/2, z));
        newVertices.Add (new Vector3 (x + width/2, y - height/2, z));
        newVertices.Add (new Vector3 (x- width/2, y - height/2, z));
        // The four new vertices are already in the list, so off is the first index of the previous
        // rib; on the third rib Count is 12 and off is 4, joining vertices 4–7 to 8–11.
        int off = newVertices.Count - 8;
        if (ribCount == 0) {
            // The first rib gets the starting cap and creates the list that later calls append to.
            newTriangles = new List<int> { 0, 1, 2, 3, 2, 1 };
        }
        else {
            // Each group of six indices is one quad between the previous rib (off to off+3) and
            // the new rib (off+4 to off+7), covering the top, left, right and bottom sides in
            // turn.
            newTriangles.Add(off);
            newTriangles.Add (off+4);
            newTriangles.Add (off+5);
            newTriangles.Add (off+5);
            newTriangles.Add (off+1);
            newTriangles.Add (off);

            newTriangles.Add (off+1);
            newTriangles.Add (off+5);
            newTriangles.Add (off+7);
            newTriangles.Add (off+7);
            newTriangles.Add (off+3);
            newTriangles.Add (off+1);

            newTriangles.Add (off+2);
            newTriangles.Add (off+6);
            newTriangles.Add (off+4);
            newTriangles.Add (off+4);
            newTriangles.Add (off);
            newTriangles.Add (off+2);

            newTriangles.Add (off+3);
            newTriangles.Add (off+7);
            newTriangles.Add (off+6);
            newTriangles.Add (off+6);
            newTriangles.Add (off+2);
            newTriangles.Add (off+3);
        }
        if (last) {
            // Two triangles over the new rib's four corners close the far end.
            newTriangles.Add(off+5);
            newTriangles.Add(off+4);
            newTriangles.Add(off+7);

            newTriangles.Add(off+6);
            newTriangles.Add(off+7);
            newTriangles.Add(off+4);
        }
        ribCount++;
    }



    // Use this for initialization
    void Start () {
        AddRib (new Vector3(0f, 0f, 0f));
        AddRib (new Vector3(10f, 0f, -10f));
        AddRib (new Vector3(0f, 10f, -20f));
        AddRib (new Vector3(10f, 20f, -30f));
        AddRib (new Vector3(0f, 0f, -40f));
        AddRib (new Vector3(-10f, 40f, -50f), true);

        Mesh mesh = new Mesh ();

        mesh.vertices = newVertices.ToArray ();

        //------------------ UV -------------------
        newUV = new Vector2 [newVertices.Count];
        for (int i = 0; i < newVertices.Count; i++) {
            // UVs use x and z only, so height changes do not shift the texture.
            newUV[i] = new Vector2 (newVertices [i].x, newVertices [i].z);
        }
        mesh.uv = newUV;

        //------------ Triangle ------------------

        mesh.triangles = newTriangles.ToArray ();

        GetComponent<MeshFilter> ().mesh = mesh;
    }
}
