using System.Collections.Generic;
using UnityEngine;
using WorldGenerationEngine.Input;

namespace WorldGenerationEngine
{
    /// <summary>
    /// Lays out a town around a centre socket: streets grown by the town street generator with the
    /// hub rule, the hub sockets with their zoning, their heights evened, highways to the other
    /// towns, and lots beside the streets.
    /// </summary>
    public class SocketTownBuilder
    {
        /// <summary>A hub socket's height may differ this much from the town's height.</summary>
        private const float cMaxHeightFromTown = 10f;

        public Rect townBounds;

        private readonly Vector2i center;

        private readonly Vector2i size;

        private readonly HubRule hubRule;

        private List<Path> paths = new List<Path>();

        private readonly List<Lot> lots = new List<Lot>();

        private readonly List<Socket> hubSockets = new List<Socket>();

        public SocketTownBuilder(Vector2i _center, Vector2i _size, HubRule _hubRule, string _hubName)
        {
            center = _center;
            size = _size;
            hubRule = _hubRule;
            townBounds = new Rect((_center.x - _size.x / 2) * 8, (_center.y - _size.y / 2) * 8, _size.x * 8, _size.y * 8);
        }

        /// <summary>In sockets; streets reach it at most, so they stay inside the bounds.</summary>
        private int radius => Mathf.Min(size.x, size.y) / 2 - 1;

        /// <summary>
        /// Grows the streets from the centre and marks the sockets within the town's radius, and
        /// within reach of the town's height, as hub sockets zoned by their distance from the centre.
        /// False when the town cannot be laid: no hub rule, a centre on water, or no street.
        /// </summary>
        public bool GenerateTownLayout(float _height)
        {
            Socket centerSocket;
            if (hubRule == null || hubRule.StreetGenData == null || !GenerationRules.Instance.TryGetSocketByGridPos(center.x, center.y, out centerSocket) || centerSocket.HasFlag(Socket.TypeFlags.Water))
            {
                return false;
            }
            paths = GenerationRules.Instance.TownStreetGenerator.CreateRoads(centerSocket, hubRule, radius);
            if (paths.Count == 0)
            {
                return false;
            }
            RectInt area = gridArea();
            for (int x = area.xMin; x < area.xMax; x++)
            {
                for (int y = area.yMin; y < area.yMax; y++)
                {
                    Socket socket = GenerationRules.Instance.Sockets[x, y];
                    float distance = Vector2.Distance(new Vector2(x, y), new Vector2(center.x, center.y)) / radius;
                    if (distance > 1f || socket.HasFlag(Socket.TypeFlags.Water) || Mathf.Abs(socket.Height - _height) > cMaxHeightFromTown)
                    {
                        continue;
                    }
                    socket.AddFlag(Socket.TypeFlags.Hub | zoning(distance));
                    hubSockets.Add(socket);
                }
            }
            SocketTownHeightRule heightRule = new SocketTownHeightRule();
            heightRule.SetSocketArea(area);
            new RuleBasedSocketDataGenerator(new List<SocketRule> { heightRule }).Run(1);
            return true;
        }

        /// <summary>Downtown within the hub rule's share of the radius, then commercial, residential and industrial rings.</summary>
        private Socket.TypeFlags zoning(float _distance)
        {
            float downtown = hubRule.DowntownZoningPerc;
            if (_distance < downtown)
            {
                return Socket.TypeFlags.Downtown;
            }
            if (_distance < downtown + (1f - downtown) * 0.25f)
            {
                return Socket.TypeFlags.Commercial;
            }
            if (_distance < downtown + (1f - downtown) * 0.8f)
            {
                return Socket.TypeFlags.Residential;
            }
            return Socket.TypeFlags.Industrial;
        }

        /// <summary>The town's sockets, cut to the grid.</summary>
        private RectInt gridArea()
        {
            int xMin = Mathf.Max(0, center.x - size.x / 2);
            int yMin = Mathf.Max(0, center.y - size.y / 2);
            int xMax = Mathf.Min(GenerationRules.Instance.Sockets.GetLength(0), center.x - size.x / 2 + size.x);
            int yMax = Mathf.Min(GenerationRules.Instance.Sockets.GetLength(1), center.y - size.y / 2 + size.y);
            return new RectInt(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        public List<Path> getPaths()
        {
            return paths;
        }

        /// <summary>A highway from this town's centre to each town after it in GenerationManager's list.</summary>
        public List<Path> RunHighway()
        {
            List<Path> highways = new List<Path>();
            List<SocketTownBuilder> towns = GenerationManager.Instance.TownBuilders;
            for (int i = towns.IndexOf(this) + 1; i < towns.Count; i++)
            {
                Path highway;
                if (Path.CreatePath(GenerationRules.Instance.Sockets[center.x, center.y], GenerationRules.Instance.Sockets[towns[i].center.x, towns[i].center.y], 4, Socket.TypeFlags.Highway, out highway))
                {
                    highways.Add(highway);
                }
            }
            return highways;
        }

        /// <summary>Places a POI on each free roadside hub socket, with the hub's township and the socket's zoning.</summary>
        public void GenerateLots()
        {
            foreach (Socket socket in hubSockets)
            {
                if (!socket.HasFlag(Socket.TypeFlags.Roadside) || socket.HasFlag(Socket.TypeFlags.Road) || socket.HasFlag(Socket.TypeFlags.Lot) || socket.HasFlag(Socket.TypeFlags.Water))
                {
                    continue;
                }
                Lot lot = SocketUtils.PlaceRandomPOI(socket, GenerationRules.Instance.Seed, null, -1, hubRule.TownshipType, zoneName(socket));
                if (lot != null)
                {
                    lots.Add(lot);
                }
            }
        }

        private static string zoneName(Socket _socket)
        {
            if (_socket.HasFlag(Socket.TypeFlags.Downtown))
            {
                return "downtown";
            }
            if (_socket.HasFlag(Socket.TypeFlags.Commercial))
            {
                return "commercial";
            }
            if (_socket.HasFlag(Socket.TypeFlags.Industrial))
            {
                return "industrial";
            }
            return "residential";
        }

        public List<Lot> getLots()
        {
            return lots;
        }
    }
}
