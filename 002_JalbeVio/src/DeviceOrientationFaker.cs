/*
 * Simulates device rotation from the keyboard. Each Update first runs the inherited component
 * updates. Then, while Left Shift is held, it turns an arrow or Page Up/Down press into a
 * DeviceOrientation. If that differs from the last one applied, it raises Uninput's orientation
 * callbacks. DefaultIsLandscape picks the key table, so the same arrow gives a different
 * orientation in landscape and portrait.
 */
using UnityEngine;

namespace JalbeVio {
	
	public class DeviceOrientationFaker : XKObject {
		
		public bool DefaultIsLandscape {
			get { return m_DefaultIsLandscape; }
			set { m_DefaultIsLandscape = value; }
		}
		
		bool m_DefaultIsLandscape = true;
		
		public override void Update() {
			
			base.Update();
			FakeDeviceOrientation();
		}
		
		void FakeDeviceOrientation() {
			
			// GetKey is true on every frame Shift is held, so the GetKeyDown tables below still
			// fire only on the frame a key goes down.
			if( Input.GetKey( KeyCode.LeftShift ) == false ) {
				return;
			}
			
			DeviceOrientation ori = m_DefaultIsLandscape ? GetWantedOrientationLandscape() : GetWantedOrientationPortrait();
			
			ApplyOrientation( ori );
		}
		
		DeviceOrientation GetWantedOrientationLandscape() {
			
			DeviceOrientation ori = DeviceOrientation.Unknown;
			
			// Only the first matching key in this chain counts. With none pressed this frame, the
			// result stays Unknown, which ApplyOrientation ignores.
			if( Input.GetKeyDown( KeyCode.LeftArrow ) ) { ori = DeviceOrientation.PortraitUpsideDown; }
			else if( Input.GetKeyDown( KeyCode.RightArrow ) ) { ori = DeviceOrientation.Portrait; }
			else if( Input.GetKeyDown( KeyCode.UpArrow ) ) { ori = DeviceOrientation.LandscapeRight; }
			else if( Input.GetKeyDown( KeyCode.DownArrow ) ) { ori = DeviceOrientation.LandscapeLeft; }
			else if( Input.GetKeyDown( KeyCode.PageUp ) ) { ori = DeviceOrientation.FaceUp; }
			else if( Input.GetKeyDown( KeyCode.PageDown ) ) { ori = DeviceOrientation.FaceDown; }
			
			return ori;
		}
		
		DeviceOrientation GetWantedOrientationPortrait() {
			
			DeviceOrientation ori = DeviceOrientation.Unknown;
			
			if( Input.GetKeyDown( KeyCode.LeftArrow ) ) { ori = DeviceOrientation.LandscapeLeft; }
			else if( Input.GetKeyDown( KeyCode.RightArrow ) ) { ori = DeviceOrientation.LandscapeRight; }
			else if( Input.GetKeyDown( KeyCode.UpArrow ) ) { ori = DeviceOrientation.PortraitUpsideDown; }
			else if( Input.GetKeyDown( KeyCode.DownArrow ) ) { ori = DeviceOrientation.Portrait; }
			else if( Input.GetKeyDown( KeyCode.PageUp ) ) { ori = DeviceOrientation.FaceUp; }
			else if( Input.GetKeyDown( KeyCode.PageDown ) ) { ori = DeviceOrientation.FaceDown; }
			
			return ori;
		}
		
		void ApplyOrientation( DeviceOrientation ori ) {
			
			if( ori != DeviceOrientation.Unknown ) {
				
				// Repeating the current orientation raises nothing. m_CurrentOrientation starts at
				// the enum default, Unknown, so the first change reports Unknown as the old value.
				if( m_CurrentOrientation != ori ) {
					
					if( Uninput.OnDeviceOrientationChanged != null &&
					   Uninput.IsDeviceOrientationEnabled( ori )) {
						
						Uninput.OnDeviceOrientationChanged( m_CurrentOrientation, ori );
					}
					
					if( Uninput.OnDeviceOrientationGUIChanged != null &&
					   Uninput.IsDeviceOrientationGUIEnabled( ori )) {
						
						Uninput.OnDeviceOrientationGUIChanged( m_CurrentOrientation, ori );
					}
					
					// The stored orientation advances even when both callbacks are null or
					// disabled for it, so pressing the same key again stays silent.
					m_CurrentOrientation = ori;
				}
				
			}
			
		}
		
		DeviceOrientation m_CurrentOrientation;
		
	}
	
}
