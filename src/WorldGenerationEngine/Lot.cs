/*
 * Describes one placed prefab on the socket grid. It wraps a PrefabInstance and takes its ID from
 * it, and it records the sockets the prefab occupies, its size in sockets and where it spawns;
 * UsedSockets starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WorldGenerationEngine
{
    public class Lot
    {
        public int ID => PrefabInstance.id;
        public Vector2i SizeInSockets { get; set; }
        public List<Socket> UsedSockets { get; private set; }

        public PrefabInstance PrefabInstance { get; private set; }
        public Vector2i SpawnSocketIndex { get; set; }
        public Vector2 WorldSpawnCenter { get; set; }

        public Lot(PrefabInstance _prefabInstance)
        {
            PrefabInstance = _prefabInstance;
            UsedSockets = new List<Socket>();
        }
    }
}
