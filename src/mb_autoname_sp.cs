using UnityEngine;

static public class mb_autoname_sp
{
    static string k_autoname_local = string.Empty;
    static private string getpath(string s)
    {
        string k_autoname = s;
        if (string.IsNullOrEmpty(mb_autoname_sp.k_autoname_local))
        {
            mb_autoname_sp.k_autoname_local = "en";
        }

        if (string.IsNullOrEmpty(mb_autoname_sp.k_autoname_local))
        {
            return s;
        }

        k_autoname = mb_autoname_sp.k_autoname_local + "/" + s;
        return k_autoname;
    }
    static public Waste.Excel.Table getstr_noencrypt(string mb_name)
    {
        Waste.Excel.Table mTable = new Waste.Excel.Table();
        string path = "mb/" + mb_name;

        if (!mTable.LoadText(path))
        {
            return null;
        }
        return mTable;
    }
    static public Waste.Excel.Table getstr_encrypt(string uri)
    {
        Waste.Excel.Table m_new = null;
        Waste.RawData file;
        file = Waste.AssetBundleManager.ABLoadRaw(uri, ".txt");
        int datasize = file.byteCount;
        if (datasize > 0 && file.data != null)
        {
            unsafe
            {
                fixed (byte* ptr = file.data)
                {
                    m_new = new Waste.Excel.Table();
                    m_new.LoadBytes(ptr, datasize);
                }
            }
        }
        file.Dispose();
        return m_new;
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
