/*
 * Tiles one object horizontally to fill a scroll length and shows only the tiles near the visible
 * window. Start records the original's position, SetLength builds clones one RepeatBounds width
 * apart and sizes the scroll area, and ToggleVisibleElements needs SetLength to have run first
 * because it walks the list SetLength builds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RepeatingContainer : MonoBehaviour {
    public int TimesToRepeat;
    public GameObject ObjectToRepeat;
    public BoxCollider RepeatBounds;
    public tk2dUIScrollableArea ScrollArea;
    
    protected int m_currentRepeatIndex;
    protected Vector3 m_startingPos;
    protected List<GameObject> m_repeatedObjects;

    public void Start()
    {
        m_currentRepeatIndex = 0;
        m_startingPos = ObjectToRepeat.transform.localPosition;
    }

    public void SetLength(float length)
    {

        m_repeatedObjects = new List<GameObject>();
        // One clone sits one width left of the original, so the list order is left clone,
        // original, then the right clones.
        GameObject preceedingObj = Util.InstantiateOnParent(ObjectToRepeat, ObjectToRepeat.transform.parent);
        preceedingObj.transform.localPosition = new Vector3(m_startingPos.x - RepeatBounds.size.x, m_startingPos.y, m_startingPos.z);
        m_repeatedObjects.Add(preceedingObj);
        m_repeatedObjects.Add(ObjectToRepeat);

        // Example: length 1000 and width 300 give ceil(3.33) = 4, so clones at +300, +600 and +900
        // join the original and the one at −300, and ContentLength becomes 1220.
        TimesToRepeat = (int)System.Math.Ceiling(length / RepeatBounds.size.x);

        for (int i = 1; i < TimesToRepeat; i++)
        {
            GameObject prototype = Util.InstantiateOnParent(ObjectToRepeat, ObjectToRepeat.transform.parent);
            prototype.transform.localPosition = new Vector3(m_startingPos.x + (i * RepeatBounds.size.x), m_startingPos.y, m_startingPos.z);

            m_repeatedObjects.Add(prototype);
        }

        ScrollArea.ContentLength = (TimesToRepeat * RepeatBounds.size.x) + 20;
    }

    public void ToggleVisibleElements(float amountScrolled, float screenWidth)
    {
        int SCROLL_BUFFER = 5;
        float xDistanceCheck = RepeatBounds.size.x;
        
        for (int i = 0; i < m_repeatedObjects.Count(); i++)
        {
            GameObject currentObject = m_repeatedObjects[i];
            // Tile i hides once the scroll passes i widths plus 5, or when the window's right edge
            // plus 5 is still short of tile i−1's start.
            if (amountScrolled > i * xDistanceCheck + SCROLL_BUFFER || amountScrolled + SCROLL_BUFFER + screenWidth < (i - 1) * xDistanceCheck)
            {
                if (currentObject.activeSelf)
                {
                    currentObject.SetActive(false);
                }
            }
            else if (!currentObject.activeSelf)
            {
                currentObject.SetActive(true);
            }
        }
    }
}
