/*
 * Logs diagnostic breakdowns of loaded Unity objects when the developer presses a key. Update
 * watches for T and O. T lists every texture with its size and power-of-two and square flags, as
 * comma-separated lines. O counts objects of six types by name and logs one tally per type. All
 * output goes through ConsoleLog.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DebugMetrics : MonoBehaviour
{
    /// <summary>
    /// Running tally for one name within a single PrintSpecificBreakdown call.
    /// </summary>
    private class Metric
    {
        string m_sName;
        public string Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        int m_nCount;
        public int Count
        {
            get { return m_nCount; }
            set { m_nCount = value; }
        }

        public Metric() { }
    }

    void Awake()
    {


    }

    void Start()
    {

    }

    /// <summary>
    /// The two keys are checked separately, so both reports can run in the same frame.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
            PrintTextureBreakdown();
        }

        if (Input.GetKeyDown(KeyCode.O))
        {
            PrintObjectBreakdown();
        }
    }

    private void PrintTextureBreakdown()
    {

        // FindObjectsOfTypeAll also returns loaded assets and inactive objects, not only those in
        // the open scene.
        Texture[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture)) as Texture[];

        ConsoleLog("----" + textures.Length + "UnityEngine.Texture ----");
        string sOutput = "Name,Width,Height,Non-Powers Of 2?,Non-Square?";
        ConsoleLog(sOutput);
        foreach (Texture texture in textures)
        {
            // Any positive power-of-two size counts, including 2048 and above.
            bool widthPowerOf2 = (texture.width > 0 && (texture.width & (texture.width - 1)) == 0);
            bool heightPowerOf2 = (texture.height > 0 && (texture.height & (texture.height - 1)) == 0);
            // This holds true when both sides are in the list, and the column then prints "N". For
            // example, 512x256 gives "N" here and, since the sides differ, "Y" for the square
            // column.
            bool nonPowerOf2 = (widthPowerOf2 && heightPowerOf2);

            bool nonSquare = (texture.width == texture.height);

            sOutput = texture.name + "," + texture.width + "," + texture.height + "," + (nonPowerOf2 ? "N" : "Y") + "," + (nonSquare ? "N" : "Y");
            ConsoleLog(sOutput);
        }		
    }

    private void PrintObjectBreakdown()
    {
        ConsoleLog("REMOVE ALL UNUSED ANIMATORS!");
        PrintSpecificBreakdown(typeof(Animator));
        PrintSpecificBreakdown(typeof(Animation));
        PrintSpecificBreakdown(typeof(Transform));
        PrintSpecificBreakdown(typeof(GameObject));
        PrintSpecificBreakdown(typeof(MonoBehaviour));
        PrintSpecificBreakdown(typeof(ParticleSystem));
    }

    private void PrintSpecificBreakdown(Type type)
    {
        UnityEngine.Object[] objects = Resources.FindObjectsOfTypeAll(type);
        List<Metric> metrics = new List<Metric>();
        ConsoleLog("---- " + objects.Length + " x " + type.ToString() + "---- ");
        for (int i = 0; i < objects.Length; i++)
        {
            int metricIndex = -1;
            string sName = objects[i].name;

            //Strip the (Clone) suffix
            if (sName.Contains("(Clone)"))
            {
                int cloneIndex = sName.IndexOf("(Clone)");
                sName = sName.Substring(0, cloneIndex);
            }

            // Linear search of the tallies; a new name gets its own entry with count 1.
            for (int j = 0; j < metrics.Count; j++)
            {
                if (metrics[j].Name == sName)
                {
                    metricIndex = j;
                    break;
                }
            }

            if (metricIndex != -1)
            {
                metrics[metricIndex].Count++;
            }
            else
            {
                Metric newMetric = new Metric();
                newMetric.Name = sName;
                newMetric.Count = 1;
                metrics.Add(newMetric);
            }
        }

        // Sorts in ascending order of count, so the most common names are logged last.
        metrics.Sort((Metric m1, Metric m2) =>
        {
            return m1.Count.CompareTo(m2.Count);
        });

        for (int i = 0; i < metrics.Count; i++)
        {
            ConsoleLog(metrics[i].Count + ": " + metrics[i].Name);
        }
    }

    /// <summary>
    /// Every log line passes through here.
    /// </summary>
    private void ConsoleLog(String sOutput)
    {
        ZalnoviaCore.Log(sOutput);
    }
}
