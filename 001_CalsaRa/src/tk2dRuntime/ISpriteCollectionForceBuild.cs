using UnityEngine;

namespace tk2dRuntime
{
	/// <summary>
	/// Interface for BuildSpriteCollections
	/// </summary>
	public interface ISpriteCollectionForceBuild
	{
		/// <summary>
		/// Does build data use this sprite collection?
		/// </summary>
		bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection);
		
		/// <summary>
		/// Force build
		/// </summary>
		void ForceBuild();
	}
}
