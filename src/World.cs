/*
 * Holds the overworld: terrain bytes and an atlas-index map derived from them, a
 * one-object-per-tile grid mirrored by the Objects list, a per-tile exploration array with a
 * transient overlay, plus parties, events and resources. Generate builds a new world in a fixed
 * order, from terrain through towns, sites and fog to the starting party and the tile remap.
 * PostLoadSetup rebuilds the transient parts after XML loading. NextTurn advances objects and
 * events, fades sight, refreshes and heals parties, collects income from owned tiles and may
 * scatter Void objects.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

public class World
{
    /// <summary>
    /// Atlas indices built from Terrain through GetTileBinding at the end of Generate; Void becomes
    /// 255, the value UpdateVoid skips.
    /// </summary>
    public TileMap Tiles;
    public TileMap Terrain; // map of TerrainType
    /// <summary>
    /// Flat array indexed x + Width * y; PostLoadSetup rebuilds Overlay from it.
    /// </summary>
    public byte[] TileState; // map of WorldTileState
    /// <summary>
    /// At most one object per tile; AddObject, RemoveObject, NextTurn and UpdateVoid keep it in
    /// step with Objects, and PostLoadSetup rebuilds it from that list.
    /// </summary>
    public WorldObject[,] ObjectLayer;
    /// <summary>
    /// Holds OverlayTiles values; Owned is set only by RemoveShroud with owned true, and NextTurn
    /// pays income for each Owned tile.
    /// </summary>
    TileMap Overlay; // state of visibility & exploration of map, separate to the terrain

    /// <summary>
    /// Indexed by TerrainType for a party starting on land; Void costs 255.
    /// </summary>
    public byte[] TileCosts; // expressed as movement cost
    /// <summary>
    /// Used when the party starts on water: water to water costs 2, landing on anything else 6.
    /// </summary>
    public byte[] TileCostsWater; // expressed as movement cost

    /// <summary>
    /// Built from Terrain after AddTown and the cave have rewritten tiles, and rebuilt by
    /// PostLoadSetup.
    /// </summary>
    public PathFinder Pather;
    
    /// <summary>
    /// Incremented by NextTurn; analytics fire when it is a multiple of 10 before the increment,
    /// and a Void is queued when it is a multiple of 20 after it.
    /// </summary>
    public int Turn = 0;
    
    public GameWorldSettings GenerationSettings;
    public List<WorldObject> Objects = new List<WorldObject>();
    public List<WorldEvent> Events = new List<WorldEvent>();
    public List<WorldParty> Parties = new List<WorldParty>();

    /// <summary>
    /// Filters Objects lazily in list order. Generate adds the home town first, so NextTurn treats
    /// Towns.First() as home and SelectOutposts expects outpost i at position 1 + i.
    /// </summary>
    [XmlIgnore]
    public IEnumerable<Town> Towns
    {
        get
        {
            foreach (WorldObject o in Objects)
            {
                if (o is Town)
                    yield return (o as Town);
            }
        }
    }

    public TownResources Resources;
    /// <summary>
    /// Per-turn income for each Owned tile, indexed by terrain byte; the constructor fills every
    /// type but Void.
    /// </summary>
    public TownResources[] TerrainValues = new TownResources[(int)TerrainType.Void + 1];

    public World()
    {
        TerrainValues[(int)TerrainType.Water] = new TownResources();
        TerrainValues[(int)TerrainType.Grass] = new TownResources();
        TerrainValues[(int)TerrainType.Hills] = new TownResources();
        TerrainValues[(int)TerrainType.Swamp] = new TownResources();
        TerrainValues[(int)TerrainType.Forest] = new TownResources();
        TerrainValues[(int)TerrainType.Sand] = new TownResources();
        TerrainValues[(int)TerrainType.Mountains] = new TownResources();

        TileCosts = new byte[(int)TerrainType.Void + 1];
        TileCosts[(int)TerrainType.Water] = 6;
        TileCosts[(int)TerrainType.Grass] = 2;
        TileCosts[(int)TerrainType.Forest] = 3;
        TileCosts[(int)TerrainType.Sand] = 3;
        TileCosts[(int)TerrainType.Swamp] = 3;
        TileCosts[(int)TerrainType.Hills] = 3;
        TileCosts[(int)TerrainType.Mountains] = 4;
        TileCosts[(int)TerrainType.Void] = PathFinder.Impassable;

        TileCostsWater = new byte[(int)TerrainType.Void + 1];
        TileCostsWater[(int)TerrainType.Water] = 2;
        TileCostsWater[(int)TerrainType.Grass] = 6;
        TileCostsWater[(int)TerrainType.Forest] = 6;
        TileCostsWater[(int)TerrainType.Sand] = 6;
        TileCostsWater[(int)TerrainType.Swamp] = 6;
        TileCostsWater[(int)TerrainType.Hills] = 6;
        TileCostsWater[(int)TerrainType.Mountains] = 6;
        TileCostsWater[(int)TerrainType.Void] = PathFinder.Impassable;
    }

    public int Width
    {
        get { return Terrain.Width; }
    }

    public int Height
    {
        get { return Terrain.Height; }
    }

    /// <summary>
    /// Towns.First() must end up as the home town. Order matters: the cave search needs the town's
    /// proxies already in ObjectLayer, Pather must see the terrain AddTown rewrote, fog is reset
    /// before InitializeOverlay reveals the owned town, and Tiles is remapped last so it shows
    /// every terrain edit.
    /// </summary>
    public void Generate(GameWorldSettings settings, TextureAtlas tileSet)
    {
        GenerationSettings = settings;

        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        sw.Start();

        WorldGeneratorSettings wgSettings = new WorldGeneratorSettings(settings.WorldSize);
        wgSettings.Seed = settings.Id;
        Terrain = WorldGenerator.GenerateTerrain(wgSettings); // map of TerrainType

        Debug.LogWarning("World Generate Terrain" + sw.ElapsedMilliseconds);

        ObjectLayer = new WorldObject[Width, Height];

        Overlay = new TileMap(Width, Height);
        TileState = new byte[(Width) * (Height)];

        // A fresh start for the world at a new location.
        Resources = new TownResources() { Gold = 1000, Crystal = 10 };


        // First create the home town at a random location.
        Point townPos = WorldGenerator.PlaceTown(Terrain);
        Town hometown = AddTown(WorldObjectType.FindType("Town") as WorldTownType, townPos, false);
        hometown.Owned = true;

        // Now, put a cave in the immediate area, in a part we can walk on.
        List<Point> neigh = Terrain.Neighbours(townPos);
        // Collects tiles two steps from the town: neighbours of its neighbours that are neither
        // the town nor its ring and hold no object. A tile reached through several ring tiles is
        // listed once per route, raising its odds.
        List<Point> townNeigh = new List<Point>(neigh);
        townNeigh.Add(townPos);
        List<Point> validAdj = new List<Point>();
        foreach (Point p in neigh)
        {
            foreach (Point n in Terrain.Neighbours(p))
            {
                if (!townNeigh.Contains(n) && ObjectLayer[n.X, n.Y] == null)
                    validAdj.Add(n);
            }
        }
        WorldObject caveObj;
        Point cavePos = RandomEx.FromArray(validAdj);
        Terrain[cavePos] = (byte)TerrainType.Grass;
        if (ObjectLayer[cavePos.X, cavePos.Y] == null)
        {
            caveObj = WorldObject.CreateObject(WorldObjectType.FindType("Cave"), cavePos);
            AddObject(caveObj);
        }

        Pather = new PathFinder(Terrain);

        Debug.LogWarning("World Generate Paths " + sw.ElapsedMilliseconds);
        List<WorldInterestPoint> locations = WorldGenerator.GenerateInterestPoints(
            GenerationSettings.WorldSize, Terrain, Pather, townPos, ObjectLayer);

        // Treasure points are split evenly between two object types: indices alternate 0, 1, 0 and
        // so on before shuffling, so 5 points give 3 Treasure and 2 Resource Crystal in random
        // order.
        int numResources = locations.Sum(ip => ip.Type == WorldInterestPointType.Treasure ? 1 : 0);
        List<int> resources = new List<int>(numResources);
        string[] resType = { "Treasure", "Resource Crystal" };
        for (int i = 0; i < numResources; i++)
            resources.Add(i % resType.Length);
        resources.Shuffle();

        Debug.LogWarning("World Generate Interest " + sw.ElapsedMilliseconds);
        List<WorldInterestPoint> miscPlaces = new List<WorldInterestPoint>();
        List<WorldInterestPoint> outposts = new List<WorldInterestPoint>();
        foreach (WorldInterestPoint wip in locations)
        {
            switch (wip.Type)
            {
                case WorldInterestPointType.Town:
                    break;
                case WorldInterestPointType.Outpost:
                    outposts.Add(wip);
                    break;
                case WorldInterestPointType.Tower:
                    AddObject(WorldObject.CreateObject(WorldObjectType.FindType("Tower"), wip.Location));
                    break;
                case WorldInterestPointType.Mine:
                    AddObject(WorldObject.CreateObject(WorldObjectType.FindType("Crystal Mine"), wip.Location));
                    break;
                case WorldInterestPointType.Interest:
                    miscPlaces.Add(wip);
                    break;
                case WorldInterestPointType.Treasure:
                    // Pops from the end; the list holds exactly one entry per Treasure point, so
                    // it never runs out.
                    int resIdx = resources[resources.Count - 1];
                    resources.RemoveAt(resources.Count - 1);
                    AddObject(WorldObject.CreateObject(WorldObjectType.FindType(resType[resIdx]), wip.Location));
                    break;
                default:
                    break;
            }
        }

        SelectOutposts(outposts);

        SelectMiscLocations(miscPlaces);

        for (int y = 0; y < Height; y++)
        {
            for (int x = 0; x < Width; x++)
            {
                TileState[x + Width * y] = (byte)WorldTileState.Hidden;
            }
        }

        InitializeOverlay();


        Party party = new Party(6);
        ClassManager cm = GameObject.Find("Game").GetComponent<ClassManager>();
        PortraitManager pm = GameObject.Find("Game").GetComponent<PortraitManager>();
        party.AddToParty(Character.CreatePlayer(cm.FindClass("Fighter"), 1, pm.CreateSettings("Human", "Male", "Fighter")), 0);
        party.AddToParty(Character.CreatePlayer(cm.FindClass("Rogue"), 1, pm.CreateSettings("Human", "Male", "Rogue")), 1);
        party.AddToParty(Character.CreatePlayer(cm.FindClass("Priest"), 1, pm.CreateSettings("Human", "Male", "Priest")), 2);
        party.AddToParty(Character.CreatePlayer(cm.FindClass("Mage"), 1, pm.CreateSettings("Human", "Male", "Mage")), 3);
        
        var worldParty = AssembleParty(party, townPos + new Point(0, 0));

        Game.Inventory.Add(ItemGenerator.GenerateItem("Healing Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Healing Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Healing Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Magic Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Magic Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Magic Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Life Potion"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Life Potion"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Life Potion"));

        Tiles = TileMap.RemapTiles(
            Terrain,
            GetTileBinding(tileSet));
            
        sw.Stop();
        Debug.LogWarning("World Generate End " + sw.ElapsedMilliseconds);
    }

    public byte[] GetTileBinding(TextureAtlas tileSet)
    {
        // Maps TerrainType to an atlas index; the byte cast assumes the atlas has under 256 tiles,
        // and 255 is kept for Void.
        var tileTypeBinding = new byte[(int)TerrainType.Void + 1];
        tileTypeBinding[(int)TerrainType.Water] = (byte)tileSet.FindIndex("water3_0000");
        tileTypeBinding[(int)TerrainType.Grass] = (byte)tileSet.FindIndex("grass");
        tileTypeBinding[(int)TerrainType.Forest] = (byte)tileSet.FindIndex("forest");
        tileTypeBinding[(int)TerrainType.Sand] = (byte)tileSet.FindIndex("sand");
        tileTypeBinding[(int)TerrainType.Swamp] = (byte)tileSet.FindIndex("swamp");
        tileTypeBinding[(int)TerrainType.Hills] = (byte)tileSet.FindIndex("hills");
        tileTypeBinding[(int)TerrainType.Mountains] = (byte)tileSet.FindIndex("mountains");
        tileTypeBinding[(int)TerrainType.Void] = 255;
        return tileTypeBinding;
    }

    /// <summary>
    /// Gives every location an outpost type, then names each outpost's nearest other outpost as its
    /// enemy. A maximum bipartite matching first pairs each type with a distinct location whose
    /// score is positive; the remaining locations are spread over the types.
    /// </summary>
    void SelectOutposts(List<WorldInterestPoint> locations)
    {
        string[] outpostTypeNames = { "Outpost", "Swamp Outpost" };
        WorldOutpostType[] outpostTypes = new WorldOutpostType[outpostTypeNames.Length];
        for (int i = 0; i < outpostTypes.Length; i++)
            outpostTypes[i] = WorldObjectType.FindType(outpostTypeNames[i]) as WorldOutpostType;

        int[,] outpostScore = new int[outpostTypeNames.Length, locations.Count];
        // First pass: initialize scores.
        for (int i = 0; i < locations.Count; i++)
        {
            var wip = locations[i];

            // Does the location have the right terrain?
            for (int j = 0; j < outpostTypeNames.Length; j++)
            {
                // Per type: 2 if the location's tile matches, plus 1 for each matching neighbour
                // and 1 for each matching neighbour of a neighbour, counted per route, so a tile
                // reached twice counts twice.
                if (Terrain[wip.Location] == (byte)outpostTypes[j].BaseTerrain)
                    outpostScore[j, i] = 2;
            }

            // How valuable are the nearby plots?
            foreach (Point p in Terrain.Neighbours(wip.Location))
            {
                for (int j = 0; j < outpostTypeNames.Length; j++)
                {
                    if (Terrain[p] == (byte)outpostTypes[j].BaseTerrain)
                        outpostScore[j, i] += 1;
                }

                // This could be better
                foreach (Point b in Terrain.Neighbours(p))
                {
                    for (int j = 0; j < outpostTypeNames.Length; j++)
                    {
                        if (Terrain[b] == (byte)outpostTypes[j].BaseTerrain)
                            outpostScore[j, i] += 1;
                    }
                }
            }
        }

        int numOutposts = outpostTypeNames.Length;
        int numLocations = locations.Count;
        int totNodes = numOutposts + numLocations;

        // Nodes 0 to numOutposts - 1 are types and the rest locations; the matcher sees only
        // whether a score is positive, not its size.
        bool[,] cellValid = new bool[totNodes, totNodes];
        for (int i = 0; i < outpostTypeNames.Length; i++)
        {
            for (int j = 0; j < locations.Count; j++)
            {
                if (outpostScore[i, j] > 0)
                    cellValid[i, j + numOutposts] = true;
            }
        }

        var matcher = new BipartiteMatching(cellValid, numOutposts, numLocations);
        matcher.HopcroftKarp();

        int[] outpostDist = new int[outpostTypeNames.Length];

        for (int i = 0; i < outpostDist.Length; i++)
            outpostDist[i] = matcher.PairG1[i] == matcher.NIL ? 0 : 1;

        int[] pairG2 = matcher.PairG2;
        // PairG2 is indexed by node, so locations start at numOutposts. An unmatched location
        // takes the type with the lowest count, ties to the lower index: with both types matched,
        // three leftovers go to types 0, 1, 0.
        for (int i = numOutposts; i < pairG2.Length; i++)
        {
            // Force a outpost to be used.
            if (pairG2[i] == matcher.NIL)
            {
                int cnt = Array.IndexOf(outpostDist, outpostDist.Min());
                outpostDist[cnt]++;
                pairG2[i] = cnt;
            }

            int locIndex = i - numOutposts;
            var loc = locations[locIndex];
            int typeIndex = pairG2[i];
            var outpostType = outpostTypes[typeIndex];
            AddTown(outpostType, loc.Location, true);
        }

        // Enemy alignment 
        if (locations.Count > 1)
        {
            // Runs only with two or more outposts. Distances are squared and ties keep the lower
            // index. Position 0 of Towns is the home town, so outpost i sits at 1 + i and its
            // enemy's index in Towns is 1 + the nearest location's index.
            for (int i = 0; i < locations.Count; i++)
            {
                var loc = locations[i];
                int min = int.MaxValue;
                int otherTown = -1;
                for (int j = 0; j < locations.Count; j++)
                {
                    if (j == i)
                        continue;

                    int score = PointEx.DistanceSqr(loc.Location, locations[j].Location);
                    if (score < min)
                    {
                        min = score;
                        otherTown = j;
                    }
                }

                var town = Towns.ElementAt(1 + i) as CapturableTown;
                town.EnemyIndex = 1 + otherTown;
            }
        }
    }

    /// <summary>
    /// Shuffles the sites and names them by cycling an 11-entry list, so every 11 sites give a
    /// cottage, a crystal camp, two each of cave, dungeon, crypt and labyrinth, and one unique site
    /// drawn without replacement from a pool; when the pool is empty that site stays unfilled.
    /// </summary>
    void SelectMiscLocations(List<WorldInterestPoint> miscPlaces)
    {
        string[] miscTypesA = 
        { "Cottage", "Crystal Camp", 
          "Cave", "Cave",
          "Dungeon", "Dungeon",
          "Crypt", "Crypt",
          "Labyrinth", "Labyrinth", "Unique"};

        string[] miscTypesB =
        {
            "Thieves Guild", "Warrior Trainer", "School of Fire", "School of Water",
            "School of Stone", "School of Air", "Temple of Light", "Temple of Darkness",
            "Witch Hut"
        };

        List<string> uniqueTypes = new List<string>();
        // At least one copy per started 2000 tiles: 63 by 127 is 8001 tiles, 8001 / 2000 = 4.0005,
        // rounded up to 5 copies, so 45 pool entries; 17 by 31 gets 1.
        int numUniquePlaces = Mathf.Max(1, Mathf.CeilToInt((Width * Height) / 2000f));
        for (int i = 0; i < numUniquePlaces; i++)
            uniqueTypes.AddRange(miscTypesB);

        miscPlaces.Shuffle();

        for (int i = 0; i < miscPlaces.Count; i++)
        {
            var loc = miscPlaces[i];
            string name = miscTypesA[i % miscTypesA.Length];
            // the last one is a special unique site.
            if (name == "Unique")
            {
                if (uniqueTypes.Count == 0)
                    continue;
                name = RandomEx.FromArray(uniqueTypes);
                uniqueTypes.Remove(name);
            }

            WorldObjectType type = WorldObjectType.FindType(name);
            if (null == type)
                Debug.Log("!" + name);

            var obj = WorldObject.CreateObject(type, loc.Location);
            AddObject(obj);
        }
    }

    // Recreate anything that can't be saved directly 
    // (loaded from XML)
    public void PostLoadSetup()
    {
        Pather = new PathFinder(Terrain); // transient

        // Rebuilt from Objects; if two saved objects share a tile the later one holds the cell.
        ObjectLayer = new WorldObject[Width, Height];
        foreach (var wo in Objects)
            ObjectLayer[wo.Position.X, wo.Position.Y] = wo;

        Overlay = new TileMap(Width, Height);

        // Each stored state maps to the overlay value of the same name; any other value leaves
        // that overlay tile as created.
        for (int y = 0; y < Height; y++)
        {
            for (int x = 0; x < Width; x++)
            {
                switch ((WorldTileState)TileState[x + y * Width])
                {
                    case WorldTileState.Hidden:
                        Overlay[x, y] = (byte)OverlayTiles.Hidden;
                        break;
                    case WorldTileState.Shrouded:
                        Overlay[x, y] = (byte)OverlayTiles.Shrouded;
                        break;
                    case WorldTileState.Visible:
                        Overlay[x, y] = (byte)OverlayTiles.Visible; 
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Order matters: RemoveShroud only rewrites values below Visible, so Owned is never
    /// downgraded, and NextTurn and ExpandBorders treat values at or above Owned as owned.
    /// </summary>
    enum OverlayTiles
    {
        Hidden = 0,
        Shrouded = 1,
        Visible = 2,
        Owned = 3,
    }

    /// <summary>
    /// Places a town and turns its tile and ring into the type's base terrain. A home town keeps
    /// its whole ring; an outpost first spares water neighbours, then keeps only neighbours with a
    /// greater Y. Each kept neighbour gets a TownProxy object and an EmptyLot in building slots
    /// numbered from 1, and becomes base terrain even if it was water.
    /// </summary>
    Town AddTown(WorldTownType townType, Point townPos, bool outpost)
    {
        Town hometown = WorldObject.CreateObject(townType, townPos) as Town;
        AddObject(hometown);
        Terrain[townPos] = (byte)townType.BaseTerrain;

        int edgeIndex = 0;
        List<Point> outpostNeigh = Terrain.Neighbours(townPos);
        if (outpost)
        {
            foreach (Point np in outpostNeigh)
            {
                if (Terrain[np] != (byte)TerrainType.Water)
                    Terrain[np] = (byte)townType.BaseTerrain;
            }
            outpostNeigh.RemoveAll(p => p.Y <= townPos.Y);
        } 
        else
        {
            foreach (Point np in outpostNeigh)
                Terrain[np] = (byte)townType.BaseTerrain;
        }

        // This shouldn't need to be hardcoded...
        foreach (Point n in outpostNeigh)
        {
            WorldObjectType type = WorldObjectType.FindType("TownProxy");
            AddObject(WorldObject.CreateObject(type, n));
            hometown.ConstructBuilding(BuildingType.FindType("EmptyLot"), edgeIndex + 1);
            Terrain[n] = (byte)townType.BaseTerrain;
            edgeIndex++;
        }

        return hometown;
    }

    /// <summary>
    /// Starts from a new overlay; owned towns reveal their radius-1 area as Owned and parties
    /// theirs as Visible, and RemoveShroud also shrouds the hidden ring just beyond.
    /// </summary>
    void InitializeOverlay()
    {
        Overlay = new TileMap(Width, Height);

        foreach (Town t in Towns)
        {
            if(t.Owned)
                RemoveShroud(t.Position, 1, true);
        }

        foreach (WorldParty wp in Parties)
        {
            RemoveShroud(wp.Position, 1, false);
        }

        CalculateOutline();
    }

    /// <summary>
    /// Shrouded tiles count as visible too; only Hidden returns false.
    /// </summary>
    public bool IsTileVisible(Point p)
    {
        // A point off the map is no tile.
        return Tiles.IsPointValid(p) && (TileState[(p.X) + (Width) * p.Y] != (byte)WorldTileState.Hidden);
    }

    /// <summary>
    /// Recurses into every neighbour at each level, so tiles are revisited and work grows as
    /// neighbour count to the power of radius. With radius 1 the centre and its neighbours become
    /// Visible, or Owned if owned, and hidden tiles touching those neighbours become Shrouded; a
    /// tile already Visible is not raised to Owned.
    /// </summary>
    public void RemoveShroud(Point center, int radius, bool owned) // recursive flood fill type operation for performing exploration
    {
        if (Overlay[center] < (int)OverlayTiles.Visible)
        {
            Overlay[center] = owned ? (byte)OverlayTiles.Owned : (byte)OverlayTiles.Visible;
            TileState[(center.X) + Width * center.Y] = (byte)WorldTileState.Visible;
        }

        if (radius == 0)
        {
            // Set the outline
            foreach (Point p in Overlay.Neighbours(center))
            {
                    if (Overlay[p] == (byte)OverlayTiles.Hidden)
                    {
                        Overlay[p] = (byte)OverlayTiles.Shrouded;
                        TileState[p.X + Width * p.Y] = (byte)WorldTileState.Shrouded;
                    }
            }
        }
        else
        {
            foreach (Point p in Overlay.Neighbours(center))
            {
                    RemoveShroud(p, radius - 1, owned);
            }
        }
    }

    public void CalculateOutline()
    {
    }

    /// <summary>
    /// Starts at a random point about distance away and random-walks until it finds a tile of land
    /// (neither water nor void) with no object; it restarts when it leaves the map. It loops forever
    /// if no such tile can be reached.
    /// </summary>
    public Point FindEmptyTile(Point closeTo, int distance)
    {
        // The offset is the angle's sine times distance on X and cosine on Y, truncated toward
        // zero: distance 5 at 45 degrees gives (3, 3). Each retry steps by -1, 0 or 1 on each
        // axis.
        int distX = distance;
        int distY = distance;
        int distZ = distance;
        float angle = Mathf.PI * 2f * UnityEngine.Random.value;
        float rx = Mathf.Sin(angle) * distX;
        float ry = Mathf.Cos(angle) * distZ;
        Point stack = closeTo + new Point((int)rx, (int)ry);
        Point st = stack;

        // Tests the Objects list rather than ObjectLayer, scanning all objects on every step.
        while (Terrain[st] == 0 || Terrain[st] == (byte)TerrainType.Void || Objects.FindIndex(o => o.Position == st) != -1)
        {
            st.X += UnityEngine.Random.Range(-1, 2);
            st.Y += UnityEngine.Random.Range(-1, 2);
            
            if (!Tiles.IsPointValid(st))
            {
                // Pick another starting point
                angle = Mathf.PI * 2f * UnityEngine.Random.value;
                rx = Mathf.Sin(angle) * distX;
                ry = Mathf.Cos(angle) * distZ;
                stack = closeTo + new Point((int)rx, (int)ry);
                st = stack;  
            }
        }

        return st;
    }

    /// <summary>
    /// Returns null and changes nothing if the tile is taken, so Objects and ObjectLayer stay in
    /// step; Generate ignores the result.
    /// </summary>
    public WorldObject AddObject(WorldObject wo)
    {
        if (ObjectLayer[wo.Position.X, wo.Position.Y] != null)
        {
            Debug.LogError("Creating two objects at same point " + wo.Position + " : " +
                wo + " : " + ObjectLayer[wo.Position.X, wo.Position.Y]);
            return null;
        }
        else
        {
            ObjectLayer[wo.Position.X, wo.Position.Y] = wo;
            Objects.Add(wo);
            return wo;
        }
    }

    /// <summary>
    /// Clears the cell at the object's current Position, so the object must not have moved since it
    /// was added.
    /// </summary>
    public void RemoveObject(WorldObject wo)
    {
        ObjectLayer[wo.Position.X, wo.Position.Y] = null;
        Objects.Remove(wo);
    }

    void MoveTo(WorldParty wp, Point position)
    {
        wp.Position = position;
        RemoveShroud(wp.Position, 1, false);
    }

    /// <summary>
    /// MoveParty is called first in the expression so every party moves; with the operands swapped,
    /// the first true result would skip the rest. Returns true if any party still has steps left.
    /// </summary>
    public bool MoveParties()
    {
        bool result = false;
        foreach (WorldParty p in Parties)
        {
            result = MoveParty(p) || result;
        }
        return result;
    }

    /// <summary>
    /// Chooses the table by the starting tile and indexes it by the destination: grass to mountains
    /// costs 4, grass to water 6.
    /// </summary>
    public int GetMovementCost(Point from, Point to)
    {
        TerrainType fromTerrain = (TerrainType)Terrain[from];
        TerrainType toTerrain = (TerrainType)Terrain[to];
        return (fromTerrain == TerrainType.Water) ? TileCostsWater[(int)toTerrain] : TileCosts[(int)toTerrain];
    }

    /// <summary>
    /// Path[0] is the party's tile and Path[1] the next step, so a non-null path holds at least two
    /// points. Same affordability test MoveParty uses, without moving.
    /// </summary>
    public bool CanMoveThisTurn(WorldParty wp)
    {
        if (wp.Path != null)
        {
            Point next = wp.Path.Path[1];
            int cost = GetMovementCost(wp.Position, next);
            if (wp.MovementPoints >= cost)
                return true;
        }

        return false;
    }

    /// <returns>Whether this party should be handled for next turn.</returns>
    public bool MoveParty(WorldParty wp)
    {
        // Takes at most one step: pays the cost, drops Path[0] so the first point is the tile
        // entered, and clears the path once only the destination remains. Example: [A, B, C] with
        // 6 points and cost 2 moves to B, leaving [B, C] and 4 points, and returns true; the next
        // call reaches C, clears the path and returns false.
        if (wp.Path != null)
        {
            Point next = wp.Path.Path[1];
            int cost = GetMovementCost(wp.Position, next);
            if (wp.MovementPoints >= cost)
            {
                wp.MovementPoints = wp.MovementPoints - cost;
                wp.Path.Path.RemoveAt(0);
                MoveTo(wp, wp.Path.Path.First());
                if (wp.Path.Path.Count == 1)
                    wp.Path = null;
                else
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Dead objects leave ObjectLayer inside the loop but Objects only after it, since changing a
    /// List while enumerating it throws. Visible tiles fade to Shrouded before parties reveal
    /// again, so what parties see now becomes Visible again; Owned tiles don't fade.
    /// </summary>
    public void NextTurn()
    {
        // Clear out alerts
        Game.World.Events.RemoveAll((WorldEvent e) => { return e.Type == WorldEventType.Alert; });

        // Logged before Turn is incremented, so on turns 0, 10, 20 and so on.
        if (Turn % 10 == 0)
        {
            GoogleAnalytics.LogEvent("turn", Turn.ToString());
        }

        Turn++;

        foreach (WorldObject wo in Objects)
        {
            wo.NextTurn();
            if (!wo.Alive)
                ObjectLayer[wo.Position.X, wo.Position.Y] = null;
        }

        Objects.RemoveAll(wo => !wo.Alive);

        foreach (WorldEvent evt in Events)
        {
            evt.NextTurn();
        }
        Events.RemoveAll(e => e.State == WorldEventState.Resolved);

        // Anything that was seen, maybe not anymore.
        for (int y = 0; y < Height; y++)
        {
            for (int x = 0; x < Width; x++)
            {
                if (Overlay[x, y] == (int)OverlayTiles.Visible)
                    Overlay[x, y] = (int)OverlayTiles.Shrouded;
            }
        }
        
        foreach (WorldParty wp in Parties)
        {
            wp.MovementPoints = wp.MaxMovementPoints;
            // Divisor of max HP and MP restored: a quarter per turn, all of it on the home town's
            // tile. With MaxHP 30 that is +7 by integer division away and +30 at home, clamped to
            // the maximum.
            int healAmount = 4;
            
            if (wp.Position == Towns.First().Position)
                healAmount = 1;

            foreach (Creature member in wp.Party.LivingMembers)
            {
                member.Stats.HP = Mathf.Clamp(member.Stats.HP + (member.Stats.MaxHP / healAmount), 0, member.Stats.MaxHP);
                member.Stats.MP = Mathf.Clamp(member.Stats.MP + (member.Stats.MaxMP / healAmount), 0, member.Stats.MaxMP);
            }
            RemoveShroud(wp.Position, 1, false);
        }

        int tileCount = 0;
        for (int y = 0; y < Tiles.Height; y++)
        {
            for (int x = 0; x < Tiles.Width; x++)
            {
                Point p = new Point(x, y);
                // Every Owned tile adds its terrain's TerrainValues entry to Resources.
                if (Overlay[p] >= (int)OverlayTiles.Owned)
                {
                    Resources = Resources + TerrainValues[Terrain[p]];
                    tileCount++;
                }
            }
        }

        UpdateVoid();
    }

    /// <summary>
    /// Queues a Void when Turn, already incremented, is a multiple of 20, then places every queued
    /// Void at once, SpawnVoid calls from elsewhere included.
    /// </summary>
    private void UpdateVoid()
    {
        int spawnInterval = 20;

        if (Turn % spawnInterval == 0)
        {
            SpawnVoid();
        }

        if (m_numVoidsToSpawn > 0)
        {
            List<Point> available = new List<Point>();
            // Any location not owned or already void
            for (int y = 0; y < Tiles.Height; y++)
            {
                for (int x = 0; x < Tiles.Width; x++)
                {
                    Point p = new Point(x, y);
                    if (Tiles[p] == 255)
                        continue;
                    WorldObject wo = ObjectLayer[x, y];
                    if (wo is Town || wo is TownProxy) // can't be anything special at a town
                        continue;

                    available.Add(p);
                }
            }

            // Capped by the candidate count; the queue is still zeroed afterwards.
            int amount = Mathf.Min(m_numVoidsToSpawn, available.Count);
            WorldObjectType type = WorldObjectType.FindType("Void");
            for (int i = 0; i < amount; i++)
            {                
                // Used tiles stay in the list, so one can be picked twice; whatever is there, an
                // earlier Void included, is marked dead and unlinked from the grid, and Objects
                // drops it at the next NextTurn.
                Point p = RandomEx.FromArray(available);
                WorldObject wo = ObjectLayer[p.X, p.Y];
                if (wo != null)
                {
                    wo.Alive = false;
                    ObjectLayer[p.X, p.Y] = null;
                }
                AddObject(WorldObject.CreateObject(type, p));
            }
            m_numVoidsToSpawn = 0;
        }
    }

    /// <summary>
    /// Claims one unowned tile bordering owned land. Every candidate scores 1, so after sorting the
    /// tie loop counts them all and the pick is uniform over the border; RemoveShroud with radius 0
    /// marks it Owned unless it is already Visible.
    /// </summary>
    void ExpandBorders()
    {
        // Get list of tiles we own
        var owned = new HashSet<Point>(Tiles.TileLocations.Where(t => Overlay[t] >= (int)OverlayTiles.Owned));
        
        // Get list of border tiles
        var neighbours = new HashSet<Point>();
        // Expanding...too slow..?
        if (owned.Count < Width * Height)
        {
            foreach (Point p in owned)
            {
                foreach (Point d in Tiles.Neighbours(p))
                {
                    neighbours.Add(d);
                }
            }
            
            neighbours.RemoveWhere(p => owned.Contains(p));

            // Select a border tile that is 'closest' to us
            Point[] candidates = neighbours.ToArray();
            if (candidates.Count() > 0)
            {
                int[] scores = Array.ConvertAll(candidates, p => 1);
                Array.Sort(scores, candidates);
                int bestCandidate = 0;
                int numCandidates = 0;
                while (bestCandidate < scores.Length && scores[bestCandidate] <= scores[0])
                {
                    numCandidates++;
                    bestCandidate++;
                }

                bestCandidate = UnityEngine.Random.Range(0, numCandidates);
                RemoveShroud(candidates[bestCandidate], 0, true);
                CalculateOutline();
            }
        }
    }

    /// <summary>
    /// Linear scan returning the first match or null; because it reads Objects, not ObjectLayer, it
    /// can return an object UpdateVoid killed this turn.
    /// </summary>
    public WorldObject FindObject(Point pos)
    {
        return Objects.Find(wo => wo.Position == pos);
    }

    public WorldParty FindParty(Point pos)
    {
        return Parties.Find(wp => wp.Position == pos);
    }

    /// <summary>
    /// Drops any old route first. Staying put yields no path and false; an adjacent destination
    /// gets a direct two-point path without the pather; otherwise PathFinder uses the cost table
    /// picked by the starting tile, so a party on water plans with water costs.
    /// </summary>
    public bool RoutePartyTo(WorldParty party, Point dest)
    {
        party.Path = null;
        if (party.Position != dest)
        {
            if (Tiles.IsNeighbour(party.Position, dest))
            {
                party.Path = new WorldPath();
                party.Path.Path.Add(party.Position);
                party.Path.Path.Add(dest);
            }
            else
            {
                byte[] tileCosts = (Terrain[party.Position] == (byte)TerrainType.Water) ? TileCostsWater : TileCosts;
                party.Path = Pather.GetPath(party.Position, dest, tileCosts);
            }
        }
        return (party.Path != null);
    }

    /// <summary>
    /// Gives the party the lowest Index no party holds, e.g. 2 when 0, 1 and 3 are taken, and a
    /// fixed 6 movement points.
    /// </summary>
    public WorldParty AssembleParty(Party party, Point position)
    {
        var worldParty = new WorldParty(position, party);
        int index = 0;
        while (Parties.Find(p => p.Index == index) != null)
            index++;

        worldParty.Index = index;
        worldParty.SetIcons();
        worldParty.MovementPoints = 6;
        worldParty.MaxMovementPoints = 6;
        Parties.Add(worldParty);
        return worldParty;
    }

    public void DisassembleParty(WorldParty worldParty, Town town)
    {
        town.DisassembleParty(worldParty.Party);
        worldParty.Party = null;
        Parties.Remove(worldParty);
    }

    // Immediate disassembly
    public void DestroyParty(WorldParty worldParty)
    {
        // Unlike DisassembleParty, nothing is handed to a town; the party is only dropped from the
        // list.
        Parties.Remove(worldParty);
    }

    int m_numVoidsToSpawn;
    public void SpawnVoid()
    {
        m_numVoidsToSpawn++;
    }
}
