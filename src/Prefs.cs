using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Simple replacement for the c# resource recourse file.
/// 
/// This class is specifically designed to overcome the hassles of the built in UnityEngine.PlayerPrefs:
/// 1.  Can store any of the atomic types.  use standard access methods that take a key name.ie. int i = p.GetInt(key).
/// 2.  Has a Check value applied to the file so users cannot directly edit the file.  Trivially they can delete
///     the item which would result in the default values for those items being used.
/// 
/// Notes:
/// 1.  Don't worry about setting the values in this class to the defaults, or initialising the class with
///     defaults.  This class will explicity return the defaults for any unititialized or missing key/value pairs.
/// </summary>
public sealed class Prefs : IEnumerable<KeyValuePair<string, object>>
{
    const string k_salt = "SALT_PLACEHOLDER";

    string m_sFilename;

    Dictionary<string, object>  m_dict;

    bool  m_dirty;


    // autosave any changes enabled by default
    private bool  m_autoSave;

    /// <summary>
    /// Blocks the autosave option - ie disallows any auto saves.  
    /// </summary>
    public static bool     m_blockAutoSave = false;

    #region static methods

    // some utility funtions that are common to this file and also more useful in the more global scope
    static uint ComputeCheckValue(string key, object val)
    {
        // this should be more than enough for our purposes. secure enough as the key is deviceID
        string  s = key + val + ZalnoviaCore.DeviceIdentifier() + k_salt;

        // rather that md5 one we'll use FNV1a so that we don't use a crytographic library
        return FNV1aHash32(s);
    }

    /// <summary>
    /// Standard 32-bit FNV-1a: XOR each UTF-8 byte into the hash, then multiply by the FNV prime,
    /// wrapping at 2^32. For an empty string no byte is mixed in, so the offset basis is returned
    /// unchanged.
    /// </summary>
    public static uint FNV1aHash32(string s)
    {
        // Hashing UTF-8 bytes rather than chars means any non-ASCII key or value contributes every
        // byte of its encoding.
        byte[]  a = Encoding.UTF8.GetBytes(s);
        uint    h = 2166136261;
        for (int i = 0; i < a.Length; i++)
        {
            h = h ^ a[i];
            // The multiply wraps around silently because the project compiles unchecked by
            // default; under a checked context this line would throw OverflowException.
            h *= 0x01000193;
        }
        
        return h;
    }

    public static string BuildPath(string sPrefsName)
    {
        return Path.Combine(Application.persistentDataPath, sPrefsName + ".dat");
    }


    /// <summary>
    /// Only int, float and string get a code that Load accepts. Any other stored type is written
    /// with 'x', and that makes the whole file fail on the next Load.
    /// </summary>
    static char GetTypeCode (Type type)
    {
        if (type == typeof(int))
        {
            return 'i';
        }
        if (type == typeof(float))
        {
            return 'f';
        }
        if (type == typeof(string))
        {
            return 's';
        }
        return 'x';
    }
    #endregion

    #region public interface

    public Prefs(string sPrefsName, bool bSaveEverySet = true)
    {
        // This builds the same path as BuildPath, so the two must be kept in step if the file
        // location changes.
        m_sFilename = Path.Combine(Application.persistentDataPath, sPrefsName + ".dat");
        m_dirty = false;
        m_autoSave = bSaveEverySet;

       m_dict = new Dictionary<string, object>();

        Load();
    }

    public bool Dirty
    {
        get { return m_dirty; }
    }

    public DateTime LastWriteAccessUTC
    {
        get
        {
            // If the file has not been written yet, File.GetLastWriteTime reports a fixed early
            // date instead of throwing.
            return File.GetLastWriteTime(m_sFilename).ToUniversalTime();
        }
    }

    public void Copy (Prefs other)
    {
        // The other instance's entries are copied into a new dictionary, so later changes to
        // either instance do not show in the other.
        this.m_dict = other.ToDictionary(x => x.Key, x => x.Value);
        m_dirty = true;
        if (m_autoSave)
        {
            Save();
        }
    }

    #region accessors
    public int GetInt(string key, int def = 0)
    {
        return GetValue<int>(key, def);
    }

    public float GetFloat(string key, float def = 0)
    {
        return GetValue<float>(key, def);
    }

    public string GetString(string key, string def = "")
    {
        return GetValue<string>(key, def);
    }

    public void SetInt(string key, int val)
    {
        SetValue<int>(key, val);
    }

    public void SetFloat(string key, float val)
    {
        SetValue<float>(key, val);
    }
        
    public void SetString(string key, string val)
    {
        SetValue<string>(key, val);
    }

    public bool HasKey (string key)
    {
        return m_dict.ContainsKey(key);
    }

    public void DeleteKey (string key)
    {
        // This does not save even with autosave on; the removal only reaches disk at the next
        // Save.
        m_dict.Remove(key);
        m_dirty = true;
    }
    #endregion

    public void Save(bool force = false)
    {
        // The static block applies to every instance and to every call without force, including
        // explicit ones.
        if (m_blockAutoSave && !force)
        {
            return;
        }
        // The file is truncated and rewritten whole. A crash partway through leaves a file that
        // Load rejects, and then all values fall back to defaults.
        using (StreamWriter  sw = new StreamWriter (m_sFilename))
        {
            // The first line is the entry count. Load reads exactly that many lines after it, and
            // rejects a negative count.
            sw.WriteLine(m_dict.Count);
            foreach (var pair in m_dict)
            {
                // The check value covers key, value text and device id. A file copied to another
                // device, or edited by hand, fails the check.
                uint checksum = ComputeCheckValue (pair.Key, pair.Value);
                // Line format is key=CHECK,tvalue, with an 8-digit upper-case hex check. Example:
                // level=0001A2B3,i12. Values are written with the current culture, so a float
                // written as "1,5" will not parse under a culture that expects "1.5".
                sw.WriteLine ("{0}={1:X8},{2}{3}", pair.Key, checksum, GetTypeCode (pair.Value.GetType()), pair.Value);
            }

            sw.Close ();
        }

        m_dirty = false;
    }

    public void Load()
    {
        try 
        {
            using (StreamReader  sr = File.OpenText (m_sFilename))
            {
                string  line = sr.ReadLine ();
                int     count = int.Parse (line);

                if (count < 0)
                {
                    throw new Exception ("Invalid count");
                }

                m_dict.Clear();
                for (int i = 0; i < count; i++)
                {
                    line = sr.ReadLine ();

                    // deal with a potential exception during the parsing process.
                    int brk = line.IndexOf ('=');
                    // A key must be non-empty. It is cut at the first '=', so a key containing '='
                    // cannot be stored.
                    if (brk <= 0)
                    {
                        throw new Exception ("Invalid pair format");
                    }

                    int brk2 = line.IndexOf (',', brk+1);
                    // The comma must sit exactly 9 characters after '=' (8 hex digits between
                    // them), and at least the type char must follow it.
                    if (brk2 <= 0 || brk2 != brk + 9 || brk2 == line.Length - 1)
                    {
                        throw new Exception ("Invalid pair format");
                    }
                    string  key = line.Substring (0, brk);
                    string  check = line.Substring (brk+1, 8);
                    // Everything after the type char is the value, so strings may contain '=' or
                    // ','. A value holding a newline breaks the line count.
                    string  value = line.Substring (brk2+2);
                    char    type = line [brk2+1];

                    uint checkval = Convert.ToUInt32 (check, 16);
                    // The check is computed on the raw value text, which matches the text Save
                    // hashed through object formatting.
                    if (ComputeCheckValue (key, value) != checkval)
                    {
                        throw new Exception ("Check value error");
                    }

                    // This could be simplified to use object, but for the moment the exceptions stand out.
                    switch (type)
                    {
                    case 'i':
                        m_dict.Add (key, int.Parse(value));
                        break;
                    case 'f':
                        m_dict.Add(key, float.Parse(value));
                        break;
                    case 's':
                        m_dict.Add(key, value);
                        break;
                    default:
                        throw new Exception("Invalid type code");
                    }
                }

                sr.Close ();
                ZalnoviaCore.Log("Prefs: successfully loaded prefs database '" + Path.GetFileName (m_sFilename) + "' with " + m_dict.Count + " entries.");
            }
        }
        catch (Exception e)
        {
            // Any error, including a missing file on first run, discards every entry. Values read
            // before the bad line are cleared too, so callers get defaults.
            ZalnoviaCore.Log("Prefs: '" + Path.GetFileName (m_sFilename) + "' parse error! " + e.Message);
            m_dict.Clear();
        }
            
        m_dirty = false;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder(m_dict.Count * 32);

        sb.Append(m_dict.Count);
        sb.AppendLine();
        foreach (var pair in m_dict)
        {
            uint checksum = ComputeCheckValue (pair.Key, pair.Value);
            // This matches the Save line format, with the hex padded to 8 digits.
            sb.AppendFormat ("{0}={1},{2}{3}", pair.Key, checksum.ToString("X").PadLeft(8, '0'), GetTypeCode (pair.Value.GetType()), pair.Value);
            sb.AppendLine();
        }

        return sb.ToString ();
    }
    #region IEnumerable<KeyValuePair<string, object>>

    public int Count
    {
        get { return m_dict.Count; }
    }

    public void Clear ()
    {
        m_dict.Clear ();
        // Clear skips the autosave check and always calls Save, although m_blockAutoSave can still
        // stop that call.
        Save();
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator ()
    {
        return m_dict.GetEnumerator ();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
    {
        return this.GetEnumerator();
    }
    #endregion

    #region Private methods

    void SetValue<T> (string key, T val)
    {
        if (m_dict.ContainsKey (key))
        {
            m_dict[key] = val;
        }
        else
        {
            m_dict.Add (key, val);
        }

        m_dirty = true;
        if (m_autoSave)
        {
            Save();
        }
    }

    T GetValue<T> (string key, T def)
    {
        if (m_dict.ContainsKey(key))
        {
            // The cast throws InvalidCastException if the key holds a different type, e.g.
            // GetFloat on an int entry.
            return (T) m_dict[key];
        }

        return def;
    }

    #endregion

    #endregion
}
