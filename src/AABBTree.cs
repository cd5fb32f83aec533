using UnityEngine;

/// <summary>
/// This class represents a 2D axis-aligned bounding box tree. The trees exist for the purposes of accelerating
/// intersection tests with a large number of nodes that don't move.
///
/// Currently the code doesn't include a tree construction algorithm so one needs to added before using an AABBTree 
/// in-game. Track tiles are currently built offline through a custom unity menu item.
/// </summary>
public class AABBTree : ScriptableObject
{
    #region Nested class
    [System.Serializable]
    class Node
    {
        public Vector2 m_center;
        public Vector2 m_extents;
        public Vector2 m_min;
        public Vector2 m_max;

        public int m_child0;
        public int m_child1;
        public int m_data;

        public bool Intersect(Vector2 center, float radiusSq)
        {
            float delta = 0.0f;

            float v = m_min.x - center.x;

            if (v > 0.0f)
                delta += v * v;
            else
            {
                v = center.x - m_max.x;
                if (v > 0.0f)
                    delta += v * v;
            }

            v = m_min.y - center.y;

            if (v > 0.0f)
                delta += v * v;
            else
            {
                v = center.y - m_max.y;
                if (v > 0.0f)
                    delta += v * v;
            }
            return delta <= radiusSq;
        }
    };
    #endregion

    #region Nested class
    [System.Serializable]
    public class Data
    {
        public int m_node;
        public int m_objectsBegin;
        public int m_objectsCount;
        public bool m_activeThisFrame;
        public bool m_activeLastFrame;
        public bool m_activated;
    };
    #endregion

    [SerializeField] private Node[] m_nodes;
    [SerializeField] private Data[] m_data;

    [SerializeField] private Vector2 m_origin;
    [SerializeField] private int m_maxNodeObjects;

    private Vector2 m_pos;
    private float m_radiusSq;

    #region Properties
    public int NumNodes
    {
        get { return m_nodes.Length; }
    }

    public int NumLeaves
    {
        get { return m_data.Length; }
    }

    public Data[] Leaves
    {
        get { return m_data; }
    }
    #endregion

    #region Static functions
    private static Bounds GetBounds(GameObject obj)
    {
        Bounds bounds = new Bounds(obj.transform.position, Vector3.zero);

        if (obj.collider != null)
            bounds = obj.collider.bounds;
        else if (obj.renderer != null)
            bounds = obj.renderer.bounds;

        return bounds;
    }

    private static Bounds GetBounds(GameObject[] objects, int begin, int end)
    {
        Bounds bounds = GetBounds(objects[begin]);

        for (int i = begin + 1; i < end; ++i)
        {
            Bounds b = GetBounds(objects[i]);
            bounds.Encapsulate(b);
        }

        return bounds;
    }
    #endregion

    #region Public functions

    // Call each frame to update which tree leaves (data) are active.
    public void IntersectCircle(Vector2 pos, float radius)
    {
        for (int i = 0; i < m_data.Length; ++i)
        {
            m_data[i].m_activeLastFrame = m_data[i].m_activeThisFrame;
            m_data[i].m_activeThisFrame = false;
        }

        m_pos = pos;
        m_radiusSq = radius * radius;

        IntersectNodeCircle(0);
    }

    // Reset all activation flag on every data (leaf).
    public void ResetActive()
    {
        for (int i = 0; i < m_data.Length; ++i)
        {
            m_data[i].m_activeLastFrame = false;
            m_data[i].m_activeThisFrame = false;
            m_data[i].m_activated = false;
        }
    }

    #endregion

    #region Private functions

    // Intersect a node of the tree. If this is a leaf node, mark the data as being visible. If not, 
    // recurse to it's children.
    private void IntersectNodeCircle(int index)
    {
        Node node = m_nodes[index];

        if (node.Intersect(m_pos, m_radiusSq))
        {
            if (node.m_data != -1)
            {
                m_data[node.m_data].m_activeThisFrame = true;
                return;
            }

            IntersectNodeCircle(node.m_child0);
            IntersectNodeCircle(node.m_child1);
        }
    }

    #endregion
}
