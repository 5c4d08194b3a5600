/*
 * Converts coordinates between screen pixels and tk2d layout units, creates and configures tk2d
 * sprites and text meshes, manages the items of a tk2dUIScrollableArea, and computes sprite
 * geometry. The X conversions share static scale factors that are computed once, at type
 * initialization, from Screen.width and Constants. The Y conversions use Constants ratios
 * directly. The scrollable-area helpers adjust ContentLength on every add and remove and reset it
 * on clear, so items should enter and leave through these helpers for the length to stay
 * consistent. The geometry helpers read a sprite definition to transform corner vertices,
 * interpolate UVs, and cut a four-vertex quad along a segment into two meshes.
 */
using UnityEngine;
using System;
using JalbeVio;

/// <summary>
/// Provides some general extension methods for Unity Tk2d classes.
/// </summary>
public static class tk2dExtension
{
#region Fields

	/// <summary>
	/// Cached TextMesh prefab shared by every InstantiateTk2dTextMesh call. It stays null until the
	/// first call loads it, and it is loaded again whenever it still compares equal to null.
	/// </summary>
	private static UnityEngine.Object s_Tk2dTextMeshPrefab = null;
	/// <summary>
	/// Its value is equal to `Screen.width` - `Constants.SCREEN_TK2D_DEATH_ZONE`
	/// </summary>
	private static readonly float s_UsableScreenWidth = UnityEngine.Screen.width - Constants.SCREEN_TK2D_DEATH_ZONE;
	/// <summary>
	/// Its value is equal to `1f` divided by `s_UsableScreenWidth`
	/// </summary>
	private static readonly float s_ReverseUsableScreenWidth = 1f / s_UsableScreenWidth;
	/// <summary>
	/// Its value is equal to UITk2dCameraManager.CAMERA_WIDTH multiplied by `s_ReverseUsableScreenWidth`
	/// </summary>
	private static readonly float s_WidthRefByUsableWidth = 1024f * s_ReverseUsableScreenWidth;
	/// <summary>
	/// Scale from tk2d X units back to screen pixels: the usable width of
	/// Constants.SCREEN_WIDTH_REAL per 1024 units. Like the fields above, it is evaluated once at
	/// type initialization, so a later change of Screen.width does not reach any of these values.
	/// </summary>
	private static readonly float s_DirectorCoef = (Constants.SCREEN_WIDTH_REAL - Constants.SCREEN_TK2D_DEATH_ZONE) * (1f / 1024f);

#endregion


#region Methods

	/// <summary>
	/// Shifts screenX by the half death zone and maps the usable width onto 1024 units. Example:
	/// with a usable width of 2048 and a half zone of 40, screenX 1064 gives (1064 - 40) * 0.5 =
	/// 512.
	/// </summary>
	public static float ScreenToTk2dUnitX(float screenX)
	{
		return(screenX - Constants.SCREEN_TK2D_DEATH_ZONE_HALF) * s_WidthRefByUsableWidth;
	}
	/// <summary>
	/// Reverses ScreenToTk2dUnitX by scaling with s_DirectorCoef and adding back the half zone. The
	/// two round-trip exactly only when Constants.SCREEN_WIDTH_REAL equals the Screen.width read at
	/// initialization, because each direction uses its own width.
	/// </summary>
	public static float Tk2dToScreenUnitX(float tk2dX)
	{
		return s_DirectorCoef * tk2dX + Constants.SCREEN_TK2D_DEATH_ZONE_HALF;
	}

	/// <summary>
	/// Y needs no offset: screen and tk2d Y differ only by a constant ratio, and Tk2dToScreenUnitY
	/// multiplies by the reverse ratio to undo it.
	/// </summary>
	public static float ScreenToTk2dUnitY(float screenY)
	{
		return screenY * Constants.SCREEN_HEIGHT_RATIO;
	}
	public static float Tk2dToScreenUnitY(float tk2dY)
	{
		return tk2dY * Constants.SCREEN_HEIGHT_RATIO_REVERSE;
	}

	/// <summary>
	/// X and Y are converted independently and the input z is dropped, so the result always has z =
	/// 0. The same holds for Tk2dToScreenUnit.
	/// </summary>
	public static Vector3 ScreenToTk2dUnit(Vector3 screen)
	{
		return new Vector3(ScreenToTk2dUnitX(screen.x), ScreenToTk2dUnitY(screen.y), 0f);
	}
	public static Vector3 Tk2dToScreenUnit(Vector3 tk2d)
	{
		return new Vector3(Tk2dToScreenUnitX(tk2d.x), Tk2dToScreenUnitY(tk2d.y), 0f);
	}

	/// <summary>
	/// Inclusive test against the tk2d area from (0, 0) to (1024, 768). A point lying exactly on an
	/// edge counts as inside, and z is ignored.
	/// </summary>
	public static bool IsInsideTk2dScreen(this Vector3 tk2d)
	{
		return tk2d.x >= 0f && tk2d.x <= 1024f && tk2d.y >= 0f && tk2d.y <= 768f;
	}

	/// <summary>
	/// Creates a new GameObject allowing the usage of `T` class with `texture` as material.
	/// The new created element centers `texture` by half its size.
	/// </summary>
	/// <param name="texture"> Texture used as material. </param>
	/// <param name="T"> Type of the displayable element. </param>
	/// <param name="shaderName"> Name of the shader to use with the sprite. </param>
	/// <returns> The new created element. </returns>
	public static GameObject CreateFromTexture<T>(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor, string shaderName) where T : tk2dBaseSprite
	{
		// Builds a runtime sprite collection from the texture region. A null result ends the call
		// with null before any GameObject is created.
		tk2dSpriteCollectionData collectionData = tk2dRuntime.SpriteCollectionGenerator.CreateFromTexture(texture, size, region, anchor);
		if(collectionData == null)
			return null;

		// The generated collection object is hidden from the hierarchy and made not editable. It
		// is excluded from saving in both editor and build, and it is kept through unused-asset
		// unloading, so it stays alive as a hidden companion of the sprite.
		collectionData.gameObject.hideFlags = HideFlags.HideInHierarchy |
											  HideFlags.NotEditable |
											  HideFlags.DontSaveInBuild |
											  HideFlags.DontUnloadUnusedAsset |
											  HideFlags.DontSaveInEditor;
		// Shader.Find returns null for an unknown name, so shaderName must name a shader that is
		// available at runtime.
		collectionData.material.shader = Shader.Find(shaderName);

		GameObject go = new GameObject();
		// Sprite id 0 is the definition the generator made from the single region. The new
		// GameObject keeps its default name and position and has no parent.
		tk2dBaseSprite.AddComponent<T>(go, collectionData, 0);
		// The caller owns the returned object. The hidden collection object is separate and is not
		// destroyed along with it.
		return go;
	}

	public static tk2dTextMesh InstantiateTk2dTextMesh(string name, Transform parent, Vector3 pos)
	{
		// Lazy load: the prefab is fetched from the AssetManager singleton only on the first call,
		// or again while the cached reference is null.
		if(s_Tk2dTextMeshPrefab == null)
			s_Tk2dTextMeshPrefab = Singleton<JalbeVio.Asset.AssetManager>.Instance.LoadPrefab("Prefabs/Utilities/TextMesh");
	
		// If the prefab does not pass IsValid, no instance is made and null is returned. The
		// prefab path is passed along with the check.
		if(s_Tk2dTextMeshPrefab.IsValid("Prefabs/Utilities/TextMesh"))
			return InstantiateTk2dElementFromPrefab<tk2dTextMesh>(s_Tk2dTextMeshPrefab, name, parent, pos);

		return null;
	}
	/// <summary>
	/// Instantiates prefab, optionally renames and parents the clone, and places it at a world
	/// position. It returns the clone's T component, or null when the root object has no T.
	/// </summary>
	public static T InstantiateTk2dElementFromPrefab<T>(UnityEngine.Object prefab, string name, Transform parent, Vector3 pos) where T : MonoBehaviour
	{
		// The cast throws InvalidCastException when prefab is not a GameObject, for example when a
		// component reference is passed.
		GameObject tk2dElement = (GameObject) UnityEngine.Object.Instantiate(prefab);
		// A null or empty name leaves Unity's default clone name in place.
		if(!string.IsNullOrEmpty(name))
			tk2dElement.name = name;
		if(parent != null)
			tk2dElement.transform.parent = parent;
		// This is set after parenting, so pos is always a world position whether or not a parent
		// was given. Assigning transform.parent keeps the world position the clone already had.
		tk2dElement.transform.position = pos;
		// GetComponent searches only the root object, so a T that sits on a child is not found.
		return tk2dElement.GetComponent<T>();
	}

	/// <summary>
	/// Text-only update. It returns early when the text is unchanged, which avoids a mesh rebuild;
	/// otherwise it sets the text, sizes maxChars and commits.
	/// </summary>
	public static void SetupTk2dTextMesh(this tk2dTextMesh textMesh, string text)
	{
		if(textMesh == null || textMesh.text.Equals(text) /* Check if we need to update */)
			return;

		textMesh.text = text;
		// maxChars follows the text length so the mesh has room for exactly these characters.
		// Commit then rebuilds the mesh with the new values.
		textMesh.maxChars = text.Length;
		textMesh.Commit();
	}

	/// <summary>
	/// Unlike the text overloads, this one always commits, even when the color is already the same.
	/// </summary>
	public static void SetupTk2dTextMesh(this tk2dTextMesh textMesh, Color color)
	{
		if(textMesh == null)
			return;

		textMesh.color = color;
		textMesh.Commit();
	}
	/// <summary>
	/// Updates text and color together and commits at most once, and only when at least one of them
	/// changed. Example: the same text with a new color sets only the color and then commits once.
	/// </summary>
	public static void SetupTk2dTextMesh(this tk2dTextMesh textMesh, string text, Color color)
	{
		if(textMesh == null)
			return;

		// A null text is treated as empty, so the Equals call and the Length read below never see
		// null.
		if(text == null)
			text = string.Empty;

		bool needTrueCommit = false;
		if(!textMesh.text.Equals(text)) /* Check if we need to update */
		{
			textMesh.text = text;
			textMesh.maxChars = text.Length;
			needTrueCommit = true;
		}
		if(!textMesh.color.Equals(color)) /* Check if we need to update */
		{
			textMesh.color = color;
			needTrueCommit = true;
		}

		if(needTrueCommit)
			textMesh.Commit();
	}

	/// <summary>
	/// Full setup that assigns every value and commits unconditionally. The scale is uniform on all
	/// three axes, and the anchor defaults to MiddleCenter.
	/// </summary>
	public static void SetupTk2dTextMesh(this tk2dTextMesh textMesh, string text, Color color, float scale, TextAnchor anchor = TextAnchor.MiddleCenter)
	{
		if(textMesh == null)
			return;

		textMesh.text = text;
		textMesh.maxChars = text.Length;
		textMesh.scale = new Vector3(scale, scale, scale);
		textMesh.color = color;
		textMesh.anchor = anchor;
		textMesh.Commit();	
	}

	/// <summary>
	/// Same as the overload above, plus word wrap. A wordWrapWidth above zero turns formatting on
	/// with that width. Zero or less turns formatting off and leaves the stored wrap width as it
	/// was.
	/// </summary>
	public static void SetupTk2dTextMesh(this tk2dTextMesh textMesh, string text, Color color, float scale, TextAnchor anchor, int wordWrapWidth)
	{
		if(textMesh == null)
			return;

		textMesh.text = text;
		textMesh.maxChars = text.Length;
		textMesh.scale = new Vector3(scale, scale, scale);
		textMesh.color = color;
		textMesh.anchor = anchor;
		textMesh.formatting = wordWrapWidth > 0;

		if(textMesh.formatting)
			textMesh.wordWrapWidth = wordWrapWidth;

		textMesh.Commit();
	}

	/// <summary>
	/// Color is a struct, so the color is copied, its alpha is changed and the whole value is
	/// assigned back, leaving the RGB channels as they were. A null sprite is ignored.
	/// </summary>
	public static void SetAlpha(this tk2dBaseSprite sprite, float alpha)
	{
		if(sprite == null)
			return;

		Color color = sprite.color;
		color.a = alpha;
		sprite.color = color;
	}
	/// <summary>
	/// Same copy, modify and assign on a batched sprite. The new alpha is drawn only after the
	/// owning batcher rebuilds, which the batcher overload below does.
	/// </summary>
	public static void SetAlpha(this tk2dBatchedSprite sprite, float alpha)
	{
		if(sprite == null)
			return;

		Color color = sprite.color;
		color.a = alpha;
		sprite.color = color;
	}
	/// <summary>
	/// Sets only the alpha of the text mesh. Unlike SetupTk2dTextMesh, it does not call Commit.
	/// </summary>
	public static void SetAlpha(this tk2dTextMesh textMesh, float alpha)
	{
		if(textMesh == null)
			return;

		Color color = textMesh.color;
		color.a = alpha;
		textMesh.color = color;
	}

	/// <summary>
	/// This is not an extension method, so it is called as tk2dExtension.SetColor. Every batched
	/// sprite gets the same color, and Build runs once after the loop instead of once per sprite.
	/// </summary>
	public static void SetColor(tk2dStaticSpriteBatcher batcher, Color col)
	{
		if(batcher == null)
			return;

		var sprites = batcher.batchedSprites;
		for(int i=0; i<sprites.Length; ++i)
		{
			sprites[i].color = col;
		}

		batcher.Build();
	}

	/// <summary>
	/// Applies the tk2dBatchedSprite overload to each entry and then rebuilds once. An empty
	/// batchedSprites array still triggers a Build.
	/// </summary>
	public static void SetAlpha(this tk2dStaticSpriteBatcher batcher, float alpha)
	{
		if(batcher == null)
			return;

		var sprites = batcher.batchedSprites;
		for(int i=0; i<sprites.Length; ++i)
		{
			SetAlpha(sprites[i], alpha);
		}

		batcher.Build();
	}

	/// <summary>
	/// Only the width (dimensions.x) changes and the height is kept. Vector2 is a struct, so
	/// dimensions is copied, modified and assigned back through the property.
	/// </summary>
	public static void ResizeSlicedSprite(this tk2dSlicedSprite sprite, float length)
	{
		Vector2 dims = sprite.dimensions;
		dims.x = length;
		sprite.dimensions = dims;
	}

	/// <summary>
	/// Use the first element of the given sample gameObject as the element of the scrollable area and reshape it to be "box"
	/// It is to say it bounds take only the sprites contained by the first sample element.
	/// </summary>
	/// <param name="sample"> GameObject containing a tk2dUILayout (Usualy tk2dUILayoutContainerSizer) in the first element. </param>
	/// <returns> The element generated by the given layout. </returns>
	public static tk2dUILayout AddUIElementToScrollableArea(this tk2dUIScrollableArea scrollableArea, GameObject sample)
	{
		// The sample is cloned, so the sample itself is never added. SetActive(true) makes the
		// clone active whatever state the sample is in.
		GameObject instance = UnityEngine.Object.Instantiate(sample) as GameObject;
		instance.SetActive(true);
		tk2dUILayout layout = instance.GetComponent<tk2dUILayout>();
		// A clone without a valid tk2dUILayout is destroyed and null is returned. Otherwise the
		// clone is appended at the end, with reshape set to false.
		if(layout.IsValid("tk2dUIHelper::AddUIElementToScrollableArea.UILayout"))
		{
			return AddUIElementToScrollableArea(scrollableArea, layout, false);
		}
		else
		{
			UnityEngine.Object.Destroy(instance);
			return null;
		}
	}

	public static tk2dUILayout AddUIElementToScrollableArea(this tk2dUIScrollableArea scrollableArea, tk2dUILayout layout, bool reshape)
	{
		// Appends at the end by passing index -1.
		return AddUIElementToScrollableArea(scrollableArea, layout, -1, reshape);
	}

	/// <summary>
	/// Equivalent to `tk2dUIScrollableArea.AddContainerLayoutAtIndex` but using directly a layout rather than a sample.
	/// </summary>
	/// <param name="scrollableArea"> The ScrollableArea on which we want to add the layout. </param>
	/// <param name="layout"> Layout of the element which will be instantiated contained by the ScrollableArea. </param>
	/// <param name="index"> The position in the ScrollableArea. (If `index` &lt; 0 then the element is added on the back). </param>
	/// <param name="reshape"> Whether or not we must reshape element. </param>
	public static tk2dUILayout AddUIElementToScrollableArea(this tk2dUIScrollableArea scrollableArea, tk2dUILayout layout, int index, bool reshape)
	{
		// Reshape happens before parenting, and it measures the renderers in the layout's own
		// local space.
		if(reshape)
			ReshapeLayout(layout);

		// Parentening the layout.
		XKScene.SetParent(layout.transform, scrollableArea.ContentLayoutContainer.transform, false);
		// After parenting, the local position is reset so the layout starts at the container
		// origin before the Refresh below.
		layout.transform.localPosition = Vector3.zero;

		// Create a new layout item that represents how the entry should be treated by the layout.
		// The layout system is lazy loaded so that not everything is expected to be populated.
		// In this case we only need FixedSize items.
		// This creates a layout item representing a fixed amount of space that contains our provided game object.
		tk2dUILayoutItem layoutItem = tk2dUILayoutItem.FixedSizeLayoutItem();

		// Finally add in our layoutItem
		if(index < 0)
			scrollableArea.ContentLayoutContainer.AddLayout(layout, layoutItem);
		else
			scrollableArea.ContentLayoutContainer.AddLayoutAtIndex(layout, layoutItem, index);

		///////////////////////////////////////////
		// This is used to compute the bar lenght
		if(scrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.YAxis)
			scrollableArea.ContentLength += layout.GetMaxBounds().y - layout.GetMinBounds().y;
		else
			scrollableArea.ContentLength += layout.GetMaxBounds().x - layout.GetMinBounds().x;

		// ContentLength grows by the layout's extent along the scroll axis, plus the spacing when
		// the container is a tk2dUILayoutContainerSizer. Example: on the Y axis, bounds from -20
		// to 30 with spacing 5 add 50 + 5 = 55. The (bool) cast uses Unity's object truth test,
		// which is false when the as-cast gave null.
		tk2dUILayoutContainerSizer sizer = scrollableArea.ContentLayoutContainer as tk2dUILayoutContainerSizer;
		if((bool)sizer)
			scrollableArea.ContentLength += sizer.spacing;
		///////////////////////////////////////////


		scrollableArea.ContentLayoutContainer.Refresh();

		// Returns the same layout that was passed in, now a child of the content container.
		return layout;
	}


	/// <summary>
	/// "Opposites" of `AddUIElementToScrollableArea`.
	/// </summary>
	/// <param name="scrollableArea"> The ScrollableArea which contains the layout. </param>
	/// <param name="layout"> The layout to remove. </param>
	/// <param name="destroy"> Whether or not the layout must be destroyed (otherwise it is deactivated). </param>
	public static void RemoveUIElementFromScrollableArea(tk2dUIScrollableArea scrollableArea, tk2dUILayout layout, bool destroy)
	{
		// Reverse of the add: the layout leaves the container, is destroyed or deactivated, and
		// ContentLength shrinks by the same extent and spacing.
		scrollableArea.ContentLayoutContainer.RemoveLayout(layout);

		// Object.Destroy takes effect at the end of the frame, so the bounds read below still come
		// from a live layout.
		if(destroy)
			UnityEngine.Object.Destroy(layout.gameObject);
		else
			layout.gameObject.SetActive(false);

		///////////////////////////////////////////
		// This is used to compute the bar lenght
		if(scrollableArea.scrollAxes == tk2dUIScrollableArea.Axes.YAxis)
			scrollableArea.ContentLength -= layout.GetMaxBounds().y - layout.GetMinBounds().y;
		else
			scrollableArea.ContentLength -= layout.GetMaxBounds().x - layout.GetMinBounds().x;

		// Spacing is subtracted only for a sizer container, which matches what the add counted for
		// this layout.
		tk2dUILayoutContainerSizer sizer = scrollableArea.ContentLayoutContainer as tk2dUILayoutContainerSizer;
		if((bool)sizer)
			scrollableArea.ContentLength -= sizer.spacing;
		///////////////////////////////////////////
	}

	/// <summary>
	/// Destroys or deactivates each item's GameObject, then empties the container's item list.
	/// ContentLength is set straight to 0 instead of being reduced item by item.
	/// </summary>
	public static void ClearScrollableArea(this tk2dUIScrollableArea scrollableArea, bool destroy)
	{
		var layoutList = scrollableArea.ContentLayoutContainer.layoutItems;

		if(destroy)
		{
			for(int i=0; i<layoutList.Count; ++i) UnityEngine.Object.Destroy(layoutList[i].gameObj);
		}
		else
		{
			for(int i=0; i<layoutList.Count; ++i) layoutList[i].gameObj.SetActive(false);
		}

		// The list is cleared only after the loops, so every index stays valid while the loops
		// iterate.
		layoutList.Clear();
		scrollableArea.ContentLength = 0f;
	}

	/// <summary>
	/// Used to reshape a custom layout in the same manner than `tk2dUIScrollableArea` does with Sample.
	/// (The way the in-box layout is computed).
	/// </summary>
	/// <param name="layout"> The layout which must be reshaped. </param>
	public static void ReshapeLayout(tk2dUILayout layout)
	{
		// Take the layout bounds from its renderers bounds
		// World to layout space
		Vector3[] minMax = new Vector3[] { Vector3.one * float.MaxValue, Vector3.one * float.MinValue };
		// minMax starts at (MaxValue, MinValue) so the first mesh found replaces both ends, and
		// bounds are gathered in the layout's local space. If no mesh exists under the layout, the
		// seeds remain and the offsets below are computed from those extreme values.
		GetChildRendererBounds(layout.transform.worldToLocalMatrix, minMax, layout.transform);

		// Difference between old collider bounds and new collider bounds
		Vector3 offsetMin = new Vector3(minMax[0].x - layout.bMin.x, minMax[0].y - layout.bMin.y);
		// The offsets are how far the measured box differs from the stored bMin and bMax in X and
		// Y, with z set to 0. Example: bMin.x -50 and a measured min.x of -40 give offsetMin.x 10.
		Vector3 offsetMax = new Vector3(minMax[1].x - layout.bMax.x, minMax[1].y - layout.bMax.y);

		// Reshape without collider update
		bool oldAutoResize = layout.autoResizeCollider;
		// The world position is saved so the collider can be corrected for any movement that
		// Reshape applies to the transform.
		Vector3 pos = layout.transform.position;
		// Collider auto-resize is switched off only for the Reshape call, and the layout's
		// previous setting is restored right after it.
		layout.autoResizeCollider = false;
		layout.Reshape(offsetMin, offsetMax, false);
		layout.autoResizeCollider = oldAutoResize;

		// Make sure collider update is zero gc
		BoxCollider collider = layout.GetComponent<BoxCollider>();
		// Moves the collider center opposite to the transform's displacement, converted into local
		// space by MultiplyVector. If Reshape did not move the transform, the subtracted vector is
		// zero.
		if(collider != null)
			collider.center -= layout.transform.worldToLocalMatrix.MultiplyVector(layout.transform.position - pos);
	}

	// The minMax contains in the first element the minimum and in the second element the maximum positions
	// To obtain better result for the minimum (first) element the initial value must be Max
	// To obtain better result for the maximum (second) element the initial value must be Min
	private static void GetChildRendererBounds(Matrix4x4 rootWorldToLocal, Vector3[] minMax, Transform t)
	{
		// Only objects that have a MeshFilter with a shared mesh add to the bounds. All children
		// are still visited, including inactive ones, because childCount counts them.
		MeshFilter mf = t.GetComponent<MeshFilter>();
		if(mf != null && mf.sharedMesh != null)
		{
			// Multiply all axis by computed matrix of two inverse translations multiplied with child transformation matrix
			Matrix4x4 mtx = rootWorldToLocal * t.localToWorldMatrix;
			// mtx takes this object's local space into the root's local space, so each mapped unit
			// axis is this object's axis seen from the root.
			Vector3 x = mtx.MultiplyVector(new Vector3(1.0f, 0.0f, 0.0f));
			Vector3 y = mtx.MultiplyVector(new Vector3(0.0f, 1.0f, 0.0f));
			Vector3 z = mtx.MultiplyVector(new Vector3(0.0f, 0.0f, 1.0f));
			// Taking the larger of each axis and its negation gives the absolute values, so the
			// extents project a rotated box onto the root axes. Example: a 90° turn about z maps x
			// to (0,1,0) and y to (-1,0,0), so extents (2,1,0) become (1,2,0).
			x = Vector3.Max(x, x * -1);
			y = Vector3.Max(y, y * -1);
			z = Vector3.Max(z, z * -1);

			// Bounds that are A: Arbitrary (AABBs, not aligned to the world's space), and B: local to the GameObject
			Bounds b = mf.sharedMesh.bounds;
			// The box center goes through the full matrix as a point, while the extents use only
			// axis directions, so translation moves the center alone.
			Vector3 center = mtx.MultiplyPoint(b.center);
			Vector3 extents = x * b.extents.x +
							  y * b.extents.y +
							  z * b.extents.z;
			// The box is merged into the shared array in place, and that is how the result reaches
			// the caller.
			minMax[0] = Vector3.Min(minMax[0], center - extents);
			minMax[1] = Vector3.Max(minMax[1], center + extents);
		}

		for(int i = 0; i < t.childCount; ++i)
		{
			// Depth-first recursion over the whole subtree, using the same root matrix and the
			// same array.
			GetChildRendererBounds(rootWorldToLocal, minMax, t.GetChild(i));
		}
	}
#region Compute / Sprite methods

	/// <summary>
	/// These are flags so a rotation and a mirror can be combined. ComputeVertex honours at most
	/// one rotation, checked in the order 90, 180, 270, and at most one mirror, with horizontal
	/// checked before vertical.
	/// </summary>
	[Flags]
	public enum ETransformation
	{
		None = 0,
		Rotate90 = 1 << 0,
		Rotate180 = 1 << 1,
		Rotate270 = 1 << 2,
		VerticalReversed = 1 << 3,
		HorizontalReversed = 1 << 4
	}

	/// <summary>
	/// Looks up the definition by spriteId in the sprite's collection. An out-of-range id throws at
	/// the array index.
	/// </summary>
	public static Vector3 ComputeVertex(tk2dBaseSprite sprite, int spriteId, int vertexId, Vector3 vertexFactor, ETransformation trs)
	{
		tk2dSpriteDefinition sprdef = sprite.Collection.spriteDefinitions[spriteId];
		return	ComputeVertex(sprite, sprdef, vertexId, vertexFactor, trs);
	}

	/// <summary>
	/// Uses the sprite's current definition instead of an explicit id. The untrimmed overloads
	/// below choose the definition in the same two ways.
	/// </summary>
	public static Vector3 ComputeVertex(tk2dBaseSprite sprite, int vertexId, Vector3 vertexFactor, ETransformation trs)
	{
		return	ComputeVertex(sprite, sprite.CurrentSprite, vertexId, vertexFactor, trs);
	}

	public static Vector3 ComputeUntrimmedVertex(tk2dBaseSprite sprite, int spriteId, int vertexId, Vector3 vertexFactors, ETransformation trs)
	{
		tk2dSpriteDefinition sprdef = sprite.Collection.spriteDefinitions[spriteId];
		return	ComputeUntrimmedVertex(sprite, sprdef, vertexId, vertexFactors, trs);
	}

	public static Vector3 ComputeUntrimmedVertex(tk2dBaseSprite sprite, int vertexId, Vector3 vertexFactors, ETransformation trs)
	{
		return	ComputeUntrimmedVertex(sprite, sprite.CurrentSprite, vertexId, vertexFactors, trs);
	}


	/// <summary>
	/// Maps a 0..1 reference point onto the sprite's UV rectangle, with uvs[0] as the low corner
	/// and uvs[3] as the high corner. Example: uvs[0] (0.25, 0.5), uvs[3] (0.5, 1) and uvRef (0.5,
	/// 0) give (0.375, 0.5). Mathf.Lerp clamps, so references outside 0..1 stay on the rectangle's
	/// edges.
	/// </summary>
	public static Vector2 ComputeUV(tk2dSpriteDefinition sprite, Vector2 uvRef)
	{
		float left = sprite.uvs[0].x, right = sprite.uvs[3].x;
		float bottom = sprite.uvs[0].y, top = sprite.uvs[3].y;

		// Any flip mode other than None swaps which component of the reference drives each UV
		// axis.
		if(sprite.flipped == tk2dSpriteDefinition.FlipMode.None)
		{
			return new Vector2(	Mathf.Lerp(left, right, uvRef.x),
								Mathf.Lerp(bottom, top, uvRef.y));
		}
		else
		{
			return new Vector2(	Mathf.Lerp(left, right, uvRef.y),
								Mathf.Lerp(bottom, top, uvRef.x));
		}
	}

	/// <summary>
	/// Cuts the sprite's four-vertex quad along the segment P1-P2, given in local space. Vertices
	/// are read as 0 bottom-left, 1 bottom-right, 2 top-left and 3 top-right. On failure it returns
	/// false, with slice1 holding the whole mesh and slice2 empty. On success it fills both slices,
	/// the sum of the two cut points, and whether slice1 lies left of the segment.
	/// </summary>
	public static bool ComputeSliceVertices(tk2dBaseSprite sprite, Vector2 localSliceP1, Vector2 localSliceP2, out Vector3 sliceCenterSum, out bool slice1IsAtLeft, out Vector3[] verticesSlice1, out Vector3[] verticesSlice2, out Vector2[] uvsSlice1, out Vector2[] uvsSlice2, out int[] indicesSlice1, out int[] indicesSlice2)
	{
		// UVs are interpolated from the current definition and geometry comes from the
		// MeshFilter's shared mesh, so the sprite object needs a MeshFilter.
		tk2dSpriteDefinition sprdef = sprite.CurrentSprite;
		Mesh mesh = sprite.GetComponent<MeshFilter>().sharedMesh;
		// mesh.vertices and mesh.uv return copies, so these arrays can be handed out or edited
		// without touching the mesh.
		Vector3[] vertices = mesh.vertices;
		Vector2[] uvs = mesh.uv;


		float fromLocalLeft_x = vertices[0].x;
		float fromLocalRight_x = vertices[3].x;
		float fromLocalBottom_y = vertices[0].y;
		float fromLocalTop_y = vertices[3].y;
		Vector2 pointClip1 = Vector2.zero;
		Vector2 pointClip2 = Vector2.zero;

		Vector2 clip1, clip2;
		bool intersectionVertical = false;
		bool intersectionDiagonal = false;

		// First tests the bottom edge 0-1, with its hit in clip1, and the top edge 2-3, with its
		// hit in clip2.
		bool intersectionClip1 = Matht.SegmentsIntersect(localSliceP1, localSliceP2, vertices[0], vertices[1], 0f, out clip1) == Matht.EResult.INTERSECTS;
		bool intersectionClip2 = Matht.SegmentsIntersect(localSliceP1, localSliceP2, vertices[2], vertices[3], 0f, out clip2) == Matht.EResult.INTERSECTS;

		// If either of those misses, the left edge 0-2 is tested, with its hit in pointClip1. The
		// right edge 1-3, with its hit in pointClip2, is tested only when the left edge misses or
		// when neither top nor bottom was hit. At most two hits therefore drive the branches
		// below.
		if(!intersectionClip1 || !intersectionClip2)
		{
			// Second cut if no intersection with the sides
			intersectionVertical = Matht.SegmentsIntersect(localSliceP1, localSliceP2, vertices[0], vertices[2], 0f, out pointClip1) == Matht.EResult.INTERSECTS;
			if(intersectionVertical == false || (intersectionClip1 == false && intersectionClip2 == false))
			{
				// Second cut is also not valid
				// 3rd test on last diagonal
				intersectionDiagonal = Matht.SegmentsIntersect(localSliceP1, localSliceP2, vertices[1], vertices[3], 0f, out pointClip2) == Matht.EResult.INTERSECTS;
				if(!intersectionDiagonal)
				{
					sliceCenterSum = Vector3.zero;
					// No usable cut: slice1 takes the unchanged mesh data and slice2 gets empty
					// arrays. slice1IsAtLeft still reports which side vertex 0 lies on.
					slice1IsAtLeft = Matht.IsInLeftSide(localSliceP1, localSliceP2, vertices[0]) > 0;

					verticesSlice1 = vertices;
					uvsSlice1 = mesh.uv;
					indicesSlice1 = mesh.triangles;
					verticesSlice2 = new Vector3[0];
					uvsSlice2 = new Vector2[0];
					indicesSlice2 = new int[0];

					return false;
				}
			}
		}

		// Cuts through opposite edges (bottom and top, or left and right) give two quads that
		// reuse the mesh triangle list. Cuts through adjacent edges give a corner triangle and a
		// five-vertex remainder.
		bool intersectionContourWhite1Black2 = intersectionClip1 && intersectionClip2 ||
											   intersectionVertical && intersectionDiagonal;

		int sliceVertexCount, slice2VertexCount;
		if(!intersectionContourWhite1Black2)
		{
			sliceVertexCount = 3;
			slice2VertexCount = 5;
			indicesSlice1 = new[] { 0,1,2 };
			// The pentagon is fanned from its vertex 4, giving the triangles (0,1,4), (1,2,4) and
			// (2,3,4).
			indicesSlice2 = new[] 
			{ 
				0,
				1,
				4,
	
				1,
				2,
				4,

				2,
				3,
				4
			};	
		}
		else
		{
			indicesSlice1 = mesh.triangles;
			// Both slices share the same triangles array instance, so changing one index list also
			// changes the other.
			indicesSlice2 = indicesSlice1;
			sliceVertexCount = slice2VertexCount = 4;
		}

		// The output arrays are sized 3 and 5, or 4 and 4, according to the choice above.
		verticesSlice1 = new Vector3[sliceVertexCount];
		verticesSlice2 = new Vector3[slice2VertexCount];
				
		uvsSlice1 = new Vector2[sliceVertexCount];
		uvsSlice2 = new Vector2[slice2VertexCount];
				

		// Left and top cut: slice1 is the triangle at top-left corner 2, and slice2 is the
		// remaining pentagon. Each cut point's position along its edge becomes a reference for
		// ComputeUV, and the pentagon reuses slice1's UVs so both meshes agree along the cut.
		if(intersectionVertical && intersectionClip2)
		{
			float horizontalDistFromLeft = Matht.LinearInterpolation(pointClip1.y, fromLocalBottom_y, fromLocalTop_y);
			float intersectionRatio2 = Matht.LinearInterpolation(clip2.x, fromLocalLeft_x, fromLocalRight_x);

			// uvA lies on the left edge of the reference square (x 0), and uvB lies on the top
			// edge (y 1).
			Vector2 uvA = new Vector2(0, horizontalDistFromLeft);
			Vector2 uvB = new Vector2(intersectionRatio2, 1);

			verticesSlice1[0] = pointClip1;
			verticesSlice1[1] = vertices[2];
			verticesSlice1[2] = clip2;
			uvsSlice1[0] = ComputeUV(sprdef, uvA);
			uvsSlice1[1] = uvs[2];
			uvsSlice1[2] = ComputeUV(sprdef, uvB);

			verticesSlice2[0] = vertices[0];
			verticesSlice2[1] = pointClip1;
			verticesSlice2[2] = clip2;
			verticesSlice2[3] = vertices[3];
			verticesSlice2[4] = vertices[1];
			uvsSlice2[0] = uvs[0];
			uvsSlice2[1] = uvsSlice1[0];
			uvsSlice2[2] = uvsSlice1[2];
			uvsSlice2[3] = uvs[3];
			uvsSlice2[4] = uvs[1];

			// This is the sum of both cut points, not their midpoint; half of it is the cut's
			// center.
			sliceCenterSum = pointClip1 + clip2;
			// The side test uses the corner that slice1 owns, here vertex 2, and each branch below
			// follows the same rule.
			slice1IsAtLeft = Matht.IsInLeftSide(localSliceP1, localSliceP2, vertices[2]) > 0f;
		}
		else if(intersectionVertical && intersectionClip1)
		{
			// Left and bottom cut: slice1 is the triangle at bottom-left corner 0, and uvB lies on
			// the bottom edge (y 0).
			float horizontalDistFromLeft = Matht.LinearInterpolation(pointClip1.y, fromLocalBottom_y, fromLocalTop_y);
			float ratioIntersection1 = Matht.LinearInterpolation(clip1.x, fromLocalLeft_x, fromLocalRight_x);

			Vector2 uvA = new Vector2(0, horizontalDistFromLeft);
			Vector2 uvB = new Vector2(ratioIntersection1, 0);

			verticesSlice1[0] = clip1;
			verticesSlice1[1] = vertices[0];
			verticesSlice1[2] = pointClip1;

			uvsSlice1[0] = ComputeUV(sprdef, uvB);
			uvsSlice1[1] = uvs[0];
			uvsSlice1[2] = ComputeUV(sprdef, uvA);

			verticesSlice2[0] = vertices[1];
			verticesSlice2[1] = clip1;
			verticesSlice2[2] = pointClip1;
			verticesSlice2[3] = vertices[2];
			verticesSlice2[4] = vertices[3];

			uvsSlice2[0] = uvs[1];
			uvsSlice2[1] = uvsSlice1[0];
			uvsSlice2[2] = uvsSlice1[2];
			uvsSlice2[3] = uvs[2];
			uvsSlice2[4] = uvs[3];

			sliceCenterSum = pointClip1 + clip1;
			slice1IsAtLeft = Matht.IsInLeftSide(localSliceP1, localSliceP2, vertices[0]) > 0f;
		}
		else if(intersectionClip2 && intersectionDiagonal)
		{
			// Top and right cut: slice1 is the triangle at top-right corner 3. refA lies on the
			// right edge (x 1) at the height of the right-edge hit.
			float horizontalDistFromLeft = Matht.LinearInterpolation(pointClip2.y, fromLocalBottom_y, fromLocalTop_y);
			float diff = Matht.LinearInterpolation(clip2.x, fromLocalLeft_x, fromLocalRight_x);
			
			Vector2 refA = new Vector2(1, horizontalDistFromLeft);
			Vector2 refB = new Vector2(diff, 1);
			
			
			verticesSlice1[0] = clip2;
			verticesSlice1[1] = vertices[3];
			verticesSlice1[2] = pointClip2;
			uvsSlice1[0] = ComputeUV(sprdef, refB);
			uvsSlice1[1] = uvs[3];
			uvsSlice1[2] = ComputeUV(sprdef, refA);

			verticesSlice2[0] = vertices[2];
			verticesSlice2[1] = clip2;
			verticesSlice2[2] = pointClip2;
			verticesSlice2[3] = vertices[1];
			verticesSlice2[4] = vertices[0];
			uvsSlice2[0] = uvs[2];
			uvsSlice2[1] = uvsSlice1[0];
			uvsSlice2[2] = uvsSlice1[2];
			uvsSlice2[3] = uvs[1];
			uvsSlice2[4] = uvs[0];

			sliceCenterSum = clip2 + pointClip2;
			slice1IsAtLeft = Matht.IsInLeftSide(localSliceP1, localSliceP2, vertices[3]) > 0;
		}
		else if(intersectionClip1 && intersectionDiagonal)
		{
			// Bottom and right cut: slice1 is the triangle at bottom-right corner 1, with refB on
			// the bottom edge and refA on the right edge.
			float horizontalDistFromLeft = Matht.LinearInterpolation(pointClip2.y, fromLocalBottom_y, fromLocalTop_y);
			float diff = Matht.LinearInterpolation(clip1.x, fromLocalLeft_x, fromLocalRight_x);
			
			Vector2 refA = new Vector2(1, horizontalDistFromLeft);
			Vector2 refB = new Vector2(diff, 0);
			
			verticesSlice1[0] = pointClip2;
			verticesSlice1[1] = vertices[1];
			verticesSlice1[2] = clip1;
			uvsSlice1[0] = ComputeUV(sprdef, refA);
			uvsSlice1[1] = uvs[1];
			uvsSlice1[2] = ComputeUV(sprdef, refB);
			
			verticesSlice2[0] = vertices[3];
			verticesSlice2[1] = pointClip2;
			verticesSlice2[2] = clip1;
			verticesSlice2[3] = vertices[0];
			verticesSlice2[4] = vertices[2];
			uvsSlice2[0] = uvs[3];
			uvsSlice2[1] = uvsSlice1[0];
			uvsSlice2[2] = uvsSlice1[2];
			uvsSlice2[3] = uvs[0];
			uvsSlice2[4] = uvs[2];

			sliceCenterSum = pointClip2 + clip1;
			slice1IsAtLeft = Matht.IsInLeftSide(localSliceP1, localSliceP2, vertices[1]) > 0;
		}
		else if(intersectionVertical)
		{
			// Left and right cut: slice1 is the lower quad (0, 1, left hit, right hit) and slice2
			// is the upper quad. Both follow the bottom-left, bottom-right, top-left, top-right
			// order that the reused triangles expect.
			float horizontalDistFromLeft = Matht.LinearInterpolation(pointClip1.y, fromLocalBottom_y, fromLocalTop_y);
			float h2 = Matht.LinearInterpolation(pointClip2.y, fromLocalBottom_y, fromLocalTop_y);

			Vector2 uvdist1 = new Vector2(0, horizontalDistFromLeft);
			Vector2 uvdist2 = new Vector2(1, h2);

			verticesSlice1[0] = vertices[0];
			verticesSlice1[1] = vertices[1];
			verticesSlice1[2] = pointClip1;
			verticesSlice1[3] = pointClip2;
			uvsSlice1[0] = uvs[0];
			uvsSlice1[1] = uvs[1];
			uvsSlice1[2] = ComputeUV(sprdef, uvdist1);
			uvsSlice1[3] = ComputeUV(sprdef, uvdist2);

			verticesSlice2[0] = pointClip1;
			verticesSlice2[1] = pointClip2;
			verticesSlice2[2] = vertices[2];
			verticesSlice2[3] = vertices[3];
			uvsSlice2[0] = uvsSlice1[2];
			uvsSlice2[1] = uvsSlice1[3];
			uvsSlice2[2] = uvs[2];
			uvsSlice2[3] = uvs[3];

			sliceCenterSum = pointClip2 + pointClip1;
			slice1IsAtLeft = Matht.IsInLeftSide(localSliceP1, localSliceP2, vertices[0]) > 0;
		}
		else
		{
			// With the bottom and top hits, slice1 is the left quad (0, bottom hit, 2, top hit)
			// and slice2 is the right quad, again in the mesh's corner order. The cut UVs sit at y
			// 0 and y 1.
			float verticalDistFromBottom = Matht.LinearInterpolation(clip1.x, fromLocalLeft_x, fromLocalRight_x);
			float verticalDistFromBottom2 = Matht.LinearInterpolation(clip2.x, fromLocalLeft_x, fromLocalRight_x);

			Vector2 uvA = new Vector2(verticalDistFromBottom, 0);
			Vector2 uvB = new Vector2(verticalDistFromBottom2, 1);
				
			verticesSlice1[0] = vertices[0];
			verticesSlice1[1] = clip1;
			verticesSlice1[2] = vertices[2];
			verticesSlice1[3] = clip2;
			uvsSlice1[0] = uvs[0];
			uvsSlice1[1] = ComputeUV(sprdef, uvA);
			uvsSlice1[2] = uvs[2];
			uvsSlice1[3] = ComputeUV(sprdef, uvB);

			verticesSlice2[0] = clip1;
			verticesSlice2[1] = vertices[1];
			verticesSlice2[2] = clip2;
			verticesSlice2[3] = vertices[3];
			uvsSlice2[0] = uvsSlice1[1];
			uvsSlice2[1] = uvs[1];
			uvsSlice2[2] = uvsSlice1[3];
			uvsSlice2[3] = uvs[3];

			sliceCenterSum = clip1 + clip2;
			slice1IsAtLeft = Matht.IsInLeftSide(localSliceP1, localSliceP2, vertices[0]) > 0;
		}
		return true;
	}	

	/// <summary>
	/// Replaces a listed id with another id plus the ETransformation that goes with it, so several
	/// ids share one target id. Example: 4, 32 and 128 all become 1, with Rotate90, Rotate270 and
	/// Rotate180 respectively. Ids that are not listed keep their value, and trs is always
	/// assigned.
	/// </summary>
	public static void RemoveDuplicateNeighboor(ref int id, out ETransformation trs)
	{
		switch(id)
		{
			case 4: id = 1; trs = ETransformation.Rotate90; break; 	// 1  0 (L + B+ L- B-)
			case 8: id = 2; trs = ETransformation.Rotate270; break;	// 2  0 (B+ L+ B- L-)
		
			case 6: id = 3; trs = ETransformation.HorizontalReversed; break;						// 3  0 (R+- B+- L+- B-+)
			case 9: id = 3; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;	// 3  Rot90 (B+- R+- R-+ B-+)

			// In this table each entry carries at most one rotation, and VerticalReversed only
			// ever appears alone, so the flag precedence in ComputeVertex never drops a flag from
			// these results.
			case 16: id = 2; trs = ETransformation.Rotate90; break;
			case 17: id = 12; trs = ETransformation.HorizontalReversed; break;
			case 18: id = 10; trs = ETransformation.Rotate90; break;
			case 19: id = 14; trs = ETransformation.HorizontalReversed; break;
			case 20: id = 3; trs = ETransformation.Rotate90; break;
			case 21: id = 13; trs = ETransformation.HorizontalReversed; break;
			case 22: id = 11; trs = ETransformation.Rotate90; break;
			case 23: id = 15; trs = ETransformation.HorizontalReversed; break;
			case 28: id = 25; trs = ETransformation.HorizontalReversed; break;
			case 30: id = 27; trs = ETransformation.HorizontalReversed; break;
			case 32: id = 1; trs = ETransformation.Rotate270; break;
			case 33: id = 5; trs = ETransformation.Rotate270; break;
			case 34: id = 12; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 35: id = 13; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 40: id = 3; trs = ETransformation.Rotate270; break;
			case 41: id = 7; trs = ETransformation.Rotate270; break;
			case 42: id = 14; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 43: id = 15; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 44: id = 38; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 45: id = 39; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 48: id = 12; trs = ETransformation.Rotate180; break;
			case 52: id = 38; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 56: id = 25; trs = ETransformation.VerticalReversed; break;

			case 64: id = 2; trs = ETransformation.Rotate180; break;
			case 65: id = 12; trs = ETransformation.Rotate270; break;
			case 66: id = 24; trs = ETransformation.Rotate90; break;
			case 67: id = 25; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 68: id = 12; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 69: id = 49; trs = ETransformation.Rotate90; break;
			case 70: id = 25; trs = ETransformation.Rotate90; break;
			case 71: id = 57; trs = ETransformation.Rotate90; break;
			case 72: id = 10; trs = ETransformation.Rotate270; break;
			case 73: id = 14; trs = ETransformation.Rotate270; break;
			case 74: id = 26; trs = ETransformation.Rotate270; break;
			case 75: id = 27; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 76: id = 50; trs = ETransformation.Rotate180; break;
			case 77: id = 51; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 78: id = 58; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 79: id = 59; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 80: id = 10; trs = ETransformation.Rotate180; break;
			case 81: id = 50; trs = ETransformation.Rotate90; break;
			case 82: id = 26; trs = ETransformation.Rotate90; break;
			case 83: id = 58; trs = ETransformation.Rotate90; break;
			case 84: id = 14; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 85: id = 51; trs = ETransformation.Rotate90; break;
			case 86: id = 27; trs = ETransformation.Rotate90; break;
			case 87: id = 59; trs = ETransformation.Rotate90; break;
			case 88: id = 26; trs = ETransformation.Rotate180; break;
			case 89: id = 58; trs = ETransformation.VerticalReversed; break;
			case 92: id = 58; trs = ETransformation.Rotate180; break;
			case 94: id = 91; trs = ETransformation.Rotate90; break;
			case 96: id = 3; trs = ETransformation.VerticalReversed; break;
			case 97: id = 13; trs = ETransformation.Rotate270; break;
			case 98: id = 25; trs = ETransformation.Rotate270; break;
			case 99: id = 29; trs = ETransformation.Rotate270; break;
			case 100: id = 38; trs = ETransformation.Rotate180; break;
			case 101: id = 53; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 102: id = 60; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 103: id = 61; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 104: id = 11; trs = ETransformation.Rotate270; break;
			case 105: id = 15; trs = ETransformation.Rotate270; break;
			case 106: id = 27; trs = ETransformation.Rotate270; break;
			case 107: id = 31; trs = ETransformation.Rotate270; break;
			case 108: id = 54; trs = ETransformation.Rotate180; break;
			case 109: id = 55; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 110: id = 62; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 111: id = 63; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 112: id = 14; trs = ETransformation.Rotate180; break;
			case 113: id = 51; trs = ETransformation.VerticalReversed; break;
			case 114: id = 58; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 115: id = 93; trs = ETransformation.Rotate270; break;
			case 116: id = 46; trs = ETransformation.Rotate180; break;
			case 118: id = 62; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 120: id = 27; trs = ETransformation.VerticalReversed; break;
			case 121: id = 59; trs = ETransformation.VerticalReversed; break;
			case 122: id = 91; trs = ETransformation.Rotate270; break;
			case 123: id = 95; trs = ETransformation.Rotate270; break;
			case 124: id = 62; trs = ETransformation.Rotate180; break;
			case 125: id = 119; trs = ETransformation.Rotate90 | ETransformation.HorizontalReversed; break;
			case 128: id = 1; trs = ETransformation.Rotate180; break;
			case 129: id = 36; trs = ETransformation.Rotate90; break;
			case 130: id = 12; trs = ETransformation.Rotate90; break;
			case 131: id = 38; trs = ETransformation.HorizontalReversed; break;
			case 132: id = 5; trs = ETransformation.Rotate90; break;
			case 133: id = 37; trs = ETransformation.Rotate90; break;
			case 134: id = 13; trs = ETransformation.Rotate90; break;
			case 135: id = 39; trs = ETransformation.HorizontalReversed; break;
			case 136: id = 12; trs = ETransformation.VerticalReversed; break;
			case 137: id = 38; trs = ETransformation.Rotate270; break;
			case 138: id = 50; trs = ETransformation.Rotate270; break;
			case 139: id = 54; trs = ETransformation.Rotate270; break;
			case 140: id = 49; trs = ETransformation.Rotate180; break;
			case 141: id = 53; trs = ETransformation.HorizontalReversed; break;
			case 142: id = 51; trs = ETransformation.HorizontalReversed; break;
			case 143: id = 55; trs = ETransformation.HorizontalReversed; break;
			case 144: id = 3; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 145: id = 38; trs = ETransformation.Rotate90; break;
			case 146: id = 14; trs = ETransformation.Rotate90; break;
			case 147: id = 46; trs = ETransformation.Rotate90; break;
			case 148: id = 7; trs = ETransformation.Rotate90; break;
			case 149: id = 39; trs = ETransformation.Rotate90; break;
			case 150: id = 15; trs = ETransformation.Rotate90; break;
			case 151: id = 47; trs = ETransformation.Rotate90; break;
			case 152: id = 25; trs = ETransformation.Rotate180; break;
			case 154: id = 58; trs = ETransformation.HorizontalReversed; break;
			case 155: id = 62; trs = ETransformation.HorizontalReversed; break;
			case 156: id = 57; trs = ETransformation.Rotate180; break;
			case 157: id = 61; trs = ETransformation.HorizontalReversed; break;
			case 158: id = 59; trs = ETransformation.HorizontalReversed; break;
			case 159: id = 63; trs = ETransformation.HorizontalReversed; break;
			case 160: id = 5; trs = ETransformation.Rotate180; break;
			case 161: id = 37; trs = ETransformation.Rotate270; break;
			case 162: id = 49; trs = ETransformation.Rotate270; break;
			case 163: id = 53; trs = ETransformation.Rotate270; break;
			case 164: id = 37; trs = ETransformation.Rotate180; break;
			case 166: id = 53; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 168: id = 13; trs = ETransformation.VerticalReversed; break;
			case 169: id = 39; trs = ETransformation.Rotate270; break;
			case 170: id = 51; trs = ETransformation.Rotate270; break;
			case 171: id = 55; trs = ETransformation.Rotate270; break;
			case 172: id = 53; trs = ETransformation.Rotate180; break;
			case 173: id = 167; trs = ETransformation.Rotate270; break;
			case 174: id = 117; trs = ETransformation.Rotate180; break;
			case 176: id = 13; trs = ETransformation.Rotate180; break;
			case 177: id = 53; trs = ETransformation.VerticalReversed; break;
			case 178: id = 51; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 179: id = 117; trs = ETransformation.Rotate270; break;
			case 180: id = 39; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 181: id = 167; trs = ETransformation.Rotate90; break;
			case 182: id = 55; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 183: id = 175; trs = ETransformation.Rotate90; break;
			case 184: id = 29; trs = ETransformation.Rotate180; break;
			case 185: id = 61; trs = ETransformation.VerticalReversed; break;
			case 186: id = 93; trs = ETransformation.Rotate180; break;
			case 187: id = 119; trs = ETransformation.Rotate270; break;
			case 188: id = 61; trs = ETransformation.Rotate180; break;
			case 190: id = 119; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 192: id = 3; trs = ETransformation.Rotate180; break;
			case 193: id = 38; trs = ETransformation.VerticalReversed; break;
			case 194: id = 25; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 195: id = 60; trs = ETransformation.Rotate90; break;
			case 196: id = 13; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 197: id = 53; trs = ETransformation.Rotate90; break;
			case 198: id = 29; trs = ETransformation.Rotate90; break;
			case 199: id = 61; trs = ETransformation.Rotate90; break;
			case 200: id = 14; trs = ETransformation.VerticalReversed; break;
			case 201: id = 46; trs = ETransformation.Rotate270; break;
			case 202: id = 58; trs = ETransformation.Rotate270; break;
			case 203: id = 62; trs = ETransformation.Rotate270; break;
			case 204: id = 51; trs = ETransformation.Rotate180; break;
			case 205: id = 117; trs = ETransformation.Rotate90; break;
			case 206: id = 93; trs = ETransformation.Rotate90; break;
			case 207: id = 119; trs = ETransformation.HorizontalReversed; break;
			case 208: id = 11; trs = ETransformation.Rotate180; break;
			case 209: id = 54; trs = ETransformation.Rotate90; break;
			case 210: id = 27; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 211: id = 62; trs = ETransformation.Rotate90; break;
			case 212: id = 15; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 213: id = 55; trs = ETransformation.Rotate90; break;
			case 214: id = 31; trs = ETransformation.Rotate90; break;
			case 215: id = 63; trs = ETransformation.Rotate90; break;
			case 216: id = 27; trs = ETransformation.Rotate180; break;
			case 217: id = 62; trs = ETransformation.VerticalReversed; break;
			case 218: id = 91; trs = ETransformation.Rotate180; break;
			case 219: id = 126; trs = ETransformation.Rotate90; break;
			case 220: id = 59; trs = ETransformation.Rotate180; break;
			case 221: id = 119; trs = ETransformation.Rotate90; break;
			case 222: id = 95; trs = ETransformation.Rotate90; break;
			case 223: id = 127; trs = ETransformation.Rotate90; break;
			case 224: id = 7; trs = ETransformation.Rotate180; break;
			case 225: id = 39; trs = ETransformation.VerticalReversed; break;
			case 226: id = 57; trs = ETransformation.Rotate270; break;
			case 227: id = 61; trs = ETransformation.Rotate270; break;
			case 228: id = 39; trs = ETransformation.Rotate180; break;
			case 229: id = 167; trs = ETransformation.Rotate180; break;
			case 230: id = 61; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 231: id = 189; trs = ETransformation.Rotate90; break;
			case 232: id = 15; trs = ETransformation.VerticalReversed; break;
			case 233: id = 47; trs = ETransformation.Rotate270; break;
			case 234: id = 59; trs = ETransformation.Rotate270; break;
			case 235: id = 63; trs = ETransformation.Rotate270; break;
			case 236: id = 55; trs = ETransformation.Rotate180; break;
			case 237: id = 175; trs = ETransformation.Rotate270; break;
			case 238: id = 119; trs = ETransformation.Rotate180; break;
			case 239: id = 191; trs = ETransformation.Rotate270; break;
			case 240: id = 15; trs = ETransformation.Rotate180; break;
			case 241: id = 55; trs = ETransformation.VerticalReversed; break;
			case 242: id = 59; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 243: id = 119; trs = ETransformation.VerticalReversed; break;
			case 244: id = 47; trs = ETransformation.Rotate180; break;
			case 245: id = 175; trs = ETransformation.Rotate180; break;
			case 246: id = 63; trs = ETransformation.Rotate270 | ETransformation.HorizontalReversed; break;
			case 247: id = 191; trs = ETransformation.Rotate90; break;
			case 248: id = 31; trs = ETransformation.Rotate180; break;
			case 249: id = 63; trs = ETransformation.VerticalReversed; break;
			case 250: id = 95; trs = ETransformation.Rotate180; break;
			case 251: id = 127; trs = ETransformation.Rotate270; break;
			case 252: id = 63; trs = ETransformation.Rotate180; break;
			case 253: id = 191; trs = ETransformation.Rotate180; break;
			case 254: id = 127; trs = ETransformation.Rotate180; break;

			// Unlisted ids, including any above 254 or below 0, fall through here. The id keeps
			// its value and trs is None, which ComputeVertex treats as no change.
			default: trs = ETransformation.None; break;
		}
	}

	private static Vector3 ComputeVertex(tk2dBaseSprite sprite, tk2dSpriteDefinition def, int vertexId, Vector3 vertexFactor, ETransformation trs)
	{
		// Takes the definition's stored position for vertexId. An id outside the positions array
		// throws.
		Vector3 pos = def.positions[vertexId];
		return ComputeVertex(sprite, pos, vertexFactor, trs);
	}

	/// <summary>
	/// The order is rotate, then mirror, then scale. At most one rotation about Vector3.back is
	/// applied via Matht.RotateVector; then X is negated for HorizontalReversed, or else Y for
	/// VerticalReversed. Example: Rotate90 | HorizontalReversed rotates first and then negates the
	/// rotated x.
	/// </summary>
	private static Vector3 ComputeVertex(tk2dBaseSprite sprite, Vector3 vertexPosition, Vector3 vertexFactor, ETransformation trs)
	{
		if((trs & ETransformation.Rotate90) != 0)
			Matht.RotateVector(ref vertexPosition, Vector3.back, 90f);
		else if((trs & ETransformation.Rotate180) != 0)
			Matht.RotateVector(ref vertexPosition, Vector3.back, 180f);
		else if((trs & ETransformation.Rotate270) != 0)
			Matht.RotateVector(ref vertexPosition, Vector3.back, 270f);

		if((trs & ETransformation.HorizontalReversed) != 0)
			vertexPosition.x = -vertexPosition.x;
		else if((trs & ETransformation.VerticalReversed) != 0)
			vertexPosition.y = -vertexPosition.y;

		// vertexFactor is first multiplied in X and Y by the sprite's scale, and the combined
		// factor then scales the position, so sprite.scale always applies on top of the caller's
		// factor.
		vertexFactor = Matht.ScaleXY(vertexFactor, sprite.scale);
		vertexPosition = Matht.ScaleXY(vertexPosition, vertexFactor);
		return vertexPosition;
	}

	/// <summary>
	/// Finds the corner of the untrimmed box for vertexId. It then offsets the transformed trimmed
	/// vertex by the gap between that corner and the stored position.
	/// </summary>
	private static Vector3 ComputeUntrimmedVertex(tk2dBaseSprite sprite, tk2dSpriteDefinition def, int vertexId, Vector3 vertexFactors, ETransformation trs)
	{
		Vector3 center = def.untrimmedBoundsData[0];
		// size holds half the untrimmed size in X and Y, so center ± size gives the corners: 0
		// (-,-), 1 (+,-), 2 (-,+), 3 (+,+). Any other id throws ArgumentOutOfRangeException.
		Vector3 size = Matht.ScaleXY(def.untrimmedBoundsData[1], 0.5f);
		Vector3 verticeUntrimmedBounds;

		// Computes the vertice position untrimmed (computes the 4 refs point of the non-trimmed sprite (cf Unity debug informations)).
		if(vertexId == 0)
			verticeUntrimmedBounds = new Vector3(	center.x - size.x,
				                                	center.y - size.y,
				                                	0f);
		else if(vertexId == 1)
			verticeUntrimmedBounds = new Vector3(	center.x + size.x,
				                                	center.y - size.y,
				                                	0f);
		else if(vertexId == 2)
			verticeUntrimmedBounds = new Vector3(	center.x - size.x,
				                                	center.y + size.y,
				                                	0f);
		else if(vertexId == 3)
			verticeUntrimmedBounds = new Vector3(	center.x + size.x,
				                                	center.y + size.y,
				                                	0f);
		else
			throw new ArgumentOutOfRangeException("vertexId", "vertexId is a range between 0 and 3 included");

		Vector3 positionByCenter = def.positions[vertexId];
		// The gap is taken before the transform. Example: center (0,0) and size (4,2) put corner 0
		// at (-2,-1); with a stored position of (-1.5,-0.5), the gap is (-0.5,-0.5).
		Vector3 posUntrimmedDif = Matht.SubstractXY(verticeUntrimmedBounds, positionByCenter);

		positionByCenter = ComputeVertex(sprite, positionByCenter, vertexFactors, trs);	// Apply transformation to changes
		// The gap is added after ComputeVertex, so it is not rotated, mirrored or scaled along
		// with the vertex.
		return Matht.AddXY(positionByCenter, posUntrimmedDif);
	}
#endregion

#endregion
}
