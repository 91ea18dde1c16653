/*
 * Shows one-time hints one at a time and keeps which were dismissed across runs. Awake reloads
 * each done flag and hides every view. MakeHint shows a hint not yet done. Done stores it and, if
 * it was the one showing, shows the next later hint not done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hints of the Manager scene, ids 1..7 at index id-1. A hint done is kept in PlayerPrefs under
/// Key + id; lastindex, the highest id done, under Key + "lastindex".
/// </summary>
public class HintSystem : MonoBehaviour
{
    public static HintSystem instance;
    public string Key = "Hint";
    public List<Hint> hints = new List<Hint>();
    public Hint Selected = new Hint();
    public int lastindex;

    [Serializable]
    public class Hint
    {
        public int id;
        public bool done;
        public GameObject view;
    }

    void Awake()
    {
        instance = this;
        lastindex = PlayerPrefs.GetInt(Key + "lastindex", 0);
        foreach (Hint hint in hints)
        {
            Check(hint.id);
            hint.view.SetActive(false);
        }
    }

    public bool Check(int id)
    {
        // An id outside 1..hints.Count throws.
        Hint hint = hints[id - 1];
        hint.done = PlayerPrefs.GetInt(Key + id, 0) == 1;
        return hint.done;
    }

    public void MakeHint(int id)
    {
        if (Check(id)) return;
        Selected.view?.SetActive(false);
        Selected = hints[id - 1];
        Selected.view.SetActive(true);
    }

    public void Done(int id)
    {
        Hint hint = hints[id - 1];
        hint.done = true;
        PlayerPrefs.SetInt(Key + id, 1);
        // lastindex only grows: Done(5) then Done(3) leaves it 5.
        if (id > lastindex)
        {
            lastindex = id;
            PlayerPrefs.SetInt(Key + "lastindex", id);
        }
        hint.view.SetActive(false);
        if (Selected != hint) return;
        Selected = new Hint();
        // With 2 showing, 3 done and 4 not, Done(2) shows 4; with none left, Selected stays an
        // empty Hint.
        foreach (Hint next in hints)
        {
            if (next.id > id && !Check(next.id))
            {
                MakeHint(next.id);
                return;
            }
        }
    }
}
