/*
 * Moves a player object along the outer boundary of a track mesh. Init builds the boundary from
 * the shared mesh's triangles via EdgeHelpers and trims it. OnBecameVisible caches vertices and
 * normals and sets isReady, and Prepare waits on that flag and stores the player. After that,
 * SetPlayerPoint places the player at a boundary index, and MovePlayerObject advances it by a
 * distance. The rotation is slerped toward a point lookDistance entries ahead, using the surface
 * normal (negated unless isUp) as up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

[System.Serializable]
public class Track : MonoBehaviour {

    public int lookDistance = 30;

    GameObject player;

    [SerializeField]
    private List<EdgeHelpers.Edge> boundary;

    Vector3[] vertices;

    Vector3[] normals;

    public bool isUp = false;

    public Vector3 nextPoint { get; set; }

    public Vector3 prevPoint { get; set; }

    Vector3 prevPos;

    int nextIndex;
    int nextIndexAbsolute;
    int prevIndex;

    Vector3 nextLookPoint;

    Vector3 nextNormal;

    public int StartPoint
    {
        get
        {
            return startPoint;
        }
    }

    float lastDist;

    bool isReady;

    Quaternion targetRotation;

    Quaternion prevRotation;
    

    public Quaternion TargetCamRotation
    {
        get
        {
            return targetRotation;
        }
    }

    public Quaternion PrevCamRotation
    {
        get
        {
            return prevRotation;
        }
    }

    public List<EdgeHelpers.Edge> Boundary
    {
        get { return boundary; }
    }

    public int NextIndex
    {
        get
        {
            return nextIndex;
        }
    }

    public int NextIndexAbsolute
    {
        get
        {
            return nextIndexAbsolute;
        }
    }

    public int Length
    {
        get
        {
            return boundary.Count;
        }
    }

    void Awake()
    {
        isReady = false;
    }

    public bool IsReady
    {
        get
        {
            return isReady;
        }
    }

    void OnBecameVisible()
    {
        Mesh m = GetComponent<MeshFilter>().mesh;

        // Normals are computed when the mesh has none, so Normal has data to read.
        if (m.normals.Length < 1)
            m.RecalculateNormals();

        vertices = m.vertices;
        normals = m.normals;

        isReady = true;
    }

    public void Init()
    {
        Mesh m = GetComponent<MeshFilter>().sharedMesh;
        boundary = EdgeHelpers.GetEdges(m.triangles);
        boundary = EdgeHelpers.FindBoundary(boundary);
        boundary = EdgeHelpers.SortEdges(boundary);

        boundary = EdgeHelpers.FilterEdges(boundary);

        // After filtering, the last three edges and the first are dropped. This needs at least
        // four edges, or the removals throw.
        boundary.RemoveRange(boundary.Count - 3, 3);

        boundary.RemoveAt(0);
    }

    public IEnumerator<bool> Prepare(GameObject player, System.Action callback = null)
    {
        if (this.player != player)
            this.player = player;

        // The caller steps this; it yields false until OnBecameVisible sets isReady, then invokes
        // the callback.
        while (!isReady)
        {
            yield return false;
        }

        if (callback != null)
            callback();
    }

    int startPoint;

    public void SetPlayerPoint(int index = 0)
    {
        startPoint = index;

        if (player == null)
            return;

        player.transform.position = GetPoint(index, 2);

        prevIndex = index;
        prevPoint = GetPoint(prevIndex, 2);

        // nextIndexAbsolute counts without wrapping, while nextIndex wraps. For example, with 100
        // edges, starting at 99 gives nextIndex 0 and nextIndexAbsolute 100.
        nextPoint =
            GetPoint(nextIndex = ValidatePoint(nextIndexAbsolute = ++index), 2);

        nextLookPoint = GetPoint((nextIndex + lookDistance) % boundary.Count, 2);

        Quaternion rot = Quaternion.LookRotation(nextLookPoint - prevPoint, (isUp? 1: -1) * Normal(nextIndex, 2));

        player.transform.rotation = rot;

        prevRotation = rot;
    }

    Vector3 NewTargetPoint(bool isForward, bool inc)
    {
        // inc false re-reads the current target. True shifts both indices one step in the movement
        // direction, wrapping at either end.
        int s = inc ? (isForward? 1: -1) : 0;

        nextIndex = ValidatePoint(nextIndex + s);
        nextIndexAbsolute += s;
        prevIndex = ValidatePoint(prevIndex + s);

        return GetPoint(isForward? nextIndex: prevIndex, 2);
    }

    int ValidatePoint(int point)
    {
        if (point >= boundary.Count)
        {
            point = 0;
        }
        else if (point < 0)
        {
            point = boundary.Count - 1;
        }

        return point;
    }

    public void MovePlayerObject(float step)
    {
        Vector3 point = player.transform.position;

        Vector3 target = NewTargetPoint(step > 0, false);

        float dist = Vector3.Distance(player.transform.position, target);

        float t = Mathf.Abs(step);

        // Whole segments are consumed while the remaining distance exceeds the distance to the
        // target. For example, a step of 5 with segments of 2 hops twice and moves 1 unit further.
        // Each hop makes the old target rotation the new prevRotation.
        while (t > dist)
        {
            t -= dist;

            point = target;

            target = NewTargetPoint(step > 0, true);

            nextLookPoint = GetPoint((nextIndex + lookDistance) % boundary.Count, 2);

            dist = Vector3.Distance(point, target);

            prevRotation = targetRotation;

            targetRotation = 
                Quaternion.LookRotation(nextLookPoint - point, (isUp ? 1 : -1) * Normal(nextIndex, 2));

            lastDist = dist;

        }

        player.transform.position = Vector3.MoveTowards(point, target, t);

        // The blend factor is the fraction of lastDist already covered. A zero lastDist gives NaN,
        // and that rotation is skipped.
        Quaternion q = Quaternion.Slerp(prevRotation, targetRotation, (lastDist - Vector3.Distance(player.transform.position, target)) / lastDist);

        if (!float.IsNaN(q.x + q.y + q.z + q.w))
            player.transform.rotation = q;
    }

    public Vector3 GetPoint(int index, int vertex)
    {
        return transform.TransformPoint(GetPointLocal(index, vertex));
    }

    Vector3 GetPointByDistance(int index, int vertex, float step)
    {
        Vector3 p1 = GetPoint(index, vertex);
        Vector3 p2 = GetPoint(index + 1, vertex);

        float dist = Vector3.Distance(GetPoint(index, vertex), p2);

        while (step > dist)
        {
            step -= dist;

            p1 = p2;

            p2 = GetPoint(index = index + 1, vertex);

            dist = Vector3.Distance(p1, p2);

            if (index >= boundary.Count)
            {
                index = 0;
            }
        }

        return Vector3.MoveTowards(p1, p2, step);
    }

    Vector3 GetPointLocal(int index, int vertex)
    {
        // Any index is wrapped into range here, whereas Normal returns zero for out-of-range
        // indices.
        while (index >= boundary.Count)
        {
            index -= boundary.Count;
        }

        while (index < 0)
        {
            index += boundary.Count;
        }

        return vertices[boundary[index].v[vertex]];
    }

    public Vector3 Normal(int index, int vertex)
    {
        if (index >= boundary.Count || index < 0)
            return Vector3.zero;

        return transform.TransformDirection(normals[boundary[index].v[vertex]]);
    }
}
