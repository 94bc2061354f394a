using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of instances of one prefab.
/// </summary>
public class RecycleStack
{
    Stack<GameObject> stack = new Stack<GameObject>();

    /// <summary>
    /// Reuses a returned object, or instantiates the prefab when none is left.
    /// </summary>
    public GameObject RetrieveOrCreate(GameObject a_prefab, bool a_activate)
    {
        GameObject recycled = null;
        while (recycled == null && stack.Count > 0)
        {
            recycled = stack.Pop();
        }

        if (recycled == null)
        {
            recycled = Object.Instantiate(a_prefab);
        }

        recycled.SetActive(a_activate);
        return recycled;
    }

    public void Return(GameObject a_object)
    {
        a_object.SetActive(false);
        a_object.transform.SetParent(null);
        stack.Push(a_object);
    }
}
