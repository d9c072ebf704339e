/*
 * Stores byte records as files named by key in one folder, which the constructor creates. SetDBCtr
 * reads, overwrites or deletes the record for a key at once. A read passes its result to the
 * callback before returning, with ByteData left null when the key has no file.
 */
using System;
using System.IO;

public enum DBCtrlType
{
    Type_Get,
    Type_Updata,
    Type_Del
}

public class DBData
{
    public byte[] ByteData = null;
}

/// <summary>
/// Keeps byte records by key, one file per key in its folder. Every call completes at once.
/// </summary>
public class DBManager
{
    string folder;

    public DBManager(string folder)
    {
        this.folder = folder;
        Directory.CreateDirectory(folder);
    }

    public void SetDBCtr(DBCtrlType type, string key, byte[] data = null, Action<DBData> callback = null, object param = null, bool bAsync = false)
    {
        string path = Path.Combine(folder, key);
        switch (type)
        {
            case DBCtrlType.Type_Get:
                DBData record = new DBData();
                if (File.Exists(path))
                {
                    record.ByteData = File.ReadAllBytes(path);
                }
                // A Get needs a callback, because the record is handed over only through it.
                callback(record);
                break;
            case DBCtrlType.Type_Updata:
                File.WriteAllBytes(path, data);
                break;
            case DBCtrlType.Type_Del:
                File.Delete(path);
                break;
        }
    }
}
