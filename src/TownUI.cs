/*
 * Shows a town screen. On entering Town mode it rebuilds the scene under this object from the town
 * type's background and lot positions, placing each building's model on the lot with the same
 * index, and on leaving it clears that scene. OnGUI runs a small mode machine: Default draws the
 * World and fragment buttons, and ShowBuilding hands each GUI pass to the selected building until
 * it reports it is done. m_buildingObjects maps each Building to its spawned Transform, so
 * upgrading or destroying a building can find the lot to respawn on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class TownLot
{
    public Vector3 Position;
    public Transform Building;
}

public class TownUI : MonoBehaviour
{
    public int DrawOrder;
    public TownLot[] LotLocation;

    public Town Town;

    enum UIMode
    {
        Default,
        SelectBuilding,
        PlaceBuilding,

        ShowBuilding,
    }

    private UIMode m_mode;
    private BuildingType m_currentBuilding;
    private Building m_selectedBuilding;

    private Dictionary<Building, Transform> m_buildingObjects;

    public WorldTownType TownType
    {
        get { return (WorldTownType)Town.Type; }
    }

    private Transform Background
    {
        get { return TownType.Background; }
    }

    public AudioClip Music;

    void Start()
    {
        m_mode = UIMode.Default;
    }

    void DrawTownStats()
    {
        GameUI.ShowWorldResources();
    }

    /// <summary>
    /// Entering Town mode rebuilds the town and plays Music; any other mode removes all children.
    /// </summary>
    void GameModeChanged()
    {
        if (Game.CurrentMode == GameMode.Town)
        {
            BuildTown();
            FlowController.Instance.PlayMusic(Music);
        }
        else
            DestroyTown();
    }

    void DrawDefaultGUI()
    {
        if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.World))
        {
            Game.SetMode(GameMode.World);
            return;
        }

        // Counts the items named exactly "Orb Fragment"; the button, one row above World, moves
        // them all into the town's count.
        int fragments = Game.Inventory.Sum(i => i.name == "Orb Fragment" ? 1 : 0);
        if (fragments > 0 && GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - GameUI.ButtonHeight * 2 - GameUI.ButtonSpacing*2, "Add Fragment"))
        {
            Town.NumFragments += fragments;
            Game.Inventory.RemoveAll(i => i.name == "Orb Fragment");
        }

        if (Town.NumFragments == 4 && GUI.Button(GameUI.CenterRect(200,100), "Claim your Domain!"))
        {
        }
    }

    void OnGUI()
    {
        GameUI.Setup();

        GUI.depth = DrawOrder;
        GameUI.CenteredLabel(GameUI.ScreenWidth / 2, 16, Town.Name);
        DrawTownStats();

        switch (m_mode)
        {
            case UIMode.Default:
                DrawDefaultGUI();
                break;

            case UIMode.ShowBuilding:
                {
                    // Called on every GUI pass; returning true closes the building view.
                    if(m_selectedBuilding.OnSelected(this))
                    {
                        m_selectedBuilding = null;
                        m_mode = UIMode.Default;
                    }
                }
                break;
        }
    }

    public void BuildingSelected(Building b)
    {
        // Ignored while a building is shown or the component is disabled, so only one building is
        // open at a time.
        if (m_mode == UIMode.Default && enabled)
        {
            m_selectedBuilding = b;
            m_mode = UIMode.ShowBuilding;
        }
    }

    [ContextMenu("Destroy Town")]
    public void DestroyTown()
    {
        Transform parent = transform;
        // DestroyImmediate removes the child at once, so index 0 moves to the next child and the
        // count falls to zero; a deferred Destroy would leave the count unchanged.
        while (parent.GetChildCount() > 0)
            DestroyImmediate(parent.GetChild(0).gameObject);
    }

    [ContextMenu("Build Town")]
    void BuildTown()
    {
        DestroyTown();
        
        // Lots are rebuilt fresh, which drops any earlier model references.
        LotLocation = new TownLot[TownType.LotPositions.Length];
        for(int i = 0; i < LotLocation.Length; i++)
        {
            LotLocation[i] = new TownLot();
            LotLocation[i].Position = TownType.LotPositions[i];
        }

        var background = Instantiate(Background) as Transform;
        background.parent = transform;

        m_buildingObjects = new Dictionary<Building, Transform>();

        if (Game.World != null)
        {
            // Building i goes on lot i, so the town must have no more buildings than the type has
            // lot positions.
            for (int i = 0; i < Town.Buildings.Count(); i++)
            {
                var b = Town.Buildings[i];
                InstantiateBuilding(b, LotLocation[i]);
            }
        }
    }

    public void InstantiateBuilding(Building b, TownLot lot)
    {
        if (lot.Building)
        {
            Destroy(lot.Building.gameObject);
            lot.Building = null;
        }

        // The model prefab is chosen by level, from Parts[Level].
        var part = b.Type.Parts[b.Level];
        var building = Instantiate(part, lot.Position, Quaternion.identity) as Transform;
        building.parent = transform;
        building.GetComponentInChildren<BuildingUI>().Building = b;
        lot.Building = building;

        // Overwrites any earlier model recorded for b.
        m_buildingObjects[b] = building;

        var ui = building.GetComponent<BuildingUI>();
        if (null != ui) ui.Building = b;
    }

    public void DestroyBuilding(Building b)
    {
        // The building returned by the town is spawned on the lot whose Building matches the model
        // recorded for b; Single needs exactly one such lot.
        var oldBuilding = Town.DestroyBuilding(b);
        Transform oldGameObject;

        if (m_buildingObjects.TryGetValue(b, out oldGameObject))
        {
        }

        InstantiateBuilding(oldBuilding, LotLocation.Single(l => l.Building == oldGameObject));
    }

    /// <summary>
    /// Returns false without changes when CanUpgrade fails. Otherwise it upgrades the building in
    /// the town and respawns its model on the same lot, so the part for the new level is used.
    /// </summary>
    public bool UpgradeBuilding(Building b)
    {
        if (b.CanUpgrade())
        {
            Town.UpgradeBuilding(b);
            Transform oldBuilding;

            if (m_buildingObjects.TryGetValue(b, out oldBuilding))
            {
            }

            InstantiateBuilding(b, LotLocation.Single(l => l.Building == oldBuilding));

            return true;
        }


        return false;
    }
}
