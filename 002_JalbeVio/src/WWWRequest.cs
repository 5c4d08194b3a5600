/*
 * Typed view over a request hashtable keyed "Ref", "Url", "Data" and "Attempt". The getters fall
 * back to an empty string, a new empty Hashtable or 0 when a key is missing. Attempt is the only
 * settable value, and RequestManager increments it after each failed post.
 */
using System.Collections;
using UnityEngine;

namespace JalbeVio
{
    //-------------------------------------------------------------------------

    public class WWWRequest : XKHashtable
    {
        public WWWRequest(Hashtable wwwRequest) : base(wwwRequest)
        {
        }

        public string Reference { get { return GetValue<string>("Ref", ""); } }
        public string Url { get { return GetValue<string>("Url", ""); } }
        public Hashtable Data { get { return GetValue<Hashtable>("Data", new Hashtable()); } }

        public int Attempt 
        {
            get { return GetValue<int>("Attempt", 0); }
            set { SetValue("Attempt", value); }
        }
    }

    //-------------------------------------------------------------------------
}
