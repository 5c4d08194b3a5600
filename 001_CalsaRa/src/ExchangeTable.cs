/*
 * Stores values of any type under keys of any type in one untyped Hashtable. A duplicate add or a
 * missing key is logged instead of throwing. Reads come back as object or are cast into an out
 * variable.
 */
using System.Collections;
using JalbeVio;

//==================================================
public sealed class ExchangeTable : XKObject
{
    private readonly Hashtable m_Table = new Hashtable();
    
    //-----------
    public ExchangeTable()
    {}
    
    //-----------
    public void AddValue<K,V>(K key, V value)
    {
        if (m_Table.ContainsKey(key)){
            // The existing value is kept. Use SetValue to overwrite it.
            XKLog.Log("Error", string.Format("Key already exist : {0}", key.ToString()));
        }else{
            this.SetValue<K,V>(key, value);
        }
    }

    //-----------
    public void SetValue<K,V>(K key, V value)
    {
        m_Table[key] = value;
    }
    
    //-----------
    public object GetValue<K>(K key)
    {
        if (m_Table.ContainsKey(key)){
            return m_Table[key];
        }
        
        XKLog.Log("Error", string.Format("Key not found : {0}", key.ToString()));
        
        return null;
    }

    //-----------
    public void GetValue<K,V>(K key, out V value)
    {
        object found = GetValue<K>(key);
        // A missing key and a stored null both give default(V). A stored value of another type
        // makes the cast throw InvalidCastException.
        value = (found == null) ? default(V) : (V)found;
    }
}
