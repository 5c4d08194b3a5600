/*
 * Base for a tree of components. Each object owns a list of child XKObjects and forwards most
 * lifecycle calls down to them, but not Initialize. Update, FixedUpdate and LateUpdate skip
 * inactive children, while Reset, OnGUI, OnDrawGizmos and Shutdown reach every child. Construction
 * and finalization keep a per-type instance count in ObjectCounter.
 */
using System.Collections.Generic;

namespace JalbeVio {
	[System.Serializable]
	public class XKObject {
		
		/// <summary>
		/// Lets an instance be used as a condition; it is true exactly when the reference is
		/// non-null.
		/// </summary>
		public static implicit operator bool( XKObject exists ) {
			return exists != null;
		}
		
		public XKObject() {
			ObjectCounter.AddInstance( GetType() );
		}
		
		~XKObject() {
			ObjectCounter.RemoveInstance( GetType() );
		}
		
		public virtual void Initialize() {}
		/// <summary>
		/// Children are shut down in list order and then dropped, and the parent link is cleared.
		/// This object itself stays in its parent's component list.
		/// </summary>
		public virtual void Shutdown() {
			
			if( m_Components != null ) {
				for( int i = 0; i < m_Components.Count; i++ ) {
					m_Components[i].Shutdown();
				}
				
				m_Components.Clear();
			}
			
			m_XKParent = null;
		}
		
		public virtual void Reset() {
			
			if( m_Components != null ) {
				for( int i = 0; i < m_Components.Count; i++ ) {
					m_Components[i].Reset();
				}
			}
		}

		public virtual void FixedUpdate() {
			
			if( m_Components != null ) {
				for( int i  = 0; i < m_Components.Count; i++ ) {
					
					if( m_Components[i].XKActive ) {
						m_Components[i].FixedUpdate();
					}
				}
			}
		}
		
		public virtual void Update() {
			
			if( m_Components != null ) {
				for( int i  = 0; i < m_Components.Count; i++ ) {
					
					if( m_Components[i].XKActive ) {
						m_Components[i].Update();
					}
				}
			}
		}
		
		public virtual void LateUpdate() {
			
			if( m_Components != null ) {
				for( int i  = 0; i < m_Components.Count; i++ ) {
					
					if( m_Components[i].XKActive ) {
						m_Components[i].LateUpdate();
					}
				}
			}
		}
		
		public virtual void OnGUI() {
			
			if( m_Components != null ) {
				for( int i  = 0; i < m_Components.Count; i++ ) {
					m_Components[i].OnGUI();
				}
			}
		}
		
		public virtual void OnDrawGizmos() {
			
			if( m_Components != null ) {
				for( int i  = 0; i < m_Components.Count; i++ ) {
					m_Components[i].OnDrawGizmos();
				}
			}
		}
		
		public T AddXKComponent<T>( bool xkActive = true ) where T : XKObject, new() {
			
			// When the list is null, which the log message ties to serialized instances, the call
			// logs and returns null.
			if( m_Components == null ) {
				XKLog.Log( "Error", "Serializaed XKObjects cannot add components" );
				return null;
			}
			
			var o = new T();
			o.m_XKParent = this;
			// Passing false here runs OnSetXKActive on the new component before its Initialize,
			// because a new object starts active.
			o.XKActive = xkActive;
			
			m_Components.Add( o );
			o.Initialize();
			
			return o;
		}
		
		public void RemoveXKComponent<T>( T cpnt ) where T : XKObject {
			
			if( m_Components == null ) {
				XKLog.Log( "Error", "Serializaed XKObjects cannot remove components" );
				return;
			}
			
			if( cpnt != null ) {
				
				// Remove returns false for anything that is not a direct child, so such a
				// component is logged and not shut down.
				if( m_Components.Remove( cpnt ) ) {
					cpnt.Shutdown();
				}
				else {
					XKLog.Log( "Error", "The component 'cpnt<" + cpnt.GetType() + ">' does not belong ot this object" );
				}
				
			}
			
		}
		
		public T[] GetXKComponents<T>() where T : XKObject {
			
			List<T> l = new List<T>();
			
			if( m_Components != null ) {
				
				for( int i=0; i<m_Components.Count; i++ ) {
					
					// Only direct children are searched, not their own components.
					if( m_Components[i] is T ) {
						l.Add( (T) (object)m_Components[i] );
					}
					
				}
				
			}
			else {
				XKLog.Log( "Error", "Serialized XKObjects cannot clear components" );
			}
			
			return l.ToArray();
		}
		
		public bool XKActive {
			
			get { return m_Active; }
			set {
				
				// Assigning the current value does nothing. A real change calls OnSetXKActive on
				// this object and on every descendant, each receiving this object as
				// affectedObject. The descendants keep their own XKActive values.
				if( m_Active != value ) {
					
					m_Active = value;
					OnSetXKActiveInternal( this );
					
				}
				
			}
		}
		
		void OnSetXKActiveInternal( XKObject affectedObject ) {
			
			OnSetXKActive( affectedObject );
			
			if(m_Components!=null) {
				for( int i = 0; i < m_Components.Count; i++ ) {
					m_Components[i].OnSetXKActiveInternal( affectedObject );
				}
			}
			
		}
		
		protected virtual void OnSetXKActive( XKObject affectedObject ) {}
		
		XKObject m_XKParent;
		List<XKObject> m_Components = new List<XKObject>();
		bool m_Active = true;
		
	}
	
}
