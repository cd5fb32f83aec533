using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public sealed class Prefs : IEnumerable<KeyValuePair<string, object>>
{

    #region Fields

    // data
    private const string k_salt = "SALT_PLACEHOLDER";
    private static Prefs ms_instance;
    private Dictionary<string, object> m_dict;

    // cache the platform file location
    private readonly string k_filename = Path.Combine(Application.persistentDataPath, "user.dat");

    #endregion

    #region Constructor

    // private, so singleton
    private Prefs()
    {
        m_dict = new Dictionary<string, object>();
        Load();
    }

    #endregion

    #region IEnumerable interface

    // required because of implicit inheritance, basically this needs to be
    // here so that we can inherit the _generic_ IEnumerable<T> interface
    // (closely related - provides standard GetEnumerator())
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

    #endregion

    #region Static methods

    // singleton accessor, also ensures only created on demand
    public static Prefs Get
    {
        get
        {
            if (ms_instance == null)
            {
                ms_instance = new Prefs();
            }
            return ms_instance;
        }
    }

    // generates a integrity check value for a (key,val)-tuple
    private static uint ComputeCheckValue(string key, object val)
    {
        string str = key + val + ZalnoviaCore.DeviceIdentifier() + k_salt;
        return FNV1aHash32(str);
    }

    // hash a string using FNV-1a
    private static uint FNV1aHash32(string s)
    {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
        uint hash = 2166136261;
        for (int i = 0; i < bytes.Length; i++)
        {
            hash = hash ^ (byte)bytes[i];
            hash *= 16777619;
        }
        return hash;
    }

    // give a system type a character code
    private static char GetTypeCode(Type type)
    {
        if (type == typeof(int)) return 'i';
        if (type == typeof(float)) return 'f';
        if (type == typeof(string)) return 's';
        return 'x';
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Gets the int value referenced by the key.
    /// </summary>
    /// <param name="key"> The string reference key </param>
    /// <param name="def"> The default value if the key was not found.
    /// <returns> Returns the value associated to input key. </returns>
    public int GetInt(string key, int def = 0) { return GetValue(key, def); }

    /// <summary>
    /// Gets the float value referenced by the key.
    /// </summary>
    /// <param name="key"> The string reference key </param>
    /// <param name="def"> The default value if the key was not found.
    /// <returns> Returns the value associated to input key. </returns>
    public float GetFloat(string key, float def = 0.0f) { return GetValue(key, def); }

    /// <summary>
    /// Gets the string value referenced by the key.
    /// </summary>
    /// <param name="key"> The string reference key </param>
    /// <param name="def"> The default value if the key was not found.
    /// <returns> Returns the value associated to input key. </returns>
    public string GetString(string key, string def = "") { return GetValue(key, def); }

    /// <summary>
    /// Sets the int value referenced by the key.
    /// </summary>
    /// <param name="key"> The string reference key </param>
    /// <param name="val"> The value to associate to input key.
    public void SetInt(string key, int val) { SetValue(key, val); }

    /// <summary>
    /// Sets the float value referenced by the key.
    /// </summary>
    /// <param name="key"> The string reference key </param>
    /// <param name="val"> The value to associate to input key.
    public void SetFloat(string key, float val) { SetValue(key, val); }

    /// <summary>
    /// Sets the string value referenced by the key.
    /// </summary>
    /// <param name="key"> The string reference key </param>
    /// <param name="val"> The value to associate to input key.
    public void SetString(string key, string val) { SetValue(key, val); }

    /// <summary>
    /// Saves the stored data to disk as UTF8 encoded text.
    /// </summary>
    public void Save()
    {
        ZalnoviaSystem.FileWriteAllText(k_filename, ToString());
    }

    /// <summary>
    /// Loads and caches the stored data from disk as UTF8 encoded text.
    /// </summary>
    public void Load()
    {
        try
        {
            using (StreamReader sr = new StreamReader(ZalnoviaSystem.FileOpenStreamRead(k_filename)))
            {
                string line;

                line = sr.ReadLine();
                int count = int.Parse(line);
                if (count < 0) throw new Exception("Invalid count");

                m_dict.Clear();
                for (int i = 0; i < count; i++)
                {
                    line = sr.ReadLine();
                    int eq = line.IndexOf('=');
                    if (eq <= 0) throw new Exception("Invalid pair format");
                    int comma = line.IndexOf(',', eq + 1);
                    if ((comma != eq + 9) || (comma == line.Length - 1)) throw new Exception("Invalid pair format");
                    string key = line.Substring(0, eq);
                    string checksum = line.Substring(eq + 1, 8);
                    char typecode = line[comma + 1];
                    string value = line.Substring(comma + 2);
                    uint cc = Convert.ToUInt32(checksum, 16);
                    if (ComputeCheckValue(key, value) != cc) throw new Exception("Check value error");
                    switch (typecode)
                    {
                        case 'i': m_dict.Add(key, int.Parse(value)); break;
                        case 'f': m_dict.Add(key, float.Parse(value)); break;
                        case 's': m_dict.Add(key, value); break;
                        default:
                            throw new Exception("Invalid type code");
                    }
                }
                sr.Close();
            }
        }
        catch (Exception e)
        {
            ZalnoviaCore.Log("Prefs: parse error! " + e.Message);
            m_dict.Clear();
        }
    }

    // returns the contents of this instance as a serialised delimited string.
    // format is:
    //   line 0:         # of pairs
    //   lines 1 - N:    pairs of the form key=checkvalue,typecode value
    // yes, I know this is wasteful. suggest a less wasteful solution if you like.
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder(m_dict.Count * 32);
        sb.Append(m_dict.Count);
        sb.AppendLine();
        foreach (KeyValuePair<string, object> kvp in m_dict)
        {
            uint cc = ComputeCheckValue(kvp.Key, kvp.Value);
            sb.AppendFormat("{0}={1},{2}{3}", kvp.Key, cc.ToString("X").PadLeft(8, '0'), GetTypeCode(kvp.Value.GetType()), kvp.Value);
            sb.AppendLine();
        }
        return sb.ToString();
    }

    // clear the cache - doesn't clear the file
    public void Clear() { m_dict.Clear(); }

    #endregion

    #region IEnumerable<T> interface

    // basic implementation, returns the dictionary's enumerator.
    // allows foreach (KeyValuePair<string, object> kvp in Prefs.Get) ...
    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return m_dict.GetEnumerator(); }

    #endregion

    #region Properties

    /// <summary>
    /// The number of stored (key, value) tuples.
    /// </summary>
    public int Count { get { return m_dict.Count; } }

    #endregion

    #region Helper methods

    // generic helper behind the typed public API methods,
    // which stay non-generic to preserve overload resolution.
    private void SetValue<T>(string key, T val)
    {
        if (m_dict.ContainsKey(key))
        {
            m_dict[key] = val;
            return;
        }
        m_dict.Add(key, val);
    }

    // same as above
    private T GetValue<T>(string key, T def)
    {
        if (m_dict.ContainsKey(key))
        {
            return (T)m_dict[key];
        }
        return def;
    }

    #endregion
}
