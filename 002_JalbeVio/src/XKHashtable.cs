/*
 * A Hashtable that records whether its contents changed and passes each change up to the tables
 * holding it. The copy constructor turns nested Hashtables into child XKHashtables linked back to
 * their holder. It turns other collections into ArrayLists, converted the same way. SetValue marks
 * the table and asks each parent to find the child among its values. A parent that finds it takes
 * the same state and commits the child, and a parent that no longer holds it is unlinked.
 */
namespace JalbeVio {
	using System.Collections;
	using System.Collections.Generic;
	using System;
	
	public class XKHashtable : Hashtable {
		
		public enum EState {
			Updated,
			Dirty,
			Clean
		}
		
		public XKHashtable() : base() {
			m_State = EState.Clean;
			m_DefaultModifiedState = EState.Dirty;
		}
		
		public XKHashtable( Hashtable table ) : this() {
			
			if( table != null ) {
				
				foreach( DictionaryEntry entry in table ) {
					// Filled through the indexer rather than SetValue, so a freshly copied table
					// and its children start Clean.
					this[ entry.Key ] = CheckEntry( entry );
				}
				
			}
			
		}
		
		public void SetValue( object key, object value ) {
			SetValue( key, value, m_DefaultModifiedState );
		}
		
		public void SetValue( object key, object value, EState modifiedState ) {
			
			this[key] = value;
			OnDatasModified( key, value, modifiedState );
		}
		
		public T GetValue<T>( object key, T defaultValue ) {
			
			if( key == null ) {
				XKLog.Log( "Error", "XKHashtable.GetValue<T> has invalid null key" );
				return defaultValue;
			}
			else if( ContainsKey( key ) ) {
				
				object o = this[ key ];
				// A stored null fails this test, so it is logged as a type mismatch and the
				// default is returned without touching the entry.
				if( (o is T) ) { return (T)o; }
				else {
					XKLog.Log( "Error", "XKHashtable.GetValue<" + typeof(T) + "> differs from " + (o != null ? "" + o.GetType() : "null") + " for the key " + key );
					return defaultValue;
				}
				
			}
			else {
				
				// For a missing key, a non-null default is stored through SetValue. For example,
				// GetValue("n", 5) on an empty table stores 5, leaves the table Dirty and notifies
				// its parents. A null default stores nothing.
				object defaultObj = defaultValue;
				
				if( defaultObj != null ) {
					SetValue( key, defaultObj );
				}
				
				return defaultValue;
				
			}
			
		}
		
		
		/// <summary>
		/// Hashtable order is unspecified, so with several matches any of them may be returned.
		/// seekInCollection looks only one level into collection values.
		/// </summary>
		public object FindFirstKeyFor( object value, bool seekInCollection ) {
			
			foreach( object key in this.Keys ) {
				
				object val = this[key];
				
				if( val != null && val.Equals(value) ) {
					return key;
				}
				else if( seekInCollection && val is ICollection ) {
					
					foreach( object v in (ICollection)val ) {
						
						if ( v != null && v.Equals(value) ) {
							return key;
						}
						
					}
					
				}
				
			}
			
			return null;
		}
		
		public bool IsClean { get { return m_State == EState.Clean; } }
		public EState State { get { return m_State; } }
		public virtual void Commit() { m_State = EState.Clean; }
		
		
		protected EState m_State;
		protected EState m_DefaultModifiedState;
		List<XKHashtable> m_Parents = new List<XKHashtable>();
		
		
		protected void OnDatasModified( object key, object newValue, EState modifiedState ) {
			
			m_State = modifiedState;
			
			if( newValue != null ) {
				
				XKHashtable h = newValue as XKHashtable;
				
				if(	h != null &&
				    h.m_Parents.Contains( this ) == false ) {
					h.m_Parents.Add( this );
				}
				
			}
			
			List<XKHashtable> modifieds = null;
			foreach( XKHashtable parent in m_Parents ) {
				
				if( parent.OnDaughterModified( this, modifiedState ) == false ) {
					
					if( modifieds == null ) {
						modifieds = new List<XKHashtable>();
					}
					
					modifieds.Add( parent );
				}
				
			}
			
			if( modifieds != null ) {
				
				for( int i=0; i<modifieds.Count; i++ ) {
					m_Parents.Remove( modifieds[i] );
				}
				
			}
			
		}
		
		protected virtual object CheckEntry( DictionaryEntry entry ) {
			return CheckBaseValueType( entry.Value );
		}
		
		/// <summary>
		/// Returns false when the daughter is no longer among this table's values, which makes the
		/// daughter drop this parent. Otherwise this table takes the daughter's state and notifies
		/// its own parents in turn. It then sets the daughter back to Clean.
		/// </summary>
		bool OnDaughterModified( XKHashtable daughter, EState modifiedState ) {
			
			object key = FindFirstKeyFor( daughter, true );
			
			if( key != null ) {
				
				OnDatasModified( key, daughter, modifiedState );
				daughter.Commit();
				
				return true;
			}
			
			return false;
		}
		
		object CheckBaseValueType( object val ) {
			
			if( val is Hashtable ) {
				val = AddChild( (Hashtable)val );
			}
			else if( val is ICollection ) {
				
				ICollection c = (ICollection) val;
				IList l = new ArrayList( c.Count );
				
				foreach( object o in c ) {
					l.Add( CheckBaseValueType( o ) );
				}
				
				val = l;
				
			}
			
			return val;
		}
		
		XKHashtable AddChild( Hashtable table ) {
			
			// The collection initializer adds this table to the child's parent list after the
			// child has already wrapped its own nested tables.
			return new XKHashtable( table ) {
				m_Parents = { this },
			};
		}
		
	}
}
