/*
 * Drives the party portrait HUD. Update turns attack effects on characters into short flash
 * overlays and pauses turns while the inventory has a character selected. OnGUI draws the
 * portraits, the Skill/Item/Equip buttons beside the active character, the target picker and the
 * movement bar. Clicks move the HUD between PlayerHudMode values, and every Mode assignment
 * destroys any open skill or item menu. Skills and items both end in UseSkill, which either runs
 * at once or enters Target mode and waits for a portrait click through the OnPlayerSelected,
 * CanPlayerSelect and OnSelectionCancel callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[RequireComponent (typeof (PlayerInventoryHud))]
public class PlayerHud : MonoBehaviour
{
  public BattleItemUI ItemMenu;
  public BattleSkillUI SkillMenu;
  /// <summary>
  /// Total portrait slots drawn, two per row; slots past the party size are drawn as empty
  /// profiles.
  /// </summary>
  private int MaxCreatureSlots = 8;

  private PlayerHudMode m_mode;
  /// <summary>
  /// Menu spawned by SetSkillSelectionMode or SetItemSelectionMode; it lives only until the next
  /// Mode assignment.
  /// </summary>
  private GameObject m_activeMenu;
  public PlayerHudMode Mode
  {
    get
    {
      return m_mode;
    }
    set
    {
      // Any assignment, even to the current mode, destroys the open menu, so callers set Mode
      // before storing a new menu.
      if (null != m_activeMenu)
      {
        Destroy (m_activeMenu);
        m_activeMenu = null;
      }
      m_mode = value;
    }
  }

  /// <summary>
  /// Target-mode callbacks; UseSkill fills them for friend-targeted skills and clears them once a
  /// target is picked or the choice is cancelled.
  /// </summary>
  public System.Action<Creature> OnPlayerSelected;
  public System.Func<Creature, bool> CanPlayerSelect;
  public System.Action OnSelectionCancel;
  /// <summary>
  /// Invoked by the Cancel button shown outside adventure game mode.
  /// </summary>
  public System.Action OnDone;

  private PlayerInventoryHud m_inventory;
  private TurnManager m_turnManager;

  /// <summary>
  /// Active flash overlays: Update adds and expires them, and OnGUI draws them over matching
  /// portraits.
  /// </summary>
  private List<VisualModifier> m_modifiers;
  /// <summary>
  /// Movement bar buttons, drawn left to right in array order; each button's Name picks its action
  /// in OnGUI.
  /// </summary>
  private ButtonInfo[] Buttons;
  public Party Party { get; set; }

   void Start ()
  {
    m_modifiers = new List<VisualModifier> ();
    m_inventory = GetComponent<PlayerInventoryHud> ();
    // Needs a scene object named AdventureManager that carries a TurnManager.
    m_turnManager = GameObject.Find ("AdventureManager").GetComponent<TurnManager> ();
    // Starts with no pending effects, so old effects never flash, and with no active character, so
    // no action buttons show.
    foreach (Creature c in Party.ActiveMembers)
      c.Effects.Clear ();
    foreach (Creature c in Party.ActiveMembers)
      c.Active = false;

    // Moving down has no button; OnGUI reads DownArrow and S directly.
    Buttons = new ButtonInfo[]{
      GameUI.CreateButtonInfo ("Pass", GameUI.IconTypes.Hourglass, KeyCode.Space),
            GameUI.CreateButtonInfo ("Left", GameUI.IconTypes.Left, new KeyCode[]{ KeyCode.A }),
            GameUI.CreateButtonInfo ("LeftTurn", GameUI.IconTypes.LeftTurn, new KeyCode[]{ KeyCode.LeftArrow, KeyCode.Q }),
            GameUI.CreateButtonInfo ("Up", GameUI.IconTypes.Up, new KeyCode[]{ KeyCode.UpArrow, KeyCode.W }),
            GameUI.CreateButtonInfo ("RightTurn", GameUI.IconTypes.RightTurn, new KeyCode[]{ KeyCode.RightArrow, KeyCode.E }),
            GameUI.CreateButtonInfo ("Right", GameUI.IconTypes.Right, new KeyCode[]{ KeyCode.D }),
            GameUI.CreateButtonInfo ("Map", GameUI.IconTypes.Map, KeyCode.M),
            GameUI.CreateButtonInfo ("Menu", GameUI.IconTypes.Settings, KeyCode.None),           
        };
  }

  void Update ()
  {
    // Paused is recomputed every frame from the inventory selection.
    m_turnManager.Paused = m_inventory.SelectedCharacter != null;
    for (int i = 0; i < Party.Members.Count; i++)
    {
      Character c = Party.Members[i] as Character;
      if (c != null)
      {
        foreach (var e in c.Effects)
        {
          // Each attack becomes a 0.8 s flash toggling every 0.2 s: translucent red on a hit,
          // translucent white otherwise.
          if (e is BattleEffectAttacked)
          {
            BattleEffectAttacked effect = e as BattleEffectAttacked;
            m_modifiers.Add (new VisualModifierFlash ()
            {
              Target = c,
              StartTime = Time.time,
              Duration = 0.8f,
              FlashRate = .2f,
              NextFlash = Time.time,
              Color = effect.Hit ? new Color (1, 0, 0, .5f) : new Color (1, 1, 1, .5f)
            });
          }
        }
        // Effects are cleared after reading so each one flashes once; members that aren't a
        // Character keep theirs.
        c.Effects.Clear ();
      }
    }

    m_modifiers.RemoveAll ((VisualModifier vm) =>
    {
      // Drops a flash once its end time has passed; one started at 10.0 s is removed on the first
      // frame after 10.8 s.
      return vm.StartTime + vm.Duration < Time.time;
    });
  }

  private void OnGUI ()
  {
    if (Party.Members.Count == 0)
    {
      return;
    }

    GameUI.Setup ();
    for (int i = 0; i < Party.Members.Count; ++i)
    {
      Character c = Party.Members[i] as Character;
      // Even indices sit at the left edge and odd ones flush right; index 3 is on row 1 at
      // ScreenWidth - BattleProfileWidth.
      int row = i / 2;
      
      bool enabled = c != null;
      if (Mode == PlayerHudMode.Target)
      {
        // In Target mode only members the pending skill accepts are clickable, so CanPlayerSelect
        // must be set before this mode is entered.
        enabled = enabled && CanPlayerSelect (c);
      }

      var x = (i % 2) * (GameUI.ScreenWidth - GameUI.BattleProfileWidth);
      var y = (GameUI.BattleProfileHeight) * row; 
      if (GameUI.DrawBattleProfile (c, x, y, enabled))
      {
        if (Mode == PlayerHudMode.Target)
        {
          if (null != OnPlayerSelected)
          {
            // The callback changes Mode and clears the callbacks, so this GUI pass ends here.
            OnPlayerSelected (c);
            return;
          }
        }
        
        // Adventure state stuffs are in the Button Display function
        if (m_turnManager.Mode == TurnManager.TurnModes.Adventure)
        {
          if (Mode == PlayerHudMode.Default)
          {
            // A first click in Default moves to SelectPlayer, so the branch below marks the
            // clicked character active.
            Mode = PlayerHudMode.SelectPlayer;
          }
          
          if (Mode == PlayerHudMode.Inventory)
          {
            // Clicking the character whose inventory is open closes it; clicking another character
            // switches the inventory to them.
            if (m_inventory.SelectedCharacter == c)
            {
              m_inventory.SelectedCharacter = null;
              m_inventory.enabled = false;
              m_turnManager.Paused = false;
              Mode = PlayerHudMode.Default;
            }
            else
            {
              foreach (Creature pc in Party.ActiveMembers)
              {
                pc.Active = false;
              }
              
              c.Active = true;
              
              m_inventory.SelectedCharacter = c;
              m_inventory.enabled = true;
              m_turnManager.Paused = true;
              Mode = PlayerHudMode.Inventory;
            }
          }
          else if (Mode == PlayerHudMode.SelectPlayer ||
                   Mode == PlayerHudMode.Skill ||
                   Mode == PlayerHudMode.Item)
          {
            // Clicking the already active character deselects everyone and returns to Default; any
            // other click makes the clicked one the only active member.
            var selectedPlayer = Party.ActiveMembers.Where (p => p.Active).FirstOrDefault ();
            foreach (Creature pc in Party.ActiveMembers)
            {
              pc.Active = false;
            }
            
            if (c == selectedPlayer)
            {
              m_turnManager.Paused = false;
              Mode = PlayerHudMode.Default;
            }
            else
            {
              c.Active = true;
            }
            
            // With a skill or item menu open, switching character reopens the same menu for the
            // new one; the Mode setter destroys the old menu.
            if (Mode == PlayerHudMode.Skill)
            {
              SetSkillSelectionMode (c);
              return;
            }
            else if (Mode == PlayerHudMode.Item)
            {
              SetItemSelectionMode (c);
              return;
            }
          }
        }
      }

      // Apply visual modifiers
      foreach (VisualModifier visualMod in m_modifiers)
      {
        // Covers the portrait with a white texture after Apply; GUI.color is reset afterwards so
        // no tint carries into later draws.
        if (visualMod.Target == c)
        {
          visualMod.Apply ();
          GUI.DrawTexture (new Rect (x, y, GameUI.ProfileWidth, GameUI.ProfileHeight), GameUI.White);
          GUI.color = Color.white;
        }
      }
    }

    // Pads the grid with empty profiles up to MaxCreatureSlots; a party of 5 draws blanks in slots
    // 5 to 7.
    for (int i = Party.Members.Count; i < MaxCreatureSlots; ++i)
    {
      int row = i / 2;
      GameUI.DrawBattleProfile (null, (i % 2) * (GameUI.ScreenWidth - GameUI.BattleProfileWidth), (GameUI.BattleProfileHeight) * row, true);
    }

    if (m_turnManager.Mode == TurnManager.TurnModes.Adventure)
    {
      // Action buttons belong to the single active member, and its slot index places them beside
      // its portrait.
      Character c = Party.ActiveMembers.Where (a => a.Active).FirstOrDefault () as Character;
      int index = Party.Members.IndexOf (c);
      if (c != null)
      {
        if (Mode == PlayerHudMode.Default || Mode == PlayerHudMode.SelectPlayer)
        {
          // Turns stay paused while the action buttons are offered.
          m_turnManager.Paused = true;
          var options = new string[]{ "Skill", "Item", "Equip" };
          var icons = new GameUI.IconTypes[]{ GameUI.IconTypes.Skill, GameUI.IconTypes.Item, GameUI.IconTypes.Equipment };
          var x = (index % 2) * (GameUI.ScreenWidth - GameUI.BattleProfileWidth);
          // Buttons go right of a left-column portrait and left of a right-column one; for index
          // 1, x starts at ScreenWidth - BattleProfileWidth - 3 × (ButtonWidth + ButtonSpacing).
          if (index % 2 == 0)
          {
            x += GameUI.BattleProfileWidth + GameUI.ButtonSpacing;
          }
          else
          {
            x -= (GameUI.ButtonWidth + GameUI.ButtonSpacing) * options.Length;
          }

          // The row of the active portrait, e.g. index 3 is on row 1.
          var y = GameUI.BattleProfileHeight * (index / 2);
          for (int i = 0; i < options.Length; ++i)
          {
            string option = options [i];
            if (GameUI.Button (x, y, icons [i]))
            {
              if ("Skill" == option)
              {
                SetSkillSelectionMode (c);
                return;
              }
              else if ("Item" == option)
              {
                SetItemSelectionMode (c);
                return;
              }
              else if ("Equip" == option)
              {
                // Equip doesn't return, so the remaining buttons still draw in this pass.
                Mode = PlayerHudMode.Inventory;
                
                m_inventory.SelectedCharacter = c;
                m_inventory.enabled = true;
              }
            }
            
            x += GameUI.ButtonWidth + GameUI.ButtonSpacing;
          }
        }
      }
    }
    
    if (Mode == PlayerHudMode.Target)
    {
      // Cancel for target picking, centred just below mid-screen.
      if (GameUI.Button ((GameUI.ScreenWidth - GameUI.ButtonWidth)*0.5f, GameUI.ScreenHeight*0.5f + GameUI.ButtonHeight, GameUI.IconTypes.Cancel))
      {
        OnSelectionCancel ();
      }
    }
    else
    {
      // Outside adventure game mode, the only option is a Cancel that returns to Default and
      // reports completion through OnDone.
      if (Game.CurrentMode != GameMode.Adventure)
      {
        if (GameUI.Button ((GameUI.ScreenWidth - GameUI.ButtonWidth) * 0.5f, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Cancel))
        {
          Mode = PlayerHudMode.Default;
          OnDone ();
        }
      }
      else if (Game.CurrentMode == GameMode.Adventure && m_turnManager.Mode == TurnManager.TurnModes.Adventure
              && !m_turnManager.Paused && m_inventory.SelectedCharacter == null)
      {

        MapUI adventureMap = GetComponent<MapUI> ();

        // Centres the bar: x starts at half of what is left of ScreenWidth after all button slots.
        var x = (GameUI.ScreenWidth - Buttons.Length * (GameUI.ButtonWidth + GameUI.ButtonSpacing)) * 0.5f;
        var y = GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing;

        PlayerController pc = GetComponent<PlayerController>();
        for (int i = 0; i < Buttons.Length; i++)
        {
          if (GameUI.Button (x, y, Buttons[i], GameUI.ButtonOptions.Normal))
          {
            // Each move, turn or pass is followed by UserActed so the turn manager advances.
            switch (Buttons [i].Name)
            {
            case "Map":
          // Toggling the map doesn't use a turn.
          adventureMap.enabled = !adventureMap.enabled;
          break;
              
        case "Menu":
                GetComponent<GameMenuUI> ().enabled = !GetComponent<GameMenuUI> ().enabled;
                m_turnManager.Paused = true;
                // OnDone is replaced on every click, so closing the menu always unpauses turns.
                GetComponent<GameMenuUI> ().OnDone = () =>
                {
                  GetComponent<GameMenuUI> ().enabled = false;
                  m_turnManager.Paused = false;
                };
                break;

      case "Pass":
              {
                      pc.ActIdle();
                      m_turnManager.UserActed ();
              } break;

      case "LeftTurn":
                    {
                      // LeftTurn passes 1 and RightTurn passes -1 to ActTurn.
                      pc.ActTurn (1);
                      m_turnManager.UserActed ();
                    }break;



      case "Left":
                    {
                      pc.ActMove (GridDirection.West);
                      m_turnManager.UserActed ();
                    }break;



      case "RightTurn":
                    {
                      pc.ActTurn (-1);
                      m_turnManager.UserActed ();
                    }break;

      case "Right":
                    {
                      pc.ActMove (GridDirection.East);
                      m_turnManager.UserActed ();
                    }break;


      case "Up":
                    {
                      pc.ActMove (GridDirection.North);
                      m_turnManager.UserActed ();
                    }break;


          }
              
          }

          x += GameUI.ButtonWidth + GameUI.ButtonSpacing;
        }

        if (GameUI.KeyPressed (KeyCode.DownArrow) || GameUI.KeyPressed (KeyCode.S))
        {
          pc.ActMove (GridDirection.South);
          m_turnManager.UserActed ();
        }
      }
      else
      {
        // The map closes whenever the movement bar isn't shown.
        MapUI adventureMap = GetComponent<MapUI> ();
        if (null != adventureMap)
        {
          adventureMap.enabled = false;
        }
      }     
    }
    // Leaves GUI.color white for any GUI drawn after this pass.
    GUI.color = Color.white;
  }
  
  /// <summary>
  /// usedOnMessage must contain a {0} placeholder, which is filled with the chosen target's name.
  /// </summary>
  private void UseSkill (Creature self, Skill skill, int skillLevel, Creature skillOwner, string usedMessage, string usedOnMessage)
  {
    if (skill.Targeting == SkillTargetingMode.Friend)
    {
      Mode = PlayerHudMode.Target;
      MessageLog.SetStatus (skill.Name + ": Choose Target");
      // Runs the skill on the single clicked member, then resets the HUD and all three callbacks
      // so the next Target mode starts clean.
      OnPlayerSelected = delegate (Creature c)
      {
        List<Creature> targets = new List<Creature> ();
        targets.Add (c);
        
        MessageLog.AddMessage (string.Format (usedOnMessage, c.Name));
        // PreExecute runs only when there is an owner; items pass null and skip it.
        if (skillOwner != null)
          skill.PreExecute (null, skillLevel, skillOwner, targets);
        skill.Execute (null, skillLevel, skillOwner, targets);
        Mode = PlayerHudMode.Default;
        MessageLog.ClearStatus ();
        OnPlayerSelected = null;
        CanPlayerSelect = null;
        OnSelectionCancel = null;
      };
      CanPlayerSelect = delegate (Creature target)
      {
        return skill.CanTarget (target);
      };
      // Cancelling resets the HUD without running the skill.
      OnSelectionCancel = delegate ()
      {
        Mode = PlayerHudMode.Default;
        MessageLog.ClearStatus ();
        OnPlayerSelected = null;
        CanPlayerSelect = null;
        OnSelectionCancel = null;
      };
    }
    else
    {
      List<Creature> targets = new List<Creature> ();
      if (skill.Targeting == SkillTargetingMode.AllFriends || skill.Targeting == SkillTargetingMode.All)
      {
        targets.AddRange (Party.LivingMembers);
      }
      else if (skill.Targeting == SkillTargetingMode.RandomFriend)
      {
        targets.Add (Party.LivingMembers.FromArray ());
      }
      else if (skill.Targeting == SkillTargetingMode.Self)
      {
        targets.Add (self);
      }
      else
      {
        // An unknown mode is logged, and the skill still executes with an empty target list.
        Debug.LogError ("Wrong targeting mode " + skill.Targeting.ToString ());
      }
      
      MessageLog.AddMessage (usedMessage);
      if (skillOwner != null)
        skill.PreExecute (null, skillLevel, skillOwner, targets);
      skill.Execute (null, skillLevel, skillOwner, targets);
      // Returning to Default destroys the menu that triggered the skill.
      Mode = PlayerHudMode.Default;
    }
  }
  
  private void SetSkillSelectionMode (Creature activePlayer)
  {
    // Mode is set before m_activeMenu is assigned; in the other order the setter would destroy the
    // new menu.
    Mode = PlayerHudMode.Skill;
    BattleSkillUI menu = Instantiate (SkillMenu) as BattleSkillUI;
    menu.Executor = activePlayer;
    if (Game.CurrentMode == GameMode.Adventure)
    {
      menu.SkillMode = SkillType.Adventure;
    }
    else
    {
      menu.SkillMode = SkillType.World;
    }
    m_activeMenu = menu.gameObject;
    menu.OnUsed += (skill) =>
    {
      // The skill runs at the player's level with the player as owner; "{0}" is appended after
      // formatting so it survives as the target placeholder.
      UseSkill (activePlayer, skill, activePlayer.Level, activePlayer, string.Format ("{0} used {1}", activePlayer.Name, skill.Name),
               string.Format ("{0} used {1} on ", activePlayer.Name, skill.Name) + "{0}");
    };
    menu.OnCancel += () =>
    {
      Mode = PlayerHudMode.Default;
    };
  }
  
  private void SetItemSelectionMode (Creature activePlayer)
  {
    Mode = PlayerHudMode.Item;
    // Same flow as the skill menu, but the item's skill runs at the item's level with no owner.
    BattleItemUI menu = Instantiate (ItemMenu) as BattleItemUI;
    menu.Executor = activePlayer;
    if (Game.CurrentMode == GameMode.Adventure)
    {
      menu.ItemFilter = SkillType.Adventure;
    }
    else
    {
      menu.ItemFilter = SkillType.World;
    }
    m_activeMenu = menu.gameObject;
    menu.OnUsed += (innerItem) =>
    {
      UsableItem usableItem = (UsableItem)innerItem;
      // The item is removed from the inventory before its skill runs; a friend skill still waiting
      // on a target gives it back when that choice is cancelled.
      Game.Inventory.Remove (usableItem);
      Skill skill = usableItem.Skill;
      UseSkill (activePlayer, skill, usableItem.SkillLevel, null, string.Format ("{0} used {1}", activePlayer.Name, usableItem.Name),
               string.Format ("{0} used {1} on ", activePlayer.Name, usableItem.Name) + "{0}");
      // Mode is still Target only when the skill waits for a friend to be chosen; the refund is
      // appended to the cancel callback that UseSkill set.
      if (Mode == PlayerHudMode.Target)
        OnSelectionCancel += () => Game.Inventory.Add (usableItem);
    };
    menu.OnCancel += () =>
    {
      Mode = PlayerHudMode.Default;
    };
  }
}
