/*
 * Loads the localized player-name table into m_na. init builds a path with a locale prefix, tries
 * raw asset bundle bytes first, and falls back to a plain text load under mb/ when that gives no
 * table.
 */
using UnityEngine;

static public class mb_autoname_sp
{
    static string k_autoname_local = string.Empty;
    /// <summary>
    /// Sets the locale to en the first time, so player_name becomes en/player_name. The locale
    /// stays set after that.
    /// </summary>
    static private string getpath(string s)
    {
        string path = s;
        if (string.IsNullOrEmpty(mb_autoname_sp.k_autoname_local))
        {
            mb_autoname_sp.k_autoname_local = "en";
        }

        if (string.IsNullOrEmpty(mb_autoname_sp.k_autoname_local))
        {
            return s;
        }

        path = mb_autoname_sp.k_autoname_local + "/" + s;
        return path;
    }
    static public Waste.Excel.Table getstr_noencrypt(string mb_name)
    {
        Waste.Excel.Table table = new Waste.Excel.Table();
        string path = "mb/" + mb_name;

        if (!table.LoadText(path))
        {
            return null;
        }
        return table;
    }
    static public Waste.Excel.Table getstr_encrypt(string uri)
    {
        Waste.Excel.Table table = null;
        Waste.RawData file;
        file = Waste.AssetBundleManager.ABLoadRaw(uri, ".txt");
        int datasize = file.byteCount;
        if (datasize > 0 && file.data != null)
        {
            unsafe
            {
                // The array is pinned only inside this block, so LoadBytes must finish with the
                // pointer before the block ends.
                fixed (byte* ptr = file.data)
                {
                    table = new Waste.Excel.Table();
                    table.LoadBytes(ptr, datasize);
                }
            }
        }
        // Disposed whether or not a table was built.
        file.Dispose();
        return table;
    }
    static public Waste.Excel.Table m_na = null;
    static public void init()
    {
        string path = getpath("player_name");
        Waste.Excel.Table table = getstr_encrypt(path);
        if (table == null)
        {
            table = getstr_noencrypt(path);
        }
        m_na = table;
    }
}
