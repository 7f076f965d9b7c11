/*
 * Builds one road between two sockets on GenerationRules.Instance's grid and writes it into socket
 * flags, heights and parents. Construction chooses a route by road type. Streets step one socket
 * at a time in one of eight directions. Highway, Country and PavedRoad use SocketUtils.CreatePath.
 * Driveways walk along a single axis. Socket centres become world-space path points. For the three
 * long road types, smoothenPath rounds corners and rebuilds SocketPath from the moved points, then
 * setSocketData places bridge lots and widens the road into nearby sockets. DrawPathToRoadMap is a
 * separate later call that paints SplatMap3Data and HeightData, so those arrays must exist by
 * then.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WorldGenerationEngine
{
    //Information driven path class, Streets, Highways, and backroads are calculated differently depending on Socket flags
    public class Path
    {
        public const float MAX_RISE_OVER_RUN = 4.8f;
        /// <summary>
        /// radius = lanes / 2 times this value. Both lane constants are 4, so a two-lane road has
        /// radius 4 and a four-lane road has radius 8, whatever the type.
        /// </summary>
        private const float SINGLE_LANE_RADIUS = 4;
        private const float SINGLE_LANE_RADIUS_STREET = 4;
        private const int SHOULDER_WIDTH = 1;

        public List<Socket> SocketPath;
        /// <summary>
        /// World-space points: socket centres, moved by smoothing for the long road types.
        /// DrawPathToRoadMap draws straight segments between consecutive points.
        /// </summary>
        private List<Vector2> finalPathPoints;

        private Socket start;
        private Socket end;

        private int lanes;
        public int Lanes => lanes;
        private float radius;
        private Socket.TypeFlags roadFlags;
        /// <summary>
        /// Bounds only the start and end socket areas, not the route between them, which can leave
        /// this rectangle.
        /// </summary>
        public Rect PathRectWorld;

        /// <summary>
        /// If GenerationRules.Instance is null, start and end stay null.
        /// </summary>
        public Path(Vector2i _startGridPos, Vector2i _endGridPos, int _lanes, Socket.TypeFlags _roadFlags)
        {
            if (GenerationRules.Instance != null)
            {
                start = GenerationRules.Instance.Sockets[_startGridPos.x, _startGridPos.y];
                end = GenerationRules.Instance.Sockets[_endGridPos.x, _endGridPos.y];
            }
            init(_lanes, _roadFlags);
            
        }

        public Path(Socket _start, Socket _end, int _lanes, Socket.TypeFlags _roadFlags)
        {
            start = _start;
            end = _end;
            init(_lanes, _roadFlags);

        }

        void init(int _lanes, Socket.TypeFlags _roadFlags)
        {
            lanes = _lanes;
            // Example: 2 lanes give 1 * 4 = 4 world units from the centre line to the road edge.
            radius = (lanes * 0.5f) *
                     (_roadFlags == Socket.TypeFlags.Street ? SINGLE_LANE_RADIUS_STREET : SINGLE_LANE_RADIUS);
            roadFlags = _roadFlags;
            PathRectWorld.xMin = Mathf.Min(end.Area.xMin, start.Area.xMin);
            PathRectWorld.yMin = Mathf.Min(end.Area.yMin, start.Area.yMin);
            PathRectWorld.xMax = Mathf.Max(end.Area.xMax, start.Area.xMax);
            PathRectWorld.yMax = Mathf.Max(end.Area.yMax, start.Area.yMax);
            SocketPath = new List<Socket>();
            finalPathPoints = new List<Vector2>();

            Vector2i Run, dirStep;
            Socket currentSocket;
            switch (roadFlags)
            {
                // Each component of the index difference is clamped to -1..1, so dirStep is one of
                // the eight neighbour directions. For example, start (10,10) and end (10,15) give
                // (0,1).
                case Socket.TypeFlags.Street:
                    Run = this.end.Index - this.start.Index;
                    if (Run.x > 0)
                    {
                        Run.x = Mathf.Min(Run.x, 1);
                    }
                    else if (Run.x < 0)
                    {
                        Run.x = Mathf.Max(Run.x, -1);
                    }
                    if (Run.y > 0)
                    {
                        Run.y = Mathf.Min(Run.y, 1);
                    }
                    else if (Run.y < 0)
                    {
                        Run.y = Mathf.Max(Run.y, -1);
                    }

                    dirStep = Run;
                    Run = this.start.Index;

                    // The loop stops only after stepping one past end, so end is included. That
                    // happens only when end lies on an exact straight or diagonal line from start.
                    // Otherwise the walk goes on until it leaves the grid or meets water.
                    while (Run != end.Index + dirStep)
                    {
                        // Streets do not cross water. The walk stops before the first water socket
                        // and keeps what it has built so far.
                        if (!GenerationRules.Instance.TryGetSocketByGridPos(Run.x, Run.y, out currentSocket) || currentSocket.HasFlag(Socket.TypeFlags.Water))
                        {
                            break;
                        }

                        currentSocket.AddFlag(Socket.TypeFlags.Road | Socket.TypeFlags.Street);
                        SocketPath.Add(currentSocket);
                        Run += dirStep;

                        // A road on the right side marks this socket as a junction: Crossroads
                        // when the left side is also road, otherwise Intersection. Both are
                        // flattened. Sides are taken relative to dirStep.
                        if (currentSocket.GetNeighborSocket(Socket.GetDirRightAsEightWay(dirStep), out Socket res) && res.HasFlag(Socket.TypeFlags.Road))
                        {
                            if (currentSocket.GetNeighborSocket(Socket.GetDirLeftAsEightWay(dirStep), out res) && res.HasFlag(Socket.TypeFlags.Road))
                            {
                                currentSocket.AddFlag(Socket.TypeFlags.Crossroads);                                       
                            }
                            else
                            {
                                currentSocket.AddFlag(Socket.TypeFlags.Intersection);
                            }
                            currentSocket.ForcedFlatten();
                        }

                        // These checks run after the junction test. A side neighbour that is not
                        // road becomes Roadside and is owned by this street socket through
                        // ParentSocket.
                        if (currentSocket.GetNeighborSocket(Socket.GetDirRightAsEightWay(dirStep), out res) && !res.HasFlag(Socket.TypeFlags.Road))
                        {
                            res.AddFlag(Socket.TypeFlags.Roadside);
                            res.ParentSocket = currentSocket;
                        }

                        if (currentSocket.GetNeighborSocket(Socket.GetDirLeftAsEightWay(dirStep), out res) && !res.HasFlag(Socket.TypeFlags.Road))
                        {
                            res.AddFlag(Socket.TypeFlags.Roadside);
                            res.ParentSocket = currentSocket;
                        }

                        currentSocket.ForcedFlattenNonRoads(4, 4);
                    }
                break;

                case Socket.TypeFlags.Highway:
                case Socket.TypeFlags.Country:
                case Socket.TypeFlags.PavedRoad:
                    //Create one to one path between highway sockets
                    List<Vector2i> indexPath = SocketUtils.CreatePath(GenerationRules.Instance.Sockets, this.start.Index, this.end.Index, roadFlags);
                    for (int i = 0; i < indexPath.Count; i++)
                    {
                        SocketPath.Add(GenerationRules.Instance.Sockets[indexPath[i].x, indexPath[i].y]);
                    }
                    break;

                case Socket.TypeFlags.GravelDriveway:
                case Socket.TypeFlags.AsphaultDriveway:
                    // Driveways move along one axis only. If the x difference is zero they step in
                    // y, otherwise they step in x and the y difference is ignored. So end must
                    // share a row or column with start to be reached.
                    Run = end.Index - start.Index;

                    if (Run.x == 0)
                    {
                        Run.y = Run.y > 0 ? 1 : -1;
                        Run.x = 0;
                    }
                    else
                    {
                        Run.x = Run.x > 0 ? 1 : -1;
                        Run.y = 0;
                    }

                    dirStep = Run;
                    Run = this.start.Index;

                    while (Run != end.Index)
                    {
                        if (!GenerationRules.Instance.TryGetSocketByGridPos(Run.x, Run.y, out currentSocket))
                        {
                            break;
                        }

                        SocketPath.Add(currentSocket);
                        Run += dirStep;

                        // The loop condition exits as soon as Run equals end, so the end socket is
                        // added here explicitly. When start equals end the loop never runs,
                        // SocketPath stays empty and CreatePath rejects the path.
                        if (Run == end.Index)
                        {
                            if (!GenerationRules.Instance.TryGetSocketByGridPos(Run.x, Run.y, out currentSocket))
                            {
                                break;
                            }
                            SocketPath.Add(currentSocket);
                        }
                    }
                break;
            }

            for (int i = 0; i < SocketPath.Count; i++)
            {
                finalPathPoints.Add(SocketPath[i].Area.center);
            }

            // Streets keep the flags set during their walk. Driveways set no socket flags at all.
            // Only the long road types are smoothed and widened.
            if (roadFlags == Socket.TypeFlags.Highway || roadFlags == Socket.TypeFlags.Country || roadFlags == Socket.TypeFlags.PavedRoad)
            {
                smoothenPath();
                setSocketData();
            }
        }

        /// <summary>
        /// Two identical passes. At every corner, where the incoming and outgoing directions
        /// differ, a point is replaced by the mean of itself and its two neighbours. Points are
        /// updated in place, so later corners use already moved neighbours. The first two and last
        /// two points never move, and paths with fewer than five points are unchanged. Example:
        /// (4,4), (12,4), (12,12) moves the middle point to about (9.33, 6.67).
        /// </summary>
        void smoothenPath()
        {
            for (int i = 2; i < finalPathPoints.Count - 2; i++)
            {
                Vector2 run = (finalPathPoints[i] - finalPathPoints[i - 1]).normalized;
                Vector2 rise = (finalPathPoints[i + 1] - finalPathPoints[i]).normalized;
                if (!(run == rise))
                {
                    finalPathPoints[i] = (finalPathPoints[i] + finalPathPoints[i - 1] + finalPathPoints[i + 1])/3;
                }
            }

            for (int i = 2; i < finalPathPoints.Count - 2; i++)
            {
                Vector2 run = (finalPathPoints[i] - finalPathPoints[i - 1]).normalized;
                Vector2 rise = (finalPathPoints[i + 1] - finalPathPoints[i]).normalized;
                if (!(run == rise))
                {
                    finalPathPoints[i] = (finalPathPoints[i] + finalPathPoints[i - 1] + finalPathPoints[i + 1]) / 3;
                }
            }

            // SocketPath is rebuilt from the smoothed points, truncated to int, so it can now list
            // sockets the original route did not.
            SocketPath.Clear();
            for (int i = 0; i < finalPathPoints.Count; i++)
            {
                if (GenerationRules.Instance.TryGetSocketByWorldPos((int)(finalPathPoints[i].x), (int)(finalPathPoints[i].y), out Socket socket))
                {
                    // Bridge sockets are kept in the path but lose the Road and road-type flags.
                    // Every other socket is flagged as this road and detached from any roadside
                    // parent.
                    if (!socket.HasFlag(Socket.TypeFlags.Bridge))
                    {
                        socket.AddFlag(Socket.TypeFlags.Road | roadFlags);
                        socket.ParentSocket = null;
                    }
                    else
                        socket.RemoveFlag(Socket.TypeFlags.Road | roadFlags);

                    SocketPath.Add(socket);
                }
            }

            // Evens out single-socket bumps and dips. Example: heights 10, 20, 12 set the middle
            // to 16. The surrounding area is flattened with (radius + 4) / 8, which is 1 for
            // radius 4.
            for (int i = 1; i < SocketPath.Count - 1; i++)
            {
                if (SocketPath[i].Height > SocketPath[i - 1].Height && SocketPath[i].Height > SocketPath[i + 1].Height)
                {
                    SocketPath[i].Height = (SocketPath[i - 1].Height + SocketPath[i + 1].Height)/2;
                    SocketPath[i].ForcedFlattenNonRoads((int)(radius + SINGLE_LANE_RADIUS) / 8, 8);
                }
                else if (SocketPath[i].Height < SocketPath[i - 1].Height && SocketPath[i].Height < SocketPath[i + 1].Height)
                {
                    SocketPath[i].Height = (SocketPath[i - 1].Height + SocketPath[i + 1].Height)/2;
                    SocketPath[i].ForcedFlattenNonRoads((int)(radius + SINGLE_LANE_RADIUS) / 8, 8);
                }
            }
        }

        /// <summary>
        /// Walks the smoothed path once. A bridge socket becomes a bridge-end or bridge-tile lot,
        /// except on Country roads. Any other socket may take the height of a neighbouring lot and
        /// claims nearby parentless sockets as road or roadside.
        /// </summary>
        void setSocketData()
        {
            bool first = true;
            bool wasBridge = false;
            Lot bridge;
            Prefab bridgeTemplate;

            for (int i = 0; i < SocketPath.Count; i++)
            {
                Socket socket = SocketPath[i];
                if (socket.HasFlag(Socket.TypeFlags.Bridge) && roadFlags != Socket.TypeFlags.Country)
                {
                    wasBridge = true;

                    // The default rotation is 1. A socket in the same column as the previous one
                    // (a run along y) uses 2.
                    byte rotation = 1;
                    
                    if(i > 0 && SocketPath[i].IndexX == SocketPath[i-1].IndexX)
                        rotation = 2;

                    if (i > 0)
                        first = !SocketPath[i - 1].HasFlag(Socket.TypeFlags.Bridge);
                    
                    Vector2i dir = Vector2i.zero;
                    if (i + 1 < SocketPath.Count)
                        dir = SocketPath[i + 1].Index - SocketPath[i].Index;

                    // Lot positions use centred world coordinates (minus WorldSize/2) and are
                    // offset 8 units back from the socket centre across the direction of travel.
                    // The last socket has a zero dir, so it takes the dir.y == 0 branch.
                    Vector2 bridgePos = new Vector2(socket.Area.min.x - GenerationRules.Instance.WorldSize/2, (int)(socket.Area.min.y - GenerationRules.Instance.WorldSize/2));
                    if(dir.y == 0)
                    {
                        bridgePos = new Vector2(socket.Area.min.x - GenerationRules.Instance.WorldSize/2, socket.Area.center.y - 8 - GenerationRules.Instance.WorldSize / 2);
                    }
                    else
                    {
                        bridgePos = new Vector2(socket.Area.center.x - 8 - GenerationRules.Instance.WorldSize / 2, socket.Area.min.y - GenerationRules.Instance.WorldSize / 2);
                    }

                    // First bridge socket after land: both it and the land socket before it are
                    // raised to WaterLevel + 6 as an approach, and an end piece is placed. A
                    // bridge at index 0 skips this branch because there is no earlier socket.
                    if (first && i - 1 >= 0)
                    {
                        SocketPath[i - 1].Height = GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel + 6;
                        SocketPath[i - 1].ForcedFlatten();

                        socket.Height = GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel + 6;
                        bridgeTemplate = GenerationRules.Instance.PrefabDecorator.GetPrefab("rwg_bridge_end_01", false, false, true);
                        bridge = new Lot(new PrefabInstance(GenerationRules.Instance.PrefabDecorator.GetNextId(), "rwg_bridge_end_01", new Vector3i(bridgePos.x, GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel - 6, bridgePos.y), rotation, bridgeTemplate, 0));

                        first = false;
                    }
                    else if(i + 1 < SocketPath.Count && !SocketPath[i + 1].HasFlag(Socket.TypeFlags.Bridge))
                    {
                        SocketPath[i + 1].Height = GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel + 6;
                        SocketPath[i + 1].ForcedFlatten();

                        socket.Height = GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel + 6;

                        if(rotation == 2)
                            rotation = 0;
                        else if(rotation == 1)
                            rotation = 3;

                        bridgeTemplate = GenerationRules.Instance.PrefabDecorator.GetPrefab("rwg_bridge_end_01", false, false, true);
                        bridge = new Lot(new PrefabInstance(GenerationRules.Instance.PrefabDecorator.GetNextId(), "rwg_bridge_end_01", new Vector3i(bridgePos.x, GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel - 6, bridgePos.y), rotation, bridgeTemplate, 0));
                    }
                    else
                    {
                        // Middle of a span: the terrain under a tile is lowered to WaterLevel - 6,
                        // the same height every bridge lot is placed at.
                        bridgeTemplate = GenerationRules.Instance.PrefabDecorator.GetPrefab("rwg_bridge_tile_01", false, false, true);

                        socket.Height = GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel - 6;
                        socket.Flatten();

                        bridge = new Lot(new PrefabInstance(GenerationRules.Instance.PrefabDecorator.GetNextId(), "rwg_bridge_tile_01", new Vector3i(bridgePos.x, GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel - 6, bridgePos.y), rotation, bridgeTemplate, 0));
                    }

                    bridge.SpawnSocketIndex = socket.Index;
                    // Bridge lots go into GenerationManager's shared list, which is created here
                    // if it does not yet exist.
                    if(GenerationManager.Instance.lots == null)
                    {
                        GenerationManager.Instance.lots = new List<Lot>();
                    }
                    GenerationManager.Instance.lots.Add(bridge);
                }
                else
                {
                    // Half-width in sockets. Radius 4 gives 1, plus 1 for any type but Country, so
                    // 2.
                    int area = Mathf.CeilToInt(radius / 8);

                    if (roadFlags != Socket.TypeFlags.Country)
                    {
                        area += 1;
                    }

                    // The first land socket after a span is kept at the approach height and is not
                    // widened.
                    if (wasBridge)
                    {
                        socket.Height = (GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel + 6);
                        socket.ForcedFlatten();
                        wasBridge = false;
                        continue;
                    }

                    // Scans a square of area + 1 sockets around this socket. Sockets that are off
                    // the grid, this socket itself, road sockets and bridge sockets are skipped.
                    for (int x = socket.Index.x - area - 1; x <= socket.Index.x + area + 1; x += 1)
                    {
                        for (int y = socket.Index.y - area - 1; y <= socket.Index.y + area + 1; y += 1)
                        {
                            if (x < 0 || x > GenerationRules.Instance.Sockets.GetLength(0)
                                || y < 0 || y > GenerationRules.Instance.Sockets.GetLength(1)
                                || !GenerationRules.Instance.TryGetSocketByGridPos(x, y, out Socket affected)
                                || affected.Index == socket.Index || affected.HasFlag(Socket.TypeFlags.Road) || affected.HasFlag(Socket.TypeFlags.Bridge))
                            {
                                continue;
                            }

                            // A lot next to the road pulls the road socket to the lot's height.
                            // Neighbours claimed later in this scan copy that height.
                            if (affected.HasFlag(Socket.TypeFlags.Lot))
                            {
                                socket.Height = affected.Height;
                            }

                            // Only neighbours with no owner are claimed, so the first road to
                            // reach a socket keeps it.
                            if (affected.ParentSocket == null)
                            {
                                Vector2 roadCenter = socket.Area.center;
                                Vector2 socketCenter = socket.Area.center;
                                Vector2 parentCenter = (i + 1 < SocketPath.Count ? SocketPath[i + 1].Area.center : socket.Area.center);

                                // Measures the squared distance from the neighbour's centre to the
                                // segment from this socket to the next one. On the last socket
                                // both ends are the same point, so this is the distance to the
                                // socket's centre. The adjaSocket lookup below fails when the
                                // closest point is the off-grid sentinel, which leaves the
                                // neighbour untouched.
                                float distanceFromRoad = GetPointToLineDistance(affected.Area.center, socketCenter, parentCenter, out roadCenter);
                                if (GenerationRules.Instance.TryGetSocketByWorldPos((int)(roadCenter.x), (int)(roadCenter.y), out Socket adjaSocket, false))
                                {
                                    // Thresholds are squared, in world units. With area 2, within
                                    // 8 units the neighbour becomes road (64) and within 16 units
                                    // it becomes roadside (256), or road on highways.
                                    if (distanceFromRoad <= ((area - 1) * 8 * ((area - 1) * 8)))
                                    {
                                        affected.AddFlag(Socket.TypeFlags.Road | roadFlags);
                                        affected.RemoveFlag(Socket.TypeFlags.Roadside);
                                        affected.ParentSocket = socket;
                                        affected.Height = socket.Height;
                                    }
                                    else if (distanceFromRoad <= area * 8 * (area * 8))
                                    {
                                        if(roadFlags != Socket.TypeFlags.Highway)
                                            affected.AddFlag(Socket.TypeFlags.Roadside);
                                        else
                                            affected.AddFlag(Socket.TypeFlags.Road | roadFlags);

                                        affected.ParentSocket = socket;
                                        affected.Height = socket.Height;
                                    }
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// For each segment between consecutive path points, paints the pixels within radius + 8 of
        /// the segment into SplatMap3Data and, except for driveways, sets HeightData along the
        /// road. Segments that start in a bridge socket, and pixels inside bridge sockets, are
        /// skipped.
        /// </summary>
        public void DrawPathToRoadMap()
        {
            for (int i = 0; i < finalPathPoints.Count - 1; i++)
            {
                Vector2 closestPoint = finalPathPoints[i];
                if(!GenerationRules.Instance.TryGetSocketByWorldPos((int)(finalPathPoints[i].x), (int)(finalPathPoints[i].y), out Socket socket, false) || !socket.HasFlag(Socket.TypeFlags.Bridge))
                {
                    for (int x = (int)Mathf.Min(finalPathPoints[i].x, finalPathPoints[i + 1].x) - Mathf.CeilToInt(radius + 8) - 1; x < Mathf.Max(finalPathPoints[i].x, finalPathPoints[i + 1].x) + radius + 8 + 1; x += 1)
                    {
                        for (int y = (int)Mathf.Min(finalPathPoints[i].y, finalPathPoints[i + 1].y) - Mathf.CeilToInt(radius + 8) - 1; y < Mathf.Max(finalPathPoints[i].y, finalPathPoints[i + 1].y) + radius + 8 + 1; y += 1)
                        {
                            // The segment ends are shifted by half a unit, so distances are
                            // measured to pixel centres. The result is squared, so the comparisons
                            // below use squared radii.
                            float distanceFromRoad = GetPointToLineDistance(new Vector2(x, y), finalPathPoints[i] - (Vector2.one * 0.5f), finalPathPoints[i + 1] - (Vector2.one * 0.5f), out closestPoint);
                            if (distanceFromRoad > (radius + 8) * (radius + 8))
                                continue;

                            // Two-lane example, radius 4: a pixel within 3 units is painted 1 on
                            // paved types, within 4 units 2, and within 12 units 255 (shoulder).
                            float splatRadius = lanes >= 2 ? radius - 1 : radius;
                            if (x >= 0 && x < GenerationRules.Instance.SplatMap3Data.GetLength(0) && y >= 0 && y < GenerationRules.Instance.SplatMap3Data.GetLength(1))
                            {
                                if(!GenerationRules.Instance.TryGetSocketByWorldPos(x, y, out Socket affected, false) || !affected.HasFlag(Socket.TypeFlags.Bridge))
                                {
                                    // Only pixels that are still 0 or 255 take the 2 or 255
                                    // values, so this road does not overwrite another road's 1 or
                                    // 2. Shoulder pixels stop here and their height is not
                                    // changed.
                                    if (GenerationRules.Instance.SplatMap3Data[x, y] == 0 || GenerationRules.Instance.SplatMap3Data[x, y] == 255)
                                    {
                                        if (distanceFromRoad <= radius * radius)
                                        {
                                            GenerationRules.Instance.SplatMap3Data[x, y] = 2;
                                        }
                                        else if (distanceFromRoad <= (radius + 8) * (radius + 8))
                                        { //Shoulder
                                            GenerationRules.Instance.SplatMap3Data[x, y] = 255;
                                            continue;
                                        }
                                    }

                                    // The paved types paint the inner band as 1 whatever the pixel
                                    // already held.
                                    if (roadFlags == Socket.TypeFlags.Street || roadFlags == Socket.TypeFlags.Highway || roadFlags == Socket.TypeFlags.AsphaultDriveway || roadFlags == Socket.TypeFlags.PavedRoad)
                                    {
                                        if (distanceFromRoad <= splatRadius * splatRadius)
                                        {
                                            GenerationRules.Instance.SplatMap3Data[x, y] = 1;
                                        }
                                    }

                                    if (roadFlags != Socket.TypeFlags.GravelDriveway && roadFlags != Socket.TypeFlags.AsphaultDriveway)
                                    {
                                        bool flipInterpolation = true;
                                        // The closest point equals this sentinel when the pixel
                                        // lies off the segment and is not near its far end. Such
                                        // pixels, and closest points outside HeightData, keep
                                        // their terrain height.
                                        if (closestPoint == Vector2.one * GenerationRules.Instance.WorldSize * 2)
                                        {
                                            flipInterpolation = false;
                                        }
                                        else if ((int)closestPoint.x < 0 || (int)closestPoint.x >= GenerationRules.Instance.HeightData.GetLength(0))
                                        {
                                            flipInterpolation = false;
                                        }
                                        else if ((int)closestPoint.y < 0 || (int)closestPoint.y >= GenerationRules.Instance.HeightData.GetLength(1))
                                        {
                                            flipInterpolation = false;
                                        }

                                        if (flipInterpolation)
                                        {
                                            GenerationRules.Instance.TryGetSocketByWorldPos((int)(finalPathPoints[i].x), (int)(finalPathPoints[i].y), out Socket closeSocket, false);
                                            GenerationRules.Instance.TryGetSocketByWorldPos((int)(finalPathPoints[i + 1].x), (int)(finalPathPoints[i + 1].y), out Socket farSocket, false);
                                            float waterLevel = GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel + 1;
                                            // Height is interpolated along the segment and never
                                            // goes below WaterLevel + 1. Example: a segment of
                                            // length 8 with the closest point 2 units from its
                                            // start gives 0.25, so socket heights 20 and 28 give
                                            // 22.
                                            float lerp = Mathf.Clamp(Vector2.Distance(finalPathPoints[i], closestPoint) / Vector2.Distance(finalPathPoints[i], finalPathPoints[i + 1]), 0, 1);
                                            GenerationRules.Instance.HeightData[x, y] = Mathf.Lerp(Mathf.Max(waterLevel, closeSocket.Height), Mathf.Max(waterLevel, farSocket.Height), lerp);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the squared distance from point to the segment A to B, and its closest point.
        /// Example: A (0,0), B (8,0), point (4,3) gives closest (4,0) and 9. Past the segment ends,
        /// with radius 4: a point within the radius of B gives B and its distance, for example
        /// (10,0) gives 4. A point near A gives its distance to A but with the off-grid sentinel as
        /// closest point. Any other point gives the sentinel and 100000000. A zero-length segment
        /// measures to A.
        /// </summary>
        protected float GetPointToLineDistance(Vector2 point, Vector2 pointA, Vector2 pointB, out Vector2 pointOnLine)
        {
            float dot, distA, distB;
            Vector2 run = (pointB - pointA).normalized;
            distA = Vector2.Dot(run, pointA);
            distB = Vector2.Dot(run, pointB);
            dot = Vector2.Dot(run, point);

            pointOnLine = pointA + (run * (dot - distA));
            if (dot < distA || dot > distB)
            {
                float a = DistSqr(point, pointA), b = DistSqr(point, pointB);
                if (b < radius * radius)
                {
                    pointOnLine = pointB;
                    return b;
                }
                if (a < radius * radius)
                {
                    pointOnLine = Vector2.one * GenerationRules.Instance.WorldSize * 2;
                    return a;
                }
                pointOnLine = Vector2.one * GenerationRules.Instance.WorldSize * 2;
                return 100000000;
            }
            return DistSqr(pointOnLine, point);
        }

        /// <summary>
        /// Squared Euclidean distance. No square root is taken, so callers compare it against
        /// squared thresholds.
        /// </summary>
        protected float DistSqr(Vector2 pointA, Vector2 pointB)
        {
            Vector2 run = pointA - pointB;
            return ((run.x * run.x) + (run.y * run.y));
        }

        /// <summary>
        /// Builds the path, which already writes to the socket grid, and then rejects it if it has
        /// fewer than two sockets. For example, a driveway whose start equals its end, or a street
        /// whose first step is water, returns false with _path null.
        /// </summary>
        public static bool CreatePath(Socket _start, Socket _end, int _lanes, Socket.TypeFlags _roadFlags, out Path _path)
        {
            _path = new Path(_start, _end, _lanes, _roadFlags);

            if (_path.SocketPath.Count < 2)
            {
                _path = null;
                return false;
            }

            return true;
        }
    }
}
