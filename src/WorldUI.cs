/*
 * Runs the world-map screen: each frame Update applies scrolling and zoom input, plays queued
 * camera tours and steps party movement on a timer, while OnGUI draws the turn, move, settings,
 * town and party buttons and turns clicks into selection, routing and interactions. One UIMode
 * value chooses the branch in both, and setting it to Default drops the selected party and object.
 * An interaction runs as BeginInteraction, then Interact on each GUI pass until it returns true,
 * then EndInteraction. End Turn sets a flag so that, once movement stops with no auto encounter,
 * the game autosaves, advances the turn and plays queued view points.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class WorldUI : MonoBehaviour
{
	/// <summary>
	/// Screen states; Update and OnGUI each branch on the current value.
	/// </summary>
	enum UIMode
	{
		Default,
		ShowViewPoints,
		EventSelected,
		ResolveEvent,

		PartySelected,
		PartyObjectInteraction,

		ObjectSelected,
		DialogSelected,
		PartyInventory,

		PartyMovement,
		SinglePartyMovement,

		MulitSelect
	}
	public float MovementRate = 0.5f;
	public float ScrollBorderSize = 16;
	/// <summary>
	/// Both help hints start shown and are turned off on loaded games past turn 0, after a party
	/// moves, or after End Turn is pressed.
	/// </summary>
	private bool m_showMoveHelp = true;
	private bool m_showEndTurnHelp = true;

	HexTileRenderer m_renderer;
	public Texture2D m_face;

	public Transform GuildUI;
	public Transform WorldObjectUI;
	public Transform PartyInventoryUI;
	public Transform GameMenu;

	public int DebugLoadSave = 0;
	

	#region UIMode
	UIMode m_uiMode;
	/// <summary>
	/// Assigning Default also clears the selected party and object; no other mode touches the
	/// selection.
	/// </summary>
	UIMode Mode { 
		get 
		{
			return m_uiMode;
		}
		set
		{
			m_uiMode = value;
			if (UIMode.Default == m_uiMode)
			{
				m_selectedParty = null;
				m_selectedObject = null;
			}
		}
	}
	#endregion

	/// <summary>
	/// Set only by BeginNextTurn; Update reads it once movement ends, and it is cleared when the
	/// turn advances or an auto encounter starts.
	/// </summary>
	bool m_autoNextTurn = false;

	WorldParty m_selectedParty = null;
	float m_movementTimer = 0;
	WorldObject m_selectedObject = null;
	/// <summary>
	/// Holds every entity on a clicked tile when it has more than one party; it is nulled once a
	/// choice is made in the ring.
	/// </summary>
	List<WorldEntity> m_multiselectedEntities = null;

	/// <summary>
	/// World-space camera centre; it keeps fractions, while the renderer receives truncated
	/// integers.
	/// </summary>
	public Vector2 View;

	public WorldParty SelectedParty { get { return m_selectedParty; } }
	public WorldObject SelectedObject { get { return m_selectedObject; } }

	void Awake()
	{
		// GameObject.Find returns null when no object has this name, and mb[0] throws if it has no
		// HexTileRenderer, so Awake fails fast without the renderer.
		GameObject wr = GameObject.Find("World Renderer");
		var mb = wr.GetComponents<HexTileRenderer>();

		m_renderer = mb[0];
	}

	void Start()
	{
		Mode = UIMode.Default;

		m_autoNextTurn = false;
		
		Magnification = 1;

		// Previous, next and current magnification start equal, which UpdateInput reads as no zoom
		// in progress.
		m_nextMagnification = Magnification;
		m_prevMagnification = Magnification;
		m_zoomTimer = 0f;

		// First throws when the world has no towns, so a world is expected to hold at least one.
		Point pos = Game.World.Towns.First<Town>().Position;

		View = m_renderer.TileToWorld(pos.X, pos.Y);
		m_renderer.View = View;

		m_renderer.Magnification = Magnification;

		m_viewPoints = new List<ViewPoint>();

		WorldParty party = Game.World.Parties.FirstOrDefault<WorldParty>();
		if (party != null)
		{
			m_selectedParty = party;
			Mode = UIMode.PartySelected;
		}

		// Only a new game (turn 0) shows the intro dialog; a loaded game skips it and hides both
		// help hints.
		if (Game.World.Turn == 0)
		{
			ShowDialog(
				"A World To Explore",
				"You arrive at a island adrift in the endless void. One of countless fragments of the Old World, all that remains of that shattered land. It is your duty to heal these fragments.\n\nYou must locate the 4 Heart Crystals, which are hidden somwhere on this island. Only then can you restore the world."
				);
		} else
		{
			m_showMoveHelp = false;
			m_showEndTurnHelp = false;
		}
	}

	void GameModeChanged()
	{
		if ( Game.CurrentMode == GameMode.World )
		{
			FlowController.Instance.PlayMusic(Music);
		}
	}

	/// <summary>
	/// The dialog object begins with no party; DialogSelected makes OnGUI call Interact until it
	/// finishes, and the current party selection is kept for afterwards.
	/// </summary>
	public void ShowDialog(string title, string text)
	{
		DialogWorldObject wo = new DialogWorldObject();
		wo.Name = title;
		wo.DialogText = text;
		wo.BeginInteraction(null);

		m_selectedObject = wo;
		Mode = UIMode.DialogSelected;
	}

	public void LoadDungeon(WorldParty party, DungeonWorldObject wo)
	{
		m_selectedObject = wo;
		m_selectedParty = party;

		// The mode is set before EnterDungeon so that OnGUI drives the dungeon object through the
		// PartyObjectInteraction branch.
		Mode = UIMode.PartyObjectInteraction;

		wo.EnterDungeon(party);
	}

	void Update()
	{
		UpdateInput();

		if (UIMode.ShowViewPoints == Mode)
		{
			if (m_viewPoints.Count > 0)
			{
				// On the first frame of a tour, a stop at the current View plus a null end marker
				// are appended, so the camera returns to where it started and a marker always
				// stays after the real stops.
				if (m_viewPoints.Last() != null)
				{
					m_viewPoints.Add( new ViewPoint() { Position = View } );

					m_viewPoints.Add(null);
				}

				if (m_viewPoints[0].Message != null)
				{
					MessageLog.AddMessage(m_viewPoints[0].Message);
					m_viewPoints[0].Message = null;
				}
				
				// Each frame covers deltaTime * ViewScrollRate of the remaining distance; at 60
				// fps with rate 0.5 that is about 0.8%, so the camera eases in and slows near the
				// stop.
				View = Vector2.Lerp(View, m_viewPoints[0].Position, Time.deltaTime * ViewScrollRate);
				
				m_renderer.View = View;
				
				float d = (m_viewPoints[0].Position - View).sqrMagnitude;
				// Squared distance below 0.1 (about 0.32 world units) counts as arrival; the
				// camera snaps there and the stop is dropped.
				if (d < 0.1 )
				{
					View = m_viewPoints[0].Position;

					m_viewPoints.RemoveAt(0);
				}

				// The null marker keeps index 0 valid after removal; reaching it empties the list,
				// and the next frame's Count == 0 branch restores the mode saved before the tour.
				if (m_viewPoints[0] == null)
				{
					m_viewPoints.Clear();
				}
			}
			else
			{
				Mode = m_preViewMode;
			}
		}

		if (UIMode.PartyMovement == Mode || UIMode.SinglePartyMovement == Mode)
		{
			m_movementTimer += Time.deltaTime;

			// Subtracting MovementRate keeps the remainder, so steps stay on a fixed rhythm; a
			// true result from a move keeps the movement mode for another step.
			if ( m_movementTimer > MovementRate )
			{
				m_movementTimer -= MovementRate;

				bool needs_update = false;
				if (UIMode.SinglePartyMovement == Mode)
				{
					if (m_selectedParty != null)
						needs_update = Game.World.MoveParty(m_selectedParty);
				}
				else
				{
					needs_update = Game.World.MoveParties();
				}

				if (SelectedParty != null)
				{
					SetView(SelectedParty.Position);
				}

				// The move hint is hidden for good the first time a step reports that parties are
				// still moving.
				m_showMoveHelp = m_showMoveHelp && !needs_update;

				if (!needs_update)
				{
					if (m_selectedParty != null)
						Mode = UIMode.PartySelected;
					else
						Mode = UIMode.Default;

					// Trigger auto encounters
					foreach (WorldParty party in Game.World.Parties)
					{
						// can't auto trigger.
						if (party.Path != null)
							continue;

						WorldObject wo = Game.World.FindObject(party.Position);

						if (wo == null)
							continue;

						if (wo.AutoInteraction(party) && wo.WantInteraction(party))
						{
							SetViewFocus(party.Position);


							m_selectedParty = party;
							m_selectedObject = wo;

							Mode = UIMode.PartyObjectInteraction;
							wo.BeginInteraction(SelectedParty);

							m_autoNextTurn = false;
							return;
						}
					}

					// End Turn only: write stats, autosave, and, when DebugLoadSave is n > 0,
					// reload that save on turns divisible by n (for n = 5: turns 5, 10, …) before
					// advancing.
					if (m_autoNextTurn)
					{
						Game.Stats.Write();
						// done, let's auto save
						SaveLoadXml.SaveGameFile("autosave");
						if (DebugLoadSave > 0 && (Game.World.Turn % DebugLoadSave) == 0)
							SaveLoadXml.LoadGameFile("autosave");

						Game.World.NextTurn();
						m_autoNextTurn = false;

						// If NextTurn queued stops through AddViewPoint, the mode is already
						// ShowViewPoints and the restore mode is saved; otherwise the list is
						// empty and the next Update restores the saved mode at once.
						if (UIMode.ShowViewPoints == Mode)
						{
						}
						else { 
							m_preViewMode = Mode;
						}
						Mode = UIMode.ShowViewPoints;
					}
				}

			}
		}
	}


	public void AddViewPoint(Point focus)
	{
		AddViewPoint(focus, null);
	}

	/// <summary>
	/// The tile becomes a world position for the tour, and an optional message is logged when the
	/// camera starts heading to that stop.
	/// </summary>
	public void AddViewPoint(Point focus, string msg)
	{
		Vector2 vp = m_renderer.TileToWorld(focus);

		m_viewPoints.Add(new ViewPoint() { Position = vp, Message = msg });

		// A point queued while the tour runs leaves the restore mode as it was.
		if (UIMode.ShowViewPoints != Mode)
		{
			m_preViewMode = Mode;
		}
		Mode = UIMode.ShowViewPoints;
	}



	/// <summary>
	/// The visible world area is the screen size divided by Magnification, centred on View; for
	/// example, 1280x720 at magnification 2 covers 640x360 world units.
	/// </summary>
	bool IsInView(Vector2 point)
	{
		Rect r = new Rect(View.x - Screen.width * 0.5f / Magnification,
						  View.y - Screen.height * 0.5f / Magnification,
						  Screen.width / Magnification, Screen.height / Magnification);

		return r.Contains(point);
	}

	void SetView(Point focus)
	{
		Vector2 vp = m_renderer.TileToWorld(focus);
		View = vp;
		m_renderer.View = View;
	}

	/// <summary>
	/// Unlike SetView, this recentres only when the tile is off screen, so on-screen events do not
	/// jerk the camera.
	/// </summary>
	void SetViewFocus(Point focus)
	{
		Vector2 vp = m_renderer.TileToWorld(focus);
		if (!IsInView(vp))
		{
			View = vp;
			m_renderer.View = View;
		}
	}

	#region Input
	public float Magnification = 1f;
	public int ScrollRate = 128;
	public float ViewScrollRate = 0.5f;
	public int DungeonLevelDistance = 6;
	public int DungeonLevelNoise = 4;

	void UpdateInput()
	{
		// Scrolling and zoom keys work only in Default or PartySelected, but the zoom animation
		// and renderer sync below run every frame.
		if (Mode == UIMode.Default || Mode == UIMode.PartySelected)
		{
			bool scrolling_west = Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A);
			bool scrolling_east = Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D);
			
			bool scrolling_south = Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S);
			bool scrolling_north = Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W);

			Rect r = new Rect(0, 0, Screen.width, Screen.height);
			// Edge scrolling checks the border against GameUI coordinates, where y = 0 is the top
			// edge, while raw Input.mousePosition keeps it to a cursor inside the window.
			if (r.Contains(Input.mousePosition))
			{
				if (GameUI.MousePosition.x < ScrollBorderSize)
				{
					if (Input.mousePosition.x >= 0)
						scrolling_west = true;
				}

				if (GameUI.MousePosition.x > GameUI.ScreenWidth - ScrollBorderSize)
				{
					if (Input.mousePosition.x < Screen.width)
						scrolling_east = true;
				}

				if (GameUI.MousePosition.y < ScrollBorderSize)
				{
					if (Input.mousePosition.y >= 0)
						scrolling_north = true;
				}

				if (GameUI.MousePosition.y > GameUI.ScreenHeight - ScrollBorderSize)
				{
					if (Input.mousePosition.y < Screen.height)
						scrolling_south = true;
				}
			}

			// Speed is divided by Magnification so screen speed stays constant: ScrollRate 128 at
			// magnification 2 moves 64 world units per second. North lowers y.
			float SR = ScrollRate / Magnification;
			if (scrolling_north)
			{
				View.y -= Time.deltaTime * SR;
			}

			if (scrolling_south)
			{
				View.y += Time.deltaTime * SR;
			}

			if (scrolling_east)
			{
				View.x += Time.deltaTime * SR;
			}

			if (scrolling_west)
			{
				View.x -= Time.deltaTime * SR;
			}


			if ( Input.GetKey(KeyCode.Plus) || Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.Z) ) // plus
			{
				// A new zoom starts only after the previous one has finished, doubling up to a cap
				// of 16; the minus branch halves down to 0.0625.
				if (m_nextMagnification == Magnification)
				{
					m_nextMagnification = Magnification * 2f;

					m_nextMagnification = Mathf.Min(16f, m_nextMagnification);

					m_prevMagnification = Magnification;
					m_zoomTimer = 0;
				}
			}
			else if (Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.X)) // minus
			{
				if (m_nextMagnification == Magnification)
				{
					m_nextMagnification = Magnification * 0.5f;

					m_nextMagnification = Mathf.Max(0.0625f, m_nextMagnification);
					
					m_prevMagnification = Magnification;

					m_zoomTimer = 0;
				}
			}

		}
		m_zoomTimer += Time.deltaTime;
		// Lerp clamps its factor, so a zoom eases from prev to next over one second, e.g. 1→2;
		// then prev is set equal so the next key press is accepted.
		Magnification = Mathf.Lerp(m_prevMagnification, m_nextMagnification, m_zoomTimer);
		if (m_zoomTimer >= 1f)
		{
			Magnification = m_nextMagnification;
			m_prevMagnification = Magnification;
		}

		// Whole coordinates go to the renderer while View keeps the fraction, so slow scrolling
		// still builds up.
		m_renderer.View.x = (int)View.x;
		m_renderer.View.y = (int)View.y;

		m_renderer.Magnification = Magnification;
	}
	#endregion

	#region ViewPoint

	/// <summary>
	/// Camera tour queue of world positions and optional messages; a null entry marks where the
	/// tour ends.
	/// </summary>
	List<ViewPoint> m_viewPoints = null;

	float m_nextMagnification;
	float m_prevMagnification;
	float m_zoomTimer = 0;

	#endregion

	public AudioClip Music;

	#region Move and End Turn
	private void AutoMove()
	{
		Mode = UIMode.PartyMovement;

		// The timer is primed to 80% so the first step comes after 0.2 × MovementRate (0.1 s at
		// 0.5) rather than a full interval.
		m_movementTimer = MovementRate * 0.8f;

		m_autoNextTurn = false;
	}

	private void BeginNextTurn()
	{
		Mode = UIMode.PartyMovement;

		m_movementTimer = MovementRate * 0.8f;

		m_autoNextTurn = true;
	}
	#endregion

	/// <summary>
	/// A hidden tile yields an empty list; parties come before objects, which also sets their order
	/// in the multi-select ring.
	/// </summary>
	List<WorldEntity> SelectAllEntities(Point pos)
	{
		List<WorldEntity> list = new List<WorldEntity>();
		if ( !Game.World.IsTileVisible(pos) )
			return list;

		var parties = Game.World.Parties.FindAll(wp => wp.Position == pos);
		var objects = Game.World.Objects.FindAll(wo => wo.Position == pos);

		foreach (var party in parties)
			list.Add(party);
		foreach (var obj in objects)
			list.Add(obj);

		return list;
	}

	/// <summary>
	/// Returns true only when the clicked party was already selected, which OnGUI uses as a request
	/// to interact with objects under it; an empty tile resets to Default and clears the selection.
	/// </summary>
	bool SelectEntities(Point pos)
	{
		if ( !Game.World.IsTileVisible(pos))
			return false;

		// is there something here?
		List<WorldEntity> list = SelectAllEntities(pos);

		if (list.Count == 0)
		{
			Mode = UIMode.Default;
			return false;
		}

		// Two or more parties open the ring; with one party it is selected, and with none the
		// first object wanting interaction starts it.
		if (list.Sum(e => (e is WorldParty ) ? 1 : 0 ) > 1)
		{
			m_selectedParty = null;
			m_multiselectedEntities = list;
			Mode = UIMode.MulitSelect;
		} 
		else 
		{
			foreach (WorldEntity e in list)
			{
				if (e is WorldParty)
				{
					bool previouslySelected = e == m_selectedParty;

					Mode = UIMode.PartySelected;
					m_selectedParty = e as WorldParty;

					return previouslySelected;
				}
			}
			foreach (WorldEntity e in list)
			{
				if (e is WorldObject)
				{
					WorldObject wo = (WorldObject)e;
					if (wo.WantInteraction(null))
					{
						Mode = UIMode.ObjectSelected;
						m_selectedObject = wo;
						wo.BeginInteraction(null);

						return false;
					}
				}
			}
		}

		return false;
	}

	private UIMode m_preViewMode;

	void OnGUI() 
	{
		GameUI.Setup();

		GameUI.ShowWorldResources();

		Point mp = m_renderer.ScreenToTilePoint(GameUI.MousePosition);

		// End Turn is allowed only while no world event is in progress; Auto Move needs at least
		// one party able to move this turn.
		bool end_turn_enabled = Game.World.Events.Find( e => e.State == WorldEventState.InProgress ) == null;
		bool auto_move_enabled = Game.World.Parties.Find( wp => Game.World.CanMoveThisTurn(wp) ) != null;
		
		// The End Turn hint appears when no party can move but at least one has spent movement
		// points.
		if ( m_showEndTurnHelp && !auto_move_enabled)
		{
			bool not_moved = false;
			foreach (var p in Game.World.Parties)
			{
				if (p.MovementPoints != p.MaxMovementPoints)
				{
					not_moved = true;
				}
			}

			if (not_moved)
				GameUI.Label(GameUI.ButtonWidth * 2, GameUI.ScreenHeight - GameUI.ButtonHeight * 2 + 12, "Click End Turn if Done");
		}

		if (Mode == UIMode.PartyMovement || Mode == UIMode.ShowViewPoints)
		{
			end_turn_enabled = false;
			auto_move_enabled = false;
		}

		// END TURN
		GameUI.ButtonOptions options = GameUI.ButtonOptions.Disabled;
		// End Turn pulses when it is the only useful action left, i.e. no party can still move.
		if (end_turn_enabled)
		{
			if (!auto_move_enabled)
				options = GameUI.ButtonOptions.Pulse;
			else
				options = GameUI.ButtonOptions.Normal;
		}
		if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Hourglass, options))
		{
			m_showEndTurnHelp = false;
			BeginNextTurn();
			// Every button that changes the mode returns here, skipping the rest of this GUI pass.
			return;
		}

		// AUTOMOVE
		if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - (GameUI.ButtonHeight + GameUI.ButtonSpacing) * 2, GameUI.IconTypes.Move, auto_move_enabled))
		{
			AutoMove();
			return;
		}

		// SETTINGS
		if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - (GameUI.ButtonHeight + GameUI.ButtonSpacing) * 3, GameUI.IconTypes.Settings))
		{
			// Disabling this component stops Update and OnGUI while the menu is up; OnDone
			// re-enables it and destroys the menu, and OnLoad resets to Default so the old
			// selection is dropped.
			this.enabled = false;

			GameMenuUI gm = (Instantiate(GameMenu) as Transform).GetComponent<GameMenuUI>();
			gm.OnLoad = () =>
			{
				Mode = UIMode.Default;
			};
			gm.OnDone = () =>
			{
				this.enabled = true;
				Destroy(gm.gameObject);
			};
		}

		float ring = GameUI.ButtonSpacing;
		float yRing = GameUI.ButtonSpacing;
		foreach (Town town in Game.World.Towns)
		{
			// The x offset advances for every town, owned or not, so a town not owned leaves a gap
			// in the row.
			if ( town.Owned )
			if (GameUI.Button(ring, yRing, "Town"))
			{
				// Exact equality holds only after SetView placed the camera on this town, so the
				// first click centres it and a second click opens the town; any scrolling in
				// between needs another centring click.
				if (m_renderer.TileToWorld(town.Position) == View)
				{
					if (town.WantInteraction(null))
					{
						Mode = UIMode.ObjectSelected;
						m_selectedObject = town;
						town.BeginInteraction(null);
						return;
					}
				}
				else
				{
					this.SetView(town.Position);
				}
			}

			ring += GameUI.ButtonWidth + GameUI.ButtonSpacing;
		}

		float xPos = GameUI.ButtonSpacing;
		float yPos = GameUI.ScreenHeight - GameUI.ButtonSpacing - GameUI.ProfileHeight;
		foreach(WorldParty party in Game.World.Parties)
		{
			Rect r = new Rect(xPos, yPos, GameUI.ProfileWidth, GameUI.ProfileHeight);
			// Right-clicking a portrait only centres the camera on that party.
			if (r.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(1))
			{
				this.View = m_renderer.TileToWorld(party.Position);
				return;
			}

			if (GameUI.DrawProfile(party.Party.Leader as Character, xPos, yPos, GameUI.ProfileButtonMode.Normal, party == SelectedParty, party.BackgroundImage))
			{
				// Clicking the already selected party opens its inventory HUD; Game.Party is set
				// for the HUD's lifetime and cleared in OnDone, which also re-enables this
				// component.
				if (party == SelectedParty)
				{
					Mode = UIMode.PartyInventory;
					this.enabled = false;
					Game.Party = SelectedParty.Party;

					Transform hud = (Instantiate(PartyInventoryUI) as Transform);
					hud.GetComponent<PlayerHud>().Party = SelectedParty.Party;
					hud.GetComponent<PlayerHud>().OnDone = () =>
					{
						this.enabled = true;
						Game.Party = null;
						Mode = UIMode.PartySelected;
						Destroy(hud.gameObject);
					};
				}
				else
				{
					Mode = UIMode.PartySelected;
					m_selectedParty = party;
				}

				return;
			}

			xPos += GameUI.ProfileWidth + GameUI.ButtonSpacing;
		}

		if (Mode == UIMode.Default)
		{
			// In Default, left click selects what is on the tile, and right click centres on a
			// visible tile.
			if ( Game.World.IsTileVisible(mp) && GameUI.GetMouseButtonUp(0))
			{
				SelectEntities(mp);
			}
			else if ( Game.World.IsTileVisible(mp) && GameUI.GetMouseButtonUp(1))
			{
				View = m_renderer.TileCenterToWorld(mp);
			}
		}
		else if ( Mode == UIMode.PartySelected)
		{
			if (m_showMoveHelp)
				GameUI.Label(GameUI.ButtonWidth * 2, GameUI.ScreenHeight - GameUI.ButtonHeight * 2, "Right Click To Move");

			// A selection whose party is missing or empty falls back to Default before any
			// drawing.
			if (m_selectedParty == null || m_selectedParty.Party == null || m_selectedParty.Party.IsEmpty )
			{
				Mode = UIMode.Default;
				return;
			}

			bool sp = false;

			// mouse over another entity?
			if ( Game.World.IsTileVisible(mp) && GameUI.GetMouseButtonUp(0))
			{
				// False means another entity or nothing was picked and the mode has changed, so
				// stop; true (the same party clicked again) sets sp, which opens the first
				// interested object below.
				sp = SelectEntities(mp);
				if (!sp)
				{
					return;
				}
			}

			xPos = GameUI.ButtonSpacing;
			yPos = GameUI.ScreenHeight - GameUI.ProfileHeight - GameUI.ButtonSpacing * 2 - GameUI.ButtonHeight;

			// draw object icon
			List<WorldEntity> list = SelectAllEntities(SelectedParty.Position);

			foreach (WorldEntity entity in list)
			{
				if (entity is WorldParty)
					continue;

				if (entity is WorldEvent)
				{
					if ( GameUI.Button(xPos, yPos, "Event") )
						return;
				}
				else if (entity is WorldObject)
				{
					WorldObject wo = (WorldObject)entity;
					if (wo.WantInteraction(SelectedParty))
					{

						var atlas = (AnimatedTextureAtlas)m_renderer.TileSet;
						// The icon is frame 0 of the atlas animation chosen by the object's Icon,
						// through its type's IconAnimations; the tile set must be an
						// AnimatedTextureAtlas.
						var atlasEntry = atlas.Animations[wo.Type.IconAnimations[wo.Icon]];

						if ( sp || GameUI.Button(xPos, yPos, atlas, atlasEntry.Frames[0], GameUI.ButtonOptions.Pulse) )
						{
							m_selectedObject = wo;
							Mode = UIMode.PartyObjectInteraction;
							wo.BeginInteraction(SelectedParty);
							return;
						}
					}
					else
					{
						// Objects that do not want this party add no button, so they take no
						// horizontal space.
						continue;
					}
				}

				xPos += GameUI.ButtonWidth + GameUI.ButtonSpacing;
			}

			if (GameUI.GetMouseButtonUp(1))
			{
				// Right-click on the path's last point starts moving the selected party alone, on
				// its first point clears the path, and anywhere else plots a new route.
				if (SelectedParty.Path != null && mp == SelectedParty.Path.Path.Last())
				{
					Mode = UIMode.SinglePartyMovement;

					m_movementTimer = MovementRate * 0.8f;
				}
				else if (SelectedParty.Path != null && mp == SelectedParty.Path.Path.First())
				{
					SelectedParty.Path = null;
				}
				else 
				{
					Game.World.RoutePartyTo(SelectedParty, mp);
					Debug.Log(string.Format("Move To " + mp));
				}
			}
		}
		else if (Mode == UIMode.DialogSelected)
		{
			// Once Interact returns true the object is ended; control goes back to the party only
			// if it still has a living member.
			if (m_selectedObject.Interact())
			{
				m_selectedObject.EndInteraction();
				m_selectedObject = null;

				if (m_selectedParty != null && m_selectedParty.Party.NumLivingMembers > 0 )
					Mode = UIMode.PartySelected;
				else
					Mode = UIMode.Default;
			}
		}
		else if (Mode == UIMode.ObjectSelected)
		{
			if (m_selectedObject.Interact())
			{
				m_selectedObject.EndInteraction();
				m_selectedObject = null;

				if (m_selectedParty != null && m_selectedParty.Party.NumLivingMembers > 0)
					Mode = UIMode.PartySelected;
				else
					Mode = UIMode.Default;
			}
		}
		else if( Mode == UIMode.PartyObjectInteraction )
		{
			if ( m_selectedObject.Interact() )
			{
				m_selectedObject.EndInteraction();
				m_selectedObject = null;

				if (m_selectedParty != null && m_selectedParty.Party.NumLivingMembers > 0 )
					Mode = UIMode.PartySelected;
				else
				{
					// Mode = Default clears the selected party, so after the Defeat dialog ends
					// the screen returns to Default.
					bool showDefeat = m_selectedParty != null && m_selectedParty.Party.NumLivingMembers == 0;

					Mode = UIMode.Default;

					if (showDefeat)
					{
						ShowDialog("Defeat!",
							"Your party has been defeated. Return to town and recruit new heroes."
							);
					}
				}
			}
		}
		else if ( Mode == UIMode.MulitSelect )
		{
			Point start = m_multiselectedEntities[0].Position;
			Vector2 c = m_renderer.TileCenterToScreen(start) / GameUI.Scale;

			// Buttons sit on a 40-unit circle around the tile centre, which is converted to GUI
			// units by GameUI.Scale; three entities land at 0°, 120° and 240°.
			float dA = (2f * Mathf.PI) / m_multiselectedEntities.Count;
			float r = 40f;
			float mw = GameUI.ButtonWidth;
			float mh = GameUI.ButtonHeight;
			for (int i = 0; i < m_multiselectedEntities.Count; i++)
			{
				float a = (dA * i);
				Vector2 dv = new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);

				Vector2 pos = c + dv;

				Rect rPos = new Rect(pos.x - mw / 2, pos.y - mh / 2, mw, mh);
				var entity = m_multiselectedEntities[i];

				if (entity is WorldParty)
				{
					WorldParty wp_ = entity as WorldParty;

					if (GameUI.DrawProfile(wp_.Party.Leader as Character, rPos.x, rPos.y))
					{
						m_selectedParty = wp_;
						Mode = UIMode.PartySelected;

						m_multiselectedEntities = null;
						return;
					}
				}
				else if (entity is WorldObject)
				{
					WorldObject wo = entity as WorldObject;

					if (wo.WantInteraction(null))
					{
						if (GameUI.Button(rPos.x, rPos.y, wo.Name))
						{
							m_selectedObject = wo;
							Mode = UIMode.ObjectSelected;
							wo.BeginInteraction(null);
							m_multiselectedEntities = null;
							return;
						}
					}
				}
			}
		}
	}



	#region Map
	/// <summary>
	/// Terrain bytes index an eight-colour palette, so a value above 7 throws. Each tile fills two
	/// horizontal pixels, so a 64x48 world gives a 128x48 texture; Apply uploads the pixels.
	/// </summary>
	public static Texture2D CreateMap(World world)
	{
		Color[] colors = new Color[8];

		colors[0] = new Color32(0, 38, 255, 255); // ocean
		colors[1] = new Color32(65, 178, 0, 255); // plain/forest
		colors[2] = new Color32(255, 214, 12, 255); // desert 
		colors[3] = new Color32(153, 153, 0, 255); // t dirt
		colors[4] = new Color32(96, 96, 96, 255); // mountain
		colors[5] = new Color32(21, 59, 0, 255); // swamp
		colors[6] = new Color32(0, 137, 64, 255); // jungle 
		colors[7] = new Color32(0, 0, 0, 255);

		Texture2D map = new Texture2D(world.Width*2, world.Height, TextureFormat.RGB24, false);
		for (int y = 0; y < world.Height; y++)
		{
			for (int x = 0; x < world.Width; x++)
			{
				Color c = colors[world.Terrain[x, y]];
				map.SetPixel(x*2, y, c);
				map.SetPixel(x*2+1, y, c);
			}
		}
		map.Apply();

		return map;
	}
	#endregion
}
