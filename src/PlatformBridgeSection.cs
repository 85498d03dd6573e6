/*
 * Lays out a three-piece platform for a given length along local x and rebuilds its edge collider
 * to match. With a length of 10 and an offset of 0.15, the start piece sits at 0.15, the end piece
 * at 9.85 and the middle at 0.15, scaled to 9.7. The collider drops 100 units down at both ends,
 * running down, up, across and down.
 */
using UnityEngine;

public class PlatformBridgeSection : MonoBehaviour
    {
        public GameObject m_start;
        public GameObject m_middle;
        public GameObject m_end;

        public float m_length = 10.0f;
        public float m_offset = 0.15f;

        public void SetLength(float length)
        {
            m_length = length;

            if (m_start)
            {
                m_start.transform.localPosition = new Vector3(m_offset, 0, 0);
            }

            if (m_end)
            {
                m_end.transform.localPosition = new Vector3(m_length - m_offset, 0, 0);
            }

            if (m_middle)
            {
                m_middle.transform.localPosition = new Vector3(m_offset, 0, 0);
                m_middle.transform.localScale = new Vector3(m_length - (m_offset * 2.0f), 1, 1);
            }
            EdgeCollider2D edgeCollider = GetComponent<EdgeCollider2D>();
            if(edgeCollider)
            {
                Vector2[] points = new Vector2[4];
                points[0] = new Vector2(0, -100);
                points[1] = new Vector2(0, 0);
                points[2] = new Vector2(m_length, 0);
                points[3] = new Vector2(m_length, -100);
                edgeCollider.points = points;
            }
        }
    }
