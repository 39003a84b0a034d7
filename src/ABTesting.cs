/*
 * Puts the player into one weighted random test group, the first time the group is asked for. It
 * stores that group in PlayerPrefs so later launches reuse it. On Awake it reports the group and
 * the version string through the plugin tracker.
 */
using System;
using UnityEngine;
public class ABTesting : MonoBehaviour
{

    public int ngroups;
    /// <summary>
    /// Holds one relative weight per group, while ngroups sets how many groups the pick loop looks
    /// at.
    /// </summary>
    public int[] repartitions;

    int group_ = -1;
    public int group
    {
        get
        {
            // -1 stands for "not yet assigned", so a stored group 0 is kept like any other.
            if(group_ == -1)
            {
                group_ = PlayerPrefs.GetInt("abtesting_group", -1);
                if(group_ == -1)
                {
                    // Weighted pick with repartitions {1, 3}: t is 4 and k falls in 0..3. k = 0
                    // gives group 0. k = 2 becomes 1 after the first weight is taken off and gives
                    // group 1, so group 1 comes up three times in four.
                    int t = 0;
                    foreach(var r in repartitions)
                    {
                        t += r;
                    }
                    int k = UnityEngine.Random.Range(0, t);
                    for(int i = 0; i < ngroups; ++i)
                    {
                        if(k < repartitions[i])
                        {
                            group_ = i;
                            break;
                        }
                        else
                        {
                            k -= repartitions[i];
                        }
                    }
                    // Saving at once keeps the group the same across launches.
                    PlayerPrefs.SetInt("abtesting_group", group_);
                    PlayerPrefs.Save();
                }
            }
            return group_;
        }
    }

    public string version;
    void Awake()
    {
        PluginScript.Instance.track("ABTesting/group" + group + "/version" + version);
    }
}
