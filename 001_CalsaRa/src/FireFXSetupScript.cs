/// <summary>
/// Fire FX setup script
/// Will be added to the 'Fire Effect' Monster in order to check FX parameters 
/// </summary>

using UnityEngine;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Data;

/// <summary>
/// Spawns one disabled enemy per sprite type with a fire FX and a grapnel FX attached, lets the
/// user touch-select FXs and adjust their scale with on-screen buttons, and writes the resulting
/// values to a config text file.
/// </summary>
public sealed class FireFXSetupScript : XKBehaviour
{
	// Constants
	private const int c_EnemiesCount = 8;
	private const string c_PathToAIPrefabs = "Prefabs/Gameplay/AIs/";
	private const string c_Filename = "FxConfig.txt";
	/// <summary>
	/// Enemies are laid out in a row at x = c_BasePosX + c_Decal * i and y = c_PosY, so index 3
	/// sits at x = 330, y = 200.
	/// </summary>
	private const float c_Decal = 100f;
	private const float c_BasePosX = 30f;
	private const float c_PosY = 200f;
	/// <summary>
	/// Step added or removed by each plus or minus press in ChangeLevelZone.
	/// </summary>
	private const float c_Threshold = 0.1f;
	private const string c_SwitchToFire = "Switch to Fire fx";
	private const string c_SwitchToGrapnel = "Switch to Grapnel fx";
	// Attributes
	private Uninput m_Uninput = null;
	private TouchManager m_TouchManager = null;
	private Tk2dMovableSprite m_Selection = null;
	private Rect m_Rect;
	private string m_ButtonLabel = null;
	private bool m_GrapnelEnable = false;
	/// <summary>
	/// These three lists run in parallel: index i in each refers to the same sprite type, which
	/// SaveParameters relies on when exporting.
	/// </summary>
	private readonly List<Enemy> m_AISprites = new List<Enemy>(c_EnemiesCount);
	private readonly List<Tk2dMovableSprite> m_FireSprites = new List<Tk2dMovableSprite>(c_EnemiesCount);
	private readonly List<Tk2dMovableSprite> m_GrapnelSprites = new List<Tk2dMovableSprite>(c_EnemiesCount);
	private string m_Path = null;

	//
	// Unity's Awake
	//
	protected override void Awake()
	{
		base.Awake();
		// The Uninput instance is pumped by hand in Update.
		Singleton<Uninput>.GetInstance(out m_Uninput);
		MonoBehaviourPersistantSingleton<TouchManager>.GetInstance(out m_TouchManager);
		// Statically
		new EnemyStatsManager();
		XKLog.EnableLogType("Error", true);
		XKLog.EnableLogType("Errors", true);
		m_Path = Application.dataPath + "/Resources/Config/";
		// Must run before any Tk2dMovableSprite is touched, because OnBeganTouch calls Select on
		// this static reference.
		Tk2dMovableSprite.SetFireFXSetupScript(this);
		string animatedFXPath = string.Format("{0}AnimatedFX", "Prefabs/Gameplay/FXs/");
		for (int i = 0; i < c_EnemiesCount; ++i)
		{
			// The loop index is cast to the enum, so values 0 to c_EnemiesCount - 1 must exist;
			// the enum name forms the prefab path.
			AI.ESpriteType currentType = (AI.ESpriteType)i;
			Enemy enemy = Singleton<JalbeVio.Asset.AssetManager>.Instance.InstantiateResource<Enemy>(string.Format("{0}{1}", c_PathToAIPrefabs, currentType.ToString()));
			// Disabling the Enemy component stops its Unity update callbacks, so only the attached
			// FX sprites stay live.
			enemy.enabled = false;
			Transform AITransform = enemy.transform;
			AITransform.position = new Vector3(c_BasePosX + c_Decal * i, c_PosY, 0f);
			m_AISprites.Add(enemy);
			// As Child
			AnimatedSprite burn = Singleton<JalbeVio.Asset.AssetManager>.Instance.InstantiateResource<AnimatedSprite>(animatedFXPath);
			Transform spriteTransform = burn.transform;
			spriteTransform.parent = AITransform;
			// The fire FX is placed in the enemy's local space and rotated 270 degrees around Z,
			// while the grapnel FX below is placed at a world position.
			spriteTransform.localPosition = enemy.BurnLocalPos;
			spriteTransform.localRotation = Quaternion.Euler(0, 0, 270);
			tk2dBaseSprite sprite = burn.Sprite;
			sprite.scale = enemy.BurnScale;
			m_FireSprites.Add(new Tk2dMovableSprite(sprite));
			// As Child
			burn = Singleton<JalbeVio.Asset.AssetManager>.Instance.InstantiateResource<AnimatedSprite>(animatedFXPath);
			spriteTransform = burn.transform;
			spriteTransform.parent = AITransform;
			spriteTransform.position = enemy.HitableCenter;
			sprite = burn.Sprite;
			sprite.scale = enemy.GrapnelScale;
			m_GrapnelSprites.Add(new Tk2dMovableSprite(sprite));
		}
		m_Rect = new Rect(10f, 10f, 800f, 400f);
	}

	//
	// Unity's Start
	//
	protected override void Start()
	{
		base.Start();
		// Fire mode is the start state: fire sprites are active and registered as touchables,
		// grapnel sprites are hidden.
		SwitchToFire();
		for (int i = 0; i < c_EnemiesCount; ++i)
		{
			m_FireSprites[i].SpriteAnimator.Play("Fire");
			m_GrapnelSprites[i].SpriteAnimator.Play("GrapnelFlash");
		}
	}

	//
	// Unity's Update
	//
	protected override void Update()
	{
		base.Update();
		((XKObject)m_Uninput).Update();
		for (int i = 0; i < c_EnemiesCount; ++i)
		{
			// Only fire sprites are updated, so only they follow a drag; grapnel sprites can be
			// selected and scaled but not moved, matching SaveParameters, which exports their
			// scale alone.
			m_FireSprites[i].Update();
		}
	}

	//
	// Unity's OnGUI
	//
	private void OnGUI()
	{
		#region Begin
		GUILayout.BeginArea(m_Rect);
		#endregion
		#region Functions
		if (GUILayout.Button(m_ButtonLabel))
		{
			m_GrapnelEnable = !m_GrapnelEnable;
			// Clearing the selection keeps a sprite from the now hidden set from staying editable.
			m_Selection = null;
			if (m_GrapnelEnable)
			{
				SwitchToGrapnel();
			}
			else
			{
				SwitchToFire();
			}
		}
		if (GUILayout.Button("Save parameters"))
		{
			SaveParameters();
		}
		if (null != m_Selection)
		{
			// Label
			GUILayout.Label(string.Format("Selected: {0}", m_Selection.Sprite.transform.parent.name));
			// Scale
			float scaleX = m_Selection.Sprite.scale.x;
			float scaleY = m_Selection.Sprite.scale.y;
			GUILayout.BeginHorizontal();
			GUILayout.Label("Scale X");
			GUILayout.FlexibleSpace();
			// Scale is clamped at zero, so 0.05 minus the 0.1 step gives -0.05, which becomes 0.
			scaleX = Mathf.Max(0f, ChangeLevelZone(scaleX));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Scale Y");
			GUILayout.FlexibleSpace();
			scaleY = Mathf.Max(0f, ChangeLevelZone(scaleY));
			GUILayout.EndHorizontal();
			// Z scale is reset to 1 on every GUI pass while a sprite is selected.
			m_Selection.Sprite.scale = new Vector3(scaleX, scaleY, 1f);
		}
		#endregion
		#region End
		GUILayout.EndArea();
		#endregion
	}

	//
	// Select a sprite to edit
	//
	public void Select(Tk2dMovableSprite sprite)
	{
		m_Selection = sprite;
	}

	//
	// Minus / value / plus controls for a scale
	//
	private float ChangeLevelZone(float scale)
	{
		#region Minus button
		GUILayout.Space(10f);
		if (GUILayout.Button("-"))
		{
			scale -= c_Threshold;
		}
		#endregion
		GUILayout.Space(10f);
		// Shown with one decimal only, so a scale of 1.25 displays as 1.3 while the stored value
		// keeps full precision.
		GUILayout.Label(scale.ToString("f1"));
		GUILayout.Space(10f);
		#region Plus button
		if (GUILayout.Button("+"))
		{
			scale += c_Threshold;
		}
		#endregion
		return scale;
	}

	//
	// Export the FX parameters to the config file
	//
	private void SaveParameters()
	{
		// Builds records joined by '#', each holding the type name, fire local position, fire
		// scale and grapnel scale separated by ';'.
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		bool first = true;
		for (int i = 0; i < c_EnemiesCount; ++i)
		{
			#region '#' separator
			// The first flag places '#' between records, never before the first one.
			if (!first)
			{
				sb.Append('#'.ToString());
			}
			#endregion
			AI.ESpriteType currentType = (AI.ESpriteType)i;
			sb.Append(currentType.ToString());
			#region FireData
			Tk2dMovableSprite fireFX = m_FireSprites[i];
			tk2dBaseSprite toExport = fireFX.Sprite;
			sb.Append(';'.ToString());
			sb.Append(Str.ToString(toExport.transform.localPosition));
			sb.Append(';'.ToString());
			sb.Append(Str.ToString(toExport.scale));
			#endregion
			#region GrapnelData
			Tk2dMovableSprite grapnelFX = m_GrapnelSprites[i];
			toExport = grapnelFX.Sprite;
			sb.Append(';'.ToString());
			sb.Append(Str.ToString(toExport.scale));
			#endregion
			#region Update first boolean
			if (first)
			{
				first = false;
			}
			#endregion
		}
		Debug.Log("OUTPUT --- " + sb.ToString());
		// Writes to Application.dataPath/Resources/Config/FxConfig.txt, as m_Path is set in Awake.
		IO.SaveFile(m_Path, c_Filename, sb.ToString());
	}

	//
	// Show grapnel FXs only
	//
	private void SwitchToGrapnel()
	{
		// The button label always names the other mode, the one a press switches to.
		m_ButtonLabel = c_SwitchToFire;
		for (int i = 0; i < m_FireSprites.Count; ++i)
		{
			m_FireSprites[i].Enable = false;
		}
		for (int i = 0; i < m_GrapnelSprites.Count; ++i)
		{
			m_GrapnelSprites[i].Enable = true;
		}
	}

	//
	// Show fire FXs only
	//
	private void SwitchToFire()
	{
		m_ButtonLabel = c_SwitchToGrapnel;
		for (int i = 0; i < m_FireSprites.Count; ++i)
		{
			m_FireSprites[i].Enable = true;
		}
		for (int i = 0; i < m_GrapnelSprites.Count; ++i)
		{
			m_GrapnelSprites[i].Enable = false;
		}
	}
}
