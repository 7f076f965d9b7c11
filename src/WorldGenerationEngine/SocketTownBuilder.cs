using System.Collections.Generic;
using UnityEngine;
using WorldGenerationEngine.Input;

namespace WorldGenerationEngine
{
    /// <summary>Lays out a town around a socket: its streets, its sockets' zoning and its lots.</summary>
    public class SocketTownBuilder
    {
        public Rect townBounds;

        private readonly Vector2i center;

        private readonly Vector2i size;

        private readonly HubRule hubRule;

        private readonly string hubName;

        private readonly List<Path> paths = new List<Path>();

        private readonly List<Lot> lots = new List<Lot>();

        public SocketTownBuilder(Vector2i _center, Vector2i _size, HubRule _hubRule, string _hubName)
        {
            center = _center;
            size = _size;
            hubRule = _hubRule;
            hubName = _hubName;
            townBounds = new Rect((_center.x - _size.x / 2) * 8, (_center.y - _size.y / 2) * 8, _size.x * 8, _size.y * 8);
        }

        public bool GenerateTownLayout(float _height)
        {
            return false;
        }

        public List<Path> getPaths()
        {
            return paths;
        }

        public List<Path> RunHighway()
        {
            return new List<Path>();
        }

        public void GenerateLots()
        {
        }

        public List<Lot> getLots()
        {
            return lots;
        }
    }
}
