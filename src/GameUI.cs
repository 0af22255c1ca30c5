/*
 * Draws a fixed 320 by 240 immediate-mode GUI, scaled by a whole-number factor and centred in the
 * real window, and supplies the buttons, labels, portraits, bars, dialogs and damage text that
 * other code calls from OnGUI. Awake stores the first instance's atlases, skin and white texture
 * in static fields and destroys any later copy, so the static helpers need Awake to have run
 * first. Update recomputes the scale and centring offset each frame into a matrix that Setup
 * assigns to GUI.matrix. The mouse and input helpers map real screen positions into that same game
 * space and consume matched events, so one click or key press is not handled twice in a pass. Most
 * helpers that tint set GUI.color for their own drawing and put it back to white before returning.
 */
using System;
using System.Linq;
using UnityEngine;

public class GameUI : MonoBehaviour
{
	/// <summary>
	/// Bit flags that can be combined: Silent skips the click sound, Disabled draws an inert box
	/// instead of a button, and Pulse makes the icon's alpha oscillate; Normal is the empty set.
	/// </summary>
	[Flags]
	public enum ButtonOptions
	{
		Normal	= 0,
		Silent	= ( 1 << 0 ),
		Disabled = ( 1 << 1 ),
		Pulse   = ( 1 << 2),
	}

	/// <summary>
	/// Normal lets a profile with a character be clicked, Empty lets an empty slot be clicked, and
	/// Both (3) sets both bits.
	/// </summary>
	[Flags]
	public enum ProfileButtonMode
	{
		None	= 0,
		Normal	= ( 1 << 0 ),
		Empty	= ( 1 << 1 ),
		Both	= ( 1 << 0 ) + (1 << 1),
	}

	/// <summary>
	/// Right and Bottom are separate bits; Both is their sum, 3.
	/// </summary>
	[Flags]
	public enum Justify
	{
		None	= 0,
		Right	= ( 1 << 0 ),
		Bottom	= ( 1 << 1 ),
		Both 	= ( 1 << 0 ) + ( 1 << 1 ),
	}

	public enum DialogResult
	{
		Ok		= 0,
		Cancel	= 1,
	}

	/// <summary>
	/// Virtual screen size; every layout coordinate in this class is in these game pixels before
	/// GUI.matrix scales it.
	/// </summary>
	public const float ScreenWidth = 320.0f;
	public const float ScreenHeight = 240.0f;
	
	/// <summary>
	/// Each value below Count is an index into s_iconIndices, and Count sizes that array, so a new
	/// icon goes before Count and needs its own lookup in InitTexture; Invalid is handled only by
	/// the Button overload that takes options.
	/// </summary>
	public enum IconTypes
	{
		Button		= 0,
		Ok			= 1,
		Cancel		= 2,
		Population	= 3,
		Gold		= 4,
		Wood		= 5,
		Stone		= 6,
		Crystal		= 7,
		Up			= 8,
		Right		= 9,
		Down		= 10,
		Left		= 11,
		LeftTurn	= 12,
		RightTurn	= 13,
		Map			= 14,
		Hourglass	= 15,
		Move		= 16,
		World		= 17,
		Settings	= 18,
		Save		= 19,
		Load		= 20,
		Bug			= 21,
		Attack		= 22,
		Skill		= 23,
		Item		= 24,
		Equipment	= 25,

		Count		= 26,
		Invalid		= -1,
	}
	
	public TextureAtlas IconTextures;
	public TextureAtlas ItemTextures;
	public TextureAtlas PortraitAtlasTexture;
	
	public AudioClip ButtonClick;
	
	public GUISkin UISkin;
	public Texture WhiteTexture;
	public Transform DamageText;
		
	public Color PortraitActiveTintFG;
	public Color PortraitInactiveTintFG;
	public Color PortraitDeadTintFG;
	public Color PortraitActiveTintBG;
	public Color PortraitInactiveTintBG;
	public Color PortraitDeadTintBG;
	
	/// <summary>
	/// The first GameUI to wake; static members such as PortraitAtlas, Click and CreateDamageText
	/// read its inspector fields through it.
	/// </summary>
	private static GameUI Instance;
	private static Texture s_WhiteTexture;
	/// <summary>
	/// Origin of the current GUI group, subtracted in MousePosition so mouse tests use the same
	/// local coordinates as drawing inside the group.
	/// </summary>
	private static Rect s_groupRect = new Rect(0, 0, ScreenWidth, ScreenHeight);
	
	private static TextureAtlas s_itemTexture;
	private static TextureAtlas s_iconTexture;
	/// <summary>
	/// Maps an IconTypes value to an entry index in the icon atlas, filled by InitTexture.
	/// </summary>
	private static int[] s_iconIndices;
	private static GUISkin s_uiSkin;
	
	private static float s_uiScale = 1.0f;
	private static Vector3 s_uiOffset = Vector3.zero;
	private static Matrix4x4 s_uiTransform = Matrix4x4.identity;

	void Awake()
	{
		// Only the first instance sets up the shared statics; a later copy destroys its own
		// GameObject and leaves them untouched.
		if( Instance == null )
		{
			InitTexture( IconTextures, ItemTextures );
			
			s_WhiteTexture = WhiteTexture;			
			s_uiSkin = UISkin;
			
			Instance = this;
			
			// Largest whole scale that still fits both axes, e.g. 1280x720 gives min(4, 3) = 3;
			// Update recomputes it every frame.
			s_uiScale = Mathf.Floor( Mathf.Min( Screen.width / ScreenWidth, Screen.height / ScreenHeight ) );
			Debug.Log( "UI SCALE " + s_uiScale );
			// Point filtering keeps the scaled-up damage text font sharp.
			DamageText.GetComponent<TextMesh>().font.material.mainTexture.filterMode = FilterMode.Point;
		}
		else
		{
			DestroyObject( gameObject );
		}
	}

	public void Update()
	{
		// Integer division floors each ratio, so the UI only grows in whole steps; a window
		// smaller than 320 by 240 in either axis gives a ratio of 0.
		int ratioW = Screen.width / (int)ScreenWidth;
		int ratioH = Screen.height / (int)ScreenHeight;
		
		int ratio = Mathf.Min( ratioW, ratioH );
		
		// Fraction of the window the scaled UI covers; for 1280x720 at ratio 3, vw = 960 / 1280 =
		// 0.75 and vh = 720 / 720 = 1.
		float vw = ScreenWidth * ratio / Screen.width;
		float vh = ScreenHeight * ratio / Screen.height;
		
		// Half the unused space on each side, e.g. (1 - 0.75) * 0.5 * 1280 = 160 pixels of left
		// margin and 0 top margin for 1280x720.
		float x_offset = Mathf.Floor( ( 1.0f - vw ) * 0.5f * Screen.width );
		float y_offset = Mathf.Floor( ( 1.0f - vh ) * 0.5f * Screen.height );
		
		s_uiScale = ratio;
		s_uiOffset = new Vector3( x_offset, y_offset, 0 );
		// Translate-then-scale matrix that Setup hands to GUI.matrix, so game coordinates (x, y)
		// land at offset + scale * (x, y) on screen.
		s_uiTransform = Matrix4x4.TRS( s_uiOffset, Quaternion.identity, new Vector3( s_uiScale, s_uiScale, 1.0f ) );
	}
	
	#region Globals
	
	public static Texture White
	{
		get{ return s_WhiteTexture; }
	}
	
	public static TextureAtlas PortraitAtlas
	{
		// Reads through Instance, so it throws until Awake has run.
		get{ return Instance.PortraitAtlasTexture; }
	}
	
	public static TextureAtlas ItemIcons
	{
		get{ return s_itemTexture; }
	}
	
	public static TextureAtlas Icons
	{
		get{ return s_iconTexture; }
	}
	
	/// <summary>
	/// Must be paired with EndGroup; EndGroup resets to the full screen, not to an enclosing group,
	/// so nested groups leave MousePosition offset by the inner group only.
	/// </summary>
	public static void BeginGroup( Rect gr )
	{
		s_groupRect = gr;
		GUI.BeginGroup( gr );
	}
	
	public static void EndGroup()
	{
		s_groupRect = new Rect( 0, 0, ScreenWidth, ScreenHeight );
		GUI.EndGroup();
	}
	
	public static void InitTexture( TextureAtlas icons, TextureAtlas items )
	{
		s_iconTexture = icons;
		s_itemTexture = items;
		
		// One slot per IconTypes value, each filled by name from the icon atlas below; must run
		// before any icon-based Button or CreateButtonInfo call.
		s_iconIndices = new int[(int)IconTypes.Count];
		
		//Disgusting, but effective.
		s_iconIndices[(int)IconTypes.Button]	= s_iconTexture.FindIndex( "button" );
		// Crystal and Hourglass are looked up under atlas names that differ from their enum names.
		s_iconIndices[(int)IconTypes.Population]= s_iconTexture.FindIndex( "population" );
		s_iconIndices[(int)IconTypes.Gold]	    = s_iconTexture.FindIndex( "gold" );
		s_iconIndices[(int)IconTypes.Wood]	    = s_iconTexture.FindIndex( "wood" );
		s_iconIndices[(int)IconTypes.Stone]	    = s_iconTexture.FindIndex( "stone" );
		s_iconIndices[(int)IconTypes.Crystal]	= s_iconTexture.FindIndex( "gems" );
		s_iconIndices[(int)IconTypes.Ok]	    = s_iconTexture.FindIndex( "ok" );
		s_iconIndices[(int)IconTypes.Cancel]	= s_iconTexture.FindIndex( "cancel" );
		s_iconIndices[(int)IconTypes.Up]	    = s_iconTexture.FindIndex( "up" );
		s_iconIndices[(int)IconTypes.Right]	    = s_iconTexture.FindIndex( "right" );
		s_iconIndices[(int)IconTypes.RightTurn]	= s_iconTexture.FindIndex( "right_turn" );
		s_iconIndices[(int)IconTypes.Down]	    = s_iconTexture.FindIndex( "down" );
		s_iconIndices[(int)IconTypes.Left]	    = s_iconTexture.FindIndex( "left" );
		s_iconIndices[(int)IconTypes.LeftTurn]	= s_iconTexture.FindIndex( "left_turn" );
		s_iconIndices[(int)IconTypes.Map]	    = s_iconTexture.FindIndex( "map" );
		s_iconIndices[(int)IconTypes.Hourglass]	= s_iconTexture.FindIndex( "wait" );
		s_iconIndices[(int)IconTypes.Move]	    = s_iconTexture.FindIndex( "move" );
		s_iconIndices[(int)IconTypes.World]		= s_iconTexture.FindIndex( "world" );
		s_iconIndices[(int)IconTypes.Settings]	= s_iconTexture.FindIndex( "settings" );
		s_iconIndices[(int)IconTypes.Save]		= s_iconTexture.FindIndex( "save" );
		s_iconIndices[(int)IconTypes.Load]		= s_iconTexture.FindIndex( "load" );
		s_iconIndices[(int)IconTypes.Bug]		= s_iconTexture.FindIndex( "bug" );
		s_iconIndices[(int)IconTypes.Attack]	= s_iconTexture.FindIndex( "attack" );
		s_iconIndices[(int)IconTypes.Skill]		= s_iconTexture.FindIndex( "skill" );
		s_iconIndices[(int)IconTypes.Item]		= s_iconTexture.FindIndex( "item" );
		s_iconIndices[(int)IconTypes.Equipment]	= s_iconTexture.FindIndex( "equipment" );
	}
	
	public static float Scale
	{
		get{ return s_uiScale; }
	}

	public static Vector2 MousePosition
	{
		get{
			// Input.mousePosition is in real pixels with the origin at the bottom left; after
			// conversion it is floored to a whole game pixel and made relative to the current
			// group.
			Vector2 realPosition = (Vector2)RealScreenToGame( Input.mousePosition );
			return new Vector2( Mathf.Floor( realPosition.x ) - s_groupRect.x, Mathf.Floor( realPosition.y ) - s_groupRect.y );
		}
	}
	
	//Converts real screen position to game screen position
	public static Vector3 RealScreenToGame( Vector3 pos )
	{
		// Removes the centring margin, divides by the scale and flips y to GUI's top-left origin;
		// e.g. (640, 360) at 1280x720 gives (480, 360) / 3 = (160, 120), then y = 240 - 120 = 120.
		Vector3 flippedPos = pos - s_uiOffset;
		flippedPos /= Scale;
		flippedPos.y = ScreenHeight - flippedPos.y;

		return flippedPos;
	}
	
	#endregion
	
	#region Constants
	
	private const float s_profileImageWidth = 40.0f;
	private const float s_profileImageHeight = 40.0f;
	
	public static float ProfileImageWidth
	{
		get{ return s_profileImageWidth; }
	}
	
	public static float ProfileImageHeight
	{
		get{ return s_profileImageHeight; }
	}
	
	/// <summary>
	/// 40 game pixels, the same as the portrait image width.
	/// </summary>
	public static float ProfileWidth
	{
		get
		{
			return BattleProfileWidth;
		}
	}

	public static float ProfileHeight
	{
		get
		{
			return ProfileImageHeight;
		}
	}
	
	public static float ProfilePadding
	{
		get
		{
			return 4;
		}
	}

	public static float BattleProfileWidth
	{
		get
		{
			return ProfileImageWidth;
		}
	}

	/// <summary>
	/// 40 pixels of portrait plus 20 pixels shared by the HP and MP bars, 60 in all.
	/// </summary>
	public static float BattleProfileHeight
	{
		get
		{
			return ProfileImageHeight + ProfileImageHeight / 2;
		}
	}
	
	public static float ButtonWidth
	{
		get{ return 36; }
	}
	
	public static float ButtonHeight
	{
		get{ return 36; }
	}
	
	public static float ButtonSpacing
	{
		get
		{
			return 4;
		}
	}
	
	private static float LabelSpacing
	{
		get
		{
			return 16;
		}
	}
	
	#endregion
	
	#region Functions
	
	/// <summary>
	/// Call at the start of OnGUI, before drawing, so coordinates are in game space using the
	/// transform from the latest Update.
	/// </summary>
	public static void Setup()
	{
		GUI.matrix = s_uiTransform;
		GUI.skin = s_uiSkin;
	}
	
	public static void Click()
	{
		// Plays through the AudioSource on the first instance's GameObject.
		Instance.audio.PlayOneShot( Instance.ButtonClick );
	}	
	
	public static bool DrawProfile( Character c, float x, float y )
	{
		// The overloads fill defaults in turn: clickable when a character is present, enabled, and
		// the character's own portrait background.
		return DrawProfile( c, x, y, ProfileButtonMode.Normal );
	}
	
	public static bool DrawProfile( Character c, float x, float y, ProfileButtonMode buttonMode )
	{
		return DrawProfile( c, x, y, buttonMode, true );
	}
	
	public static bool DrawProfile( Character c, float x, float y, ProfileButtonMode buttonMode, bool enabled )
	{
		return DrawProfile( c, x, y, buttonMode, enabled, null );
	}
	
	public static bool DrawProfile( Character c, float x, float y, ProfileButtonMode buttonMode, bool enabled , TextureAtlasEntry bg )
	{
		// 40 by 40; used both for drawing and for the hover test.
		Rect profileRect = new Rect(x, y, ProfileWidth, ProfileHeight );
		
		if( c == null )
		{
			// An empty slot is a clickable blank button only when the Empty bit is set; otherwise
			// an inert box is drawn and false is returned.
			if( ( buttonMode & ProfileButtonMode.Empty ) == ProfileButtonMode.Empty )
			{
				if( GUI.Button( profileRect, string.Empty ) )
				{
					Click();
					return true;
				}
				return false;
			}
			else
			{
				GUI.Box( profileRect, string.Empty );
				return false;
			}
		}
		
		// The inactive tint stays in effect for both the background and the portrait until
		// GUI.color is reset at the end.
		if( !enabled )
		{
			GUI.color = Instance.PortraitInactiveTintBG;
		}
		
		// Without an explicit background entry, the character's background is resolved once from
		// its portrait and cached on the character; an explicit entry is drawn from the icon atlas
		// instead.
		if( bg == null )
		{
			if( c.PortraitBackground == null ){ c.PortraitBackground = PortraitGenerator.GetBackground( c.Portrait ); }
			GUI.DrawTextureWithTexCoords( profileRect, PortraitAtlas.Texture, c.PortraitBackground.UvRect );
		}
		else
		{
			GUI.DrawTextureWithTexCoords( profileRect, Icons.Texture, bg.UvRect );
		}
		
		// The generated portrait is cached on the character, so it is built only on the first
		// draw.
		if( c.PortraitTexture == null ){ c.PortraitTexture = PortraitGenerator.GeneratePortrait( c.Portrait ); }
		GUI.DrawTexture( profileRect, c.PortraitTexture );
		
		bool result = false;
		
		// Clicks are detected by hand rather than with GUI.Button; GetMouseButtonUp is tested last
		// so the mouse-up event is consumed only when the mode allows a click and the pointer is
		// inside.
		if( ( buttonMode & ProfileButtonMode.Normal ) == ProfileButtonMode.Normal && profileRect.Contains( MousePosition ) && GetMouseButtonUp( 0 ) )
		{
			Click();
			result = true;
		}
		
		GUI.color = Color.white;
		
		return result;
	}
	
	public static void DrawPercentBar( float percent, Color fullColor, Color emptyColor, Rect area )
	{
		// E.g. percent 0.25 on a 40-wide area draws a 10-wide full part and a 30-wide empty part
		// starting at x + 10; GUI.color is left at emptyColor for the caller to reset.
		percent = Mathf.Clamp01( percent );
		
		Rect fg = area;
		fg.width *= percent;
		
		GUI.color = fullColor;
		GUI.DrawTexture( fg, s_WhiteTexture );
		
		Rect bg = area;
		bg.width = area.width - fg.width;
		bg.x = fg.xMax;
		
		GUI.color = emptyColor;
		GUI.DrawTexture( bg, s_WhiteTexture );
	}
	
	public static bool DrawBattleProfile( Character c, float x, float y, bool selectable )
	{
		// Covers the portrait and both bars (40 by 60), so hovering over a bar also counts as over
		// the profile.
		Rect profileRect = new Rect( x, y, BattleProfileWidth, BattleProfileHeight );
		
		if( c == null ){ return false; }
		
		// Background tint priority: active and selectable first, then a non-Alive status,
		// otherwise inactive.
		GUI.color = Instance.PortraitInactiveTintBG;
		
		if( c.Active && selectable )
		{
			GUI.color = Instance.PortraitActiveTintBG;
		}
		else if( c.Status != CreatureStatus.Alive )
		{
			GUI.color = Instance.PortraitDeadTintBG;
		}
		
		Rect imageRect = new Rect( x, y, ProfileImageWidth, ProfileImageHeight );
		
		if( c.PortraitBackground == null ){ c.PortraitBackground = PortraitGenerator.GetBackground( c.Portrait ); }
		GUI.DrawTextureWithTexCoords( imageRect, PortraitAtlas.Texture, c.PortraitBackground.UvRect );
		
		
		// Foreground tint: hover on a selectable profile, then active and selectable, give the
		// active tint; otherwise inactive.
		GUI.color = Instance.PortraitInactiveTintFG;
		
		bool over = false;
		
		if( profileRect.Contains( MousePosition ) && selectable )
		{
			GUI.color = Instance.PortraitActiveTintFG;
			over = true;
		}
		else if( c.Active && selectable )
		{
			GUI.color = Instance.PortraitActiveTintFG;
		}
		
		// A non-Alive status or an unselectable profile overrides any hover or active foreground
		// tint.
		if( c.Status != CreatureStatus.Alive || !selectable )
		{
			GUI.color = Instance.PortraitDeadTintFG;
		}
		
		if( c.PortraitTexture == null ){ c.PortraitTexture = PortraitGenerator.GeneratePortrait( c.Portrait ); }
		GUI.DrawTexture( imageRect, c.PortraitTexture );
		
		bool result = false;
		
		// over is already true only when selectable; the mouse-up test comes last so the event is
		// consumed only for a click on this profile.
		if( selectable && over && GetMouseButtonUp( 0 ) )
		{
			Click();
			result = true;
		}
		
		// (60 - 40) * 0.5 = 10, so the HP bar sits at y + 40 and the MP bar at y + 50, each 10
		// pixels tall.
		float yoff = ( BattleProfileHeight - ProfileImageHeight ) * 0.5f;
		
		DrawPercentBar( c.Stats.HP / (float)c.Stats.MaxHP, new Color( 1.0f, 0.1f, 0.1f ), new Color( 0.2f, 0.05f, 0.05f ), new Rect( x, y + ProfileImageHeight, BattleProfileWidth, yoff ) );
		DrawPercentBar( c.Stats.MP / (float)c.Stats.MaxMP, new Color( 0.1f, 0.1f, 1.0f ), new Color( 0.05f, 0.05f, 0.2f ), new Rect( x, y + ProfileImageHeight + yoff, BattleProfileWidth, yoff ) );
		
		GUI.color = Color.white;
		GUI.contentColor = Color.white;
		
		return result;
	}
	
	public static DialogResult ShowPartySelection( out Party party )
	{
		party = null;
		
		return DialogResult.Ok;
	}
	
	#endregion
	
	#region Input for OnGUI
	
	public static bool KeyPressed( KeyCode key )
	{
		// Only key-down events for the given key count, and a match is consumed so later checks in
		// the same OnGUI pass do not see it; must be called inside OnGUI.
		if( Event.current.isKey && Event.current.type == EventType.KeyDown && key == Event.current.keyCode )
		{
			Event.current.Use();
			return true;
		}
		return false;
	}
	
	public static bool GetMouseButtonUp( int button )
	{
		// Button 0 is the left mouse button; a matching event is consumed so only the first caller
		// in a pass gets true.
		bool result = ( Event.current.type == EventType.MouseUp && Event.current.button == button );
		if( result ){ Event.current.Use(); }
		return result;
	}
	
	public static bool GetMouseButtonDown( int button )
	{
		bool result = ( Event.current.type == EventType.MouseDown && Event.current.button == button );
		if( result ){ Event.current.Use(); }
		return result;
	}
	
	#endregion
	
	#region Rect

	public static void DrawTexture(TextureAtlas texture, int entry, float x, float y, TextAlignment halign )
	{
		// Draws the entry at its native size with its top edge at y; Right puts its right edge at
		// x and Center puts its middle at x.
		TextureAtlasEntry tae = texture.Entries[entry];
		
		float finalx = x;
		float finaly = y;
		
		if( halign == TextAlignment.Right )
		{
			finalx -= tae.Rect.width;
		}
		else if( halign == TextAlignment.Center )
		{
			finalx -= tae.Rect.width / 2;
		}
		
		GUI.DrawTextureWithTexCoords( new Rect( finalx, finaly, tae.Rect.width, tae.Rect.height ), texture.Texture, tae.UvRect );
	}
	
	public static void DrawTexture(TextureAtlas texture, int entry, float x, float y )
	{
		DrawTexture( texture, entry, x, y, TextAlignment.Left );
	}
	
	public static void DrawTextureScale( TextureAtlas texture, int entry, float x, float y, float scale )
	{
		// Scales from the top-left corner, e.g. a 16 by 16 entry at scale 2 covers 32 by 32 from
		// (x, y).
		TextureAtlasEntry tae = texture.Entries[entry];
		
		float finalx = x;
		float finaly = y;
		float finalw = tae.Rect.width * scale;
		float finalh = tae.Rect.height * scale;
		
		GUI.DrawTextureWithTexCoords( new Rect( finalx, finaly,finalw, finalh ), texture.Texture, tae.UvRect );
	}
	
	public static void DrawTextureSize( TextureAtlas texture, int entry, float x, float y, int w, int h )
	{
		// Stretches the entry to w by h whatever its native size.
		TextureAtlasEntry tae = texture.Entries[entry];
				
		GUI.DrawTextureWithTexCoords( new Rect( x, y, w, h ), texture.Texture, tae.UvRect );
	}

    public static void ShowWorldResources()
    {
		// Anchored at the top-right corner of the game screen.
		ShowWorldResources(Game.World.Resources, ScreenWidth, 0);
    }
	public static void ShowWorldResources(TownResources resources, float x, float y)
    {
        float width = 12;
        float pad = 16;
        float imgPad = 0;
		
		// Each row draws the icon with its right edge at x and the value right-aligned 16 pixels
		// further left, then steps down 12 pixels; only gold and crystal are shown.
		DrawTexture( s_iconTexture, s_iconIndices[(int)IconTypes.Gold], x, y + imgPad, TextAlignment.Right );
		Label( x - pad, y, resources.Gold.ToString(), TextAlignment.Right );
		y += width;
		
		DrawTexture( s_iconTexture, s_iconIndices[(int)IconTypes.Crystal], x, y + imgPad, TextAlignment.Right );
		Label( x - pad, y, resources.Crystal.ToString(), TextAlignment.Right );
		y += width;

    }
	
	public static Rect CenterRect( float w, float h )
	{
		return CenterRect( w, h, ScreenWidth, ScreenHeight );
	}
	
	public static Rect CenterRect( float w, float h, float parentW, float parentH )
	{
		// E.g. 180 by 180 inside 320 by 240 gives (70, 30, 180, 180); a child larger than its
		// parent gets a negative position.
		return new Rect( ( parentW - w ) * 0.5f, ( parentH - h ) * 0.5f, w, h );
	}
	
	#endregion
	
	#region Button
	
	static private ButtonInfo CreateButtonInfo( string name,
		TextureAtlas atlas, int atlasEntry,
		KeyCode[] keys )
	{
		return new ButtonInfo()
		{
			Name		= name,
			Atlas		= atlas,
			AtlasEntry	= atlasEntry,
			Keys		= keys,
		};
	}
	
	static private ButtonInfo CreateButtonInfo( string name,
		TextureAtlas atlas, int atlasEntry,
		KeyCode key )
	{
		return new ButtonInfo()
		{
			Name		= name,
			Atlas		= atlas,
			AtlasEntry	= atlasEntry,
			Keys		= key == KeyCode.None ? null : new KeyCode[] { key },
		};
	}

	static public ButtonInfo CreateButtonInfo( string name )
	{
		// An entry of -1 with no atlas marks a text-only button.
		return CreateButtonInfo( name, null, -1, KeyCode.None );
	}
	
	static public ButtonInfo CreateButtonInfo( string name, KeyCode key )
	{
		return CreateButtonInfo( name, null, -1, key );
	}
	
	static public ButtonInfo CreateButtonInfo( TextureAtlas atlas, int atlasEntry, KeyCode key )
	{
		return CreateButtonInfo( string.Empty, atlas, atlasEntry, key );
	}
	
	static public ButtonInfo CreateButtonInfo( TextureAtlas atlas, string atlasEntry, KeyCode key )
	{
		// The entry is looked up by name once here rather than on every draw.
		int index = atlas.FindIndex( atlasEntry );
		return CreateButtonInfo( string.Empty, atlas, index, key );
	}

	static public ButtonInfo CreateButtonInfo( string name, IconTypes icon, KeyCode key )
	{
		// Reads s_iconIndices, so InitTexture must have run first.
		return CreateButtonInfo( name, s_iconTexture, s_iconIndices[(int)icon], key );
	}

	static public ButtonInfo CreateButtonInfo( string name, IconTypes icon, KeyCode[] keys )
	{
		return CreateButtonInfo( name, s_iconTexture, s_iconIndices[(int)icon], keys );
	}

	static public ButtonInfo CreateButtonInfo( IconTypes icon, KeyCode key )
	{
		return CreateButtonInfo( string.Empty, s_iconTexture, s_iconIndices[(int)icon], key );
	}
	
	static public ButtonInfo CreateButtonInfo( IconTypes icon )
	{
		return CreateButtonInfo( string.Empty, s_iconTexture, s_iconIndices[(int)icon], KeyCode.None );
	}
	
	public static bool Button( float x, float y, ButtonInfo info, ButtonOptions options )
	{
		Rect r = new Rect( x, y, ButtonWidth, ButtonHeight );
		bool result = false;

		bool isDisabled = ( (int)options & (int)ButtonOptions.Disabled ) == (int)ButtonOptions.Disabled;
		bool isPulse = ( (int)options & (int)ButtonOptions.Pulse ) == (int)ButtonOptions.Pulse;

		string name = info.Name;
		// When an icon is present the text is dropped, so only the icon shows on the button.
		if( info.Atlas != null && info.AtlasEntry != -1 )
		{
			name = string.Empty;
		}
		
		// A disabled button is an inert box, so it can neither be clicked nor trigger its hotkey.
		if( isDisabled )
		{
			GUI.Box( r, name );
		}
		else
		{
			result = GUI.Button( r, name );
		}
		
		// The sound plays only for a mouse click; a hotkey press detected further down is silent.
		if( result && (options & ButtonOptions.Silent ) != ButtonOptions.Silent ){ Click(); }
		
		// Gray by default; white only while hovered and enabled.
		Color color = Color.gray;
		if( r.Contains( MousePosition ) && !isDisabled )
		{
			color = Color.white;
		}
		
		//Pulse
		if( !isDisabled && isPulse )
		{
			float amount = 5.0f;
			// Alpha is scaled by a factor between 0.5 and 1.0, e.g. 0.5 when sin is -1 and 1.0
			// when sin is 1, repeating every 2π/5, about 1.26 seconds.
			color.a *= ( Mathf.Sin( amount * Time.time ) + 1 ) * 0.25f + 0.5f;
		}
		
		GUI.color = color;
		
		if( info.Atlas != null && info.AtlasEntry != -1 )
		{
			Rect tr = info.Atlas.Entries[info.AtlasEntry].Rect;
			// Centres the icon in the 36 by 36 button, e.g. a 24 by 24 entry is drawn 6 pixels in
			// on each side.
			Rect a = CenterRect( tr.width, tr.height, r.width, r.height );
			DrawTexture( info.Atlas, info.AtlasEntry, x + a.x, y + a.y );
		}
		
		//Detect hotkey
		if( !isDisabled && info.Keys != null && Event.current.isKey && Event.current.type == EventType.KeyDown && info.Keys.Contains( Event.current.keyCode ) )
		{
			Event.current.Use();
			result = true;
		}
		
		GUI.color = Color.white;
		
		return result;
	}
	
	public static bool Button( float x, float y, TextureAtlas textureAtlas, int entry, ButtonOptions options )
	{
		// Same drawing as the ButtonInfo version but with no text and no hotkey; entry must be a
		// valid atlas index.
		Rect r = new Rect( x, y, ButtonWidth, ButtonHeight );
		bool result = false;

		bool isDisabled = ( (int)options & (int)ButtonOptions.Disabled ) == (int)ButtonOptions.Disabled;
		bool isPulse = ( (int)options & (int)ButtonOptions.Pulse ) == (int)ButtonOptions.Pulse;
		
		if( isDisabled )
		{
			GUI.Box( r, string.Empty );
		}
		else
		{
			result = GUI.Button( r, string.Empty );
		}
		
		if( result && (options & ButtonOptions.Silent ) != ButtonOptions.Silent ){ Click(); }
		
		Color color = Color.gray;
		if( r.Contains( MousePosition ) && !isDisabled )
		{
			color = Color.white;
		}
		
		//Pulse
		if( !isDisabled && isPulse )
		{
			float amount = 5.0f;
			color.a *= ( Mathf.Sin( amount * Time.time ) + 1 ) * 0.25f + 0.5f;
		}
		
		GUI.color = color;
		    
		Rect tr = textureAtlas.Entries[entry].Rect;
		Rect a = CenterRect( tr.width, tr.height, r.width, r.height );
		DrawTexture( textureAtlas, entry, x + a.x, y + a.y );
		
		GUI.color = Color.white;
		
		return result;
	}
	
	public static bool Button( float x, float y, TextureAtlas textureAtlas, int entry )
	{
		return Button( x, y, textureAtlas, entry, ButtonOptions.Normal );
	}
	
	public static bool Button( float x, float y, IconTypes icon )
	{
		return Button( x, y, s_iconTexture, s_iconIndices[(int)icon] );
	}
	
	public static bool Button( float x, float y, IconTypes icon, ButtonOptions options )
	{
		if( icon == IconTypes.Invalid )
		{
			// Falls back to a disabled blank text button, which draws a box and returns false.
			return Button( x, y, string.Empty, false );
		}
		
		return Button( x, y, s_iconTexture, s_iconIndices[(int)icon], options );
	}
	
	public static bool Button( float x, float y, IconTypes icon, bool enabled )
	{
		ButtonOptions options = ButtonOptions.Normal;
		
		if( !enabled )
		{
			options = ButtonOptions.Disabled;
		}

		return Button( x, y, icon, options );
	}
	
	public static bool Button( float x, float y, string text, bool enabled )
	{
		Rect r = new Rect( x, y, ButtonWidth, ButtonHeight );
		return Button( r, text, enabled );
	}
	
	public static bool Button( Rect r, string text, bool enabled )
	{
		if( enabled )
		{
			if( GUI.Button( r, text ) ){ Click(); return true; }
		}
		else
		{
			// The disabled look is an empty box with the text drawn as a gray shadowed label
			// centred on it.
			GUI.Box( r, string.Empty );
			GUI.color = Color.gray;
			CenteredLabel( r.x + r.width / 2, r.y + r.height / 2, text );
			GUI.color = Color.white;
		}
		return false;
	}

	
	public static bool Button( Rect r, IconTypes icon )
	{	
		bool result = GUI.Button( r, string.Empty );
		
		if( result ){ Click(); }
		
		if( r.Contains( MousePosition ) )
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.gray;
		}
		
		TextureAtlas atlas = s_iconTexture;
		int entry = s_iconIndices[(int)icon];
		
		// The icon is stretched to fill the whole rectangle rather than drawn at its native size.
		Rect r2 = new Rect( 0, 0, r.width, r.height );
		
		TextureAtlasEntry tae = atlas.Entries[entry];
		GUI.DrawTextureWithTexCoords( new Rect( r.x + r2.x, r.y + r2.y, r2.width, r2.height ), atlas.Texture, tae.UvRect );
		
		GUI.color = Color.white;
		
		return result;
	}
	
	public static bool ButtonSilent( float x, float y, IconTypes icon )
	{
		return Button( x, y, s_iconTexture, s_iconIndices[(int)icon], ButtonOptions.Silent );
	}
	
	public static bool ButtonSilent( float x, float y, IconTypes icon, bool enabled )
	{
		// Silent is kept and Disabled is added with |=, so both flags apply.
		ButtonOptions options = ButtonOptions.Silent;
		
		if( !enabled )
		{
			options |= ButtonOptions.Disabled;
		}
		
		return Button( x, y, s_iconTexture, s_iconIndices[(int)icon], options );
	}
	
	
	public static bool ButtonSilent( float x, float y, string text, bool enabled )
	{
		Rect r = new Rect( x, y, ButtonWidth, ButtonHeight );
		
		if( enabled )
		{
			if( GUI.Button( r, text ) ){ return true; }
		}
		else
		{
			// Unlike the non-silent version, the disabled text is drawn inside the box without
			// gray tinting.
			GUI.Box( r, text );
		}
		return false;
	}

	
	public static bool ButtonSilent( float x, float y, string text )
	{
		return ButtonSilent( x, y, text, true );
	}
	
	public static bool Button( float x, float y, string text )
	{
		return Button( x, y, text, true );
	}
	
	public Vector2 MeasureText( string text )
	{
		return GUI.skin.GetStyle( "Label" ).CalcSize( new GUIContent( text ) );
	}
	
	public static void CenteredLabel( float x, float y, string text )
	{
		// Centres the label on (x, y) in both axes, using the size the skin's Label style gives
		// the text.
		Vector2 size = GUI.skin.GetStyle( "Label" ).CalcSize( new GUIContent( text ) );
		Label( new Rect( x - size.x / 2, y - size.y / 2, size.x, size.y ), text );
	}
	
	public static void Label( Rect r, string text )
	{
		Color c = GUI.color;
		// Draws a black copy at the current alpha one pixel down and to the right as a drop
		// shadow, then the text in the original colour on top.
		GUI.color = new Color( 0.0f, 0.0f, 0.0f, c.a );
		
		GUI.Label( new Rect( r.x + 1, r.y + 1, r.width, r.height ), text );
		
		GUI.color = c;
		GUI.Label( r, text );
	}
	
	public static void Label( float x, float y, string text )
	{
		Label( x, y, text, TextAlignment.Left );
	}
	
	public static void Label( float x, float y, string text, TextAlignment halign )
	{
		// y stays the top edge; only the horizontal position follows halign.
		Vector2 size = GUI.skin.GetStyle( "Label" ).CalcSize( new GUIContent( text ) );
		
		if( halign == TextAlignment.Right )
		{
			x -= size.x;
		}
		else if( halign == TextAlignment.Center )
		{
			x -= size.x / 2;
		}
		
		Label( new Rect( x, y, size.x, size.y ), text );
	}

	public static Transform CreateDamageText( int damage, DamageTypes damageType )
	{
		// Creates a new copy of the prefab each call; the caller owns and positions the returned
		// transform.
		Transform tr = Instantiate( Instance.DamageText ) as Transform;
		TextMesh mesh = tr.GetComponent<TextMesh>();
		
		// A negative amount is shown as its magnitude in green; zero and positive amounts are
		// white.
		if( damage < 0 )
		{
			damage = -damage;
			mesh.renderer.material.color = Color.green;
		}
		else
		{
			mesh.renderer.material.color = Color.white;
		}

		mesh.text = damage.ToString();

		
		return tr;
	}

	#endregion RectUtility

	#region Dialog
	public static string ShowDialog( string title, string text, string[] options )
	{
		// 180 by 180 centred on the game screen, i.e. at (70, 30).
		Rect r = CenterRect( 180, 180 );
		return ShowDialog( r, title, text, options );
	}
	
	public static string ShowDialog( Rect uiRect, string title, string text, string[] options )
	{
		// Immediate mode: call every OnGUI pass while the dialog is open and close it once a
		// non-null choice comes back.
		GUI.Box( uiRect, string.Empty );
		Label( uiRect.x + uiRect.width / 2 , uiRect.y, title, TextAlignment.Center );

		// Text area inset 4 pixels on each side and 16 from the top; for a 180-tall dialog it is
		// 180 - 36 - 8 - 16 = 120 pixels tall.
		GUI.TextArea(
			new Rect(
				uiRect.x + ButtonSpacing,
				uiRect.y + LabelSpacing,
				uiRect.width - ButtonSpacing * 2,
				uiRect.height - ButtonHeight - ButtonSpacing * 2 - LabelSpacing
			),
			text );
		
		
		// With no options a single "Ok" choice is offered; any option equal to "Ok" is drawn as
		// the Ok icon instead of text.
		if( options.Length == 0 ){ options = new string[] { "Ok" }; };
		
		// E.g. for the default dialog, y = 30 + 180 - 36 - 4 = 170, and two options give w = 80
		// and a first x of (180 - 80) / 2 + 70 + 80 - 40 = 150.
		float y = uiRect.y + uiRect.height - ButtonHeight - ButtonSpacing;
		float w = ( ButtonSpacing + ButtonWidth ) * options.Length;
		// The last option is drawn first, at the right end of the centred row.
		float x = ( uiRect.width - w ) / 2 + uiRect.x + w - ( ButtonSpacing + ButtonWidth );
		
		// Walks right to left, stepping x back by 40 each time, so two options sit at x = 110 and
		// x = 150; the clicked option's string is returned at once.
		for( int i = options.Length - 1; i >= 0; --i )
		{
			if( "Ok" == options[i] )
			{
				if( Button( x, y, IconTypes.Ok ) )
				{
					return options[i];
				}
			}
			else
			{
				if( Button( x, y, options[i] ) )
				{
					return options[i];
				}
			}
			
			x -= ButtonWidth + ButtonSpacing;
		}
		
		return null; // Still open
	}
	#endregion
}
