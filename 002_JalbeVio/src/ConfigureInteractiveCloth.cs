namespace JalbeVio
{
	public class ConfigureInteractiveCloth : XKBehaviour
	{
		public bool m_Tearable;
		public bool m_TwoWayInteraction;

		protected override void FixedUpdate()
		{
			base.FixedUpdate();
			ConfigureGameObject();
			AttachCollidersToInteractionCloth();
			DestroyImmediate(this);
		}

		void ConfigureGameObject()
		{

		}

		private void AttachCollidersToInteractionCloth()
		{

		}
	}
}
