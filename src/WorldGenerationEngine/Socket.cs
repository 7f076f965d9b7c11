using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace WorldGenerationEngine
{
    /// <summary>
    /// One cell of the generation grid: an 8 x 8 block of world units with its height, biome,
    /// flags and neighbours. Its height is the mean of the heights below it and its biome the
    /// biome at its centre, read from HeightData and BiomeData when it is made.
    /// </summary>
    public class Socket
    {
        [Flags]
        public enum TypeFlags
        {
            None = 0,
            Road = 1 << 0,
            Street = 1 << 1,
            Highway = 1 << 2,
            Country = 1 << 3,
            PavedRoad = 1 << 4,
            GravelDriveway = 1 << 5,
            AsphaultDriveway = 1 << 6,
            Water = 1 << 7,
            Bridge = 1 << 8,
            Crossroads = 1 << 9,
            Intersection = 1 << 10,
            Roadside = 1 << 11,
            Lot = 1 << 12,
            Hub = 1 << 13,
            UseSocketHeight = 1 << 14,
            Residential = 1 << 15,
            New = 1 << 16,
            Industrial = 1 << 17,
            Commercial = 1 << 18,
            Downtown = 1 << 19
        }

        /// <summary>The order of NeighborsEightWay.</summary>
        public enum DirEightWay
        {
            North,
            NorthEast,
            East,
            SouthEast,
            South,
            SouthWest,
            West,
            NorthWest
        }

        public static List<Vector2i> NeighborsEightWay = new List<Vector2i>
        {
            new Vector2i(0, 1),
            new Vector2i(1, 1),
            new Vector2i(1, 0),
            new Vector2i(1, -1),
            new Vector2i(0, -1),
            new Vector2i(-1, -1),
            new Vector2i(-1, 0),
            new Vector2i(-1, 1)
        };

        private TypeFlags flags;

        public Vector2i Index { get; private set; }

        public int IndexX => Index.x;

        public int IndexY => Index.y;

        public RectInt Area { get; private set; }

        public float Height { get; set; }

        public byte Biome { get; set; }

        public byte Smoothness { get; set; }

        public byte PopulationDensity { get; set; }

        public byte WaterLevel { get; set; }

        public Vector2i DownhillFlowVector { get; set; }

        public Socket ParentSocket { get; set; }

        /// <summary>
        /// With _threaded the height and biome are read on a task: GenerationManager counts the
        /// running tasks in RunningSocketThreads and the sockets still to read in SocketsLeftToProcess.
        /// </summary>
        public Socket(int _x, int _y, bool _threaded)
        {
            Index = new Vector2i(_x, _y);
            Area = new RectInt(_x * 8, _y * 8, 8, 8);
            if (!_threaded)
            {
                readHeightAndBiome();
                return;
            }
            Interlocked.Increment(ref GenerationManager.RunningSocketThreads);
            ThreadManager.AddSingleTask(delegate (ThreadManager.TaskInfo _taskInfo)
            {
                readHeightAndBiome();
            }, null, delegate (ThreadManager.TaskInfo _taskInfo, Exception _exception)
            {
                Interlocked.Decrement(ref GenerationManager.RunningSocketThreads);
                Interlocked.Decrement(ref GenerationManager.SocketsLeftToProcess);
            }, true, true);
        }

        private void readHeightAndBiome()
        {
            float[,] heights = GenerationRules.Instance.HeightData;
            float sum = 0f;
            for (int x = Area.xMin; x < Area.xMax; x++)
            {
                for (int y = Area.yMin; y < Area.yMax; y++)
                {
                    sum += heights[x, y];
                }
            }
            Height = sum / 64f;
            Biome = GenerationRules.Instance.BiomeData[Area.xMin + 4, Area.yMin + 4];
        }

        public bool HasFlag(TypeFlags _flag)
        {
            return (flags & _flag) != 0;
        }

        public void AddFlag(TypeFlags _flag)
        {
            flags |= _flag;
        }

        public void RemoveFlag(TypeFlags _flag)
        {
            flags &= ~_flag;
        }

        /// <summary>The terrain under the socket takes the socket's height.</summary>
        public void Flatten()
        {
            AddFlag(TypeFlags.UseSocketHeight);
        }

        /// <summary>Flattens and writes the socket's height into every height below it at once.</summary>
        public void ForcedFlatten()
        {
            Flatten();
            for (int x = Area.xMin; x < Area.xMax; x++)
            {
                for (int y = Area.yMin; y < Area.yMax; y++)
                {
                    GenerationRules.Instance.HeightData[x, y] = Height;
                }
            }
        }

        /// <summary>
        /// Flattens the sockets within _radius sockets that are not roads, bringing each to within
        /// _maxStep of this socket's height.
        /// </summary>
        public void ForcedFlattenNonRoads(int _radius, int _maxStep)
        {
            for (int x = -_radius; x <= _radius; x++)
            {
                for (int y = -_radius; y <= _radius; y++)
                {
                    Socket socket;
                    if ((x != 0 || y != 0) && GenerationRules.Instance.TryGetSocketByGridPos(IndexX + x, IndexY + y, out socket) && !socket.HasFlag(TypeFlags.Road) && !socket.HasFlag(TypeFlags.Lot))
                    {
                        socket.Height = Mathf.Clamp(socket.Height, Height - _maxStep, Height + _maxStep);
                        socket.Flatten();
                    }
                }
            }
        }

        public bool GetNeighborSocket(DirEightWay _dir, out Socket _neighbor)
        {
            Vector2i pos = Index + NeighborsEightWay[(int)_dir];
            return GenerationRules.Instance.TryGetSocketByGridPos(pos.x, pos.y, out _neighbor);
        }

        /// <summary>The direction a quarter turn clockwise of a step _dir.</summary>
        public static DirEightWay GetDirRightAsEightWay(Vector2i _dir)
        {
            return toEightWay(new Vector2i(_dir.y, -_dir.x));
        }

        /// <summary>The direction a quarter turn counter-clockwise of a step _dir.</summary>
        public static DirEightWay GetDirLeftAsEightWay(Vector2i _dir)
        {
            return toEightWay(new Vector2i(-_dir.y, _dir.x));
        }

        private static DirEightWay toEightWay(Vector2i _dir)
        {
            return (DirEightWay)NeighborsEightWay.IndexOf(new Vector2i(Math.Sign(_dir.x), Math.Sign(_dir.y)));
        }
    }
}
