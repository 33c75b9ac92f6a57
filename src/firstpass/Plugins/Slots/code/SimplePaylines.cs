/*
 * Switches a list of line GameObjects on or off, all together or one at a time by index, skipping
 * null entries and a null list.
 */
using UnityEngine;
using System.Collections.Generic;





public class SimplePaylines : MonoBehaviour 
{
   public  List<GameObject> Lines;
    
    void Start() 
    {
        
    }

    public void ShowAllLines(bool value)
    {
        if (Lines == null)
        {
            return;
        }

        foreach (GameObject line in Lines)
        {
            if (line == null)
                continue;
            line.SetActive(value);

        }
    }

    public void HideAllLines()
    {
        ShowAllLines(false);
    }

    public void ShowLine(int index)
    {
        if (Lines == null)
        {
            return;
        }
        // An index outside the list does nothing instead of throwing, so with three lines
        // ShowLine(3) or ShowLine(-1) has no effect.
        if (index >= Lines.Count || index < 0)
            return;

        if (Lines[index] == null)
            return;

        Lines[index].SetActive(true);
    }
}
