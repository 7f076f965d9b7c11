/*
 * Levels terrain heights inside a rectangle. Each socket in Area without the Lot flag takes the
 * most common height within three steps of it, but only if that height differs from its own by
 * less than 4. SetSocketArea must be called before Pass. Sockets are updated in place, so earlier
 * changes in a pass shift later results.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WorldGenerationEngine
{
    public class SocketTownHeightRule : SocketRule
    {
        protected RectInt Area;

        public void SetSocketArea(RectInt _area)
        {
            Area = _area;
        }
        public override void Init()
        {
        }

        public override void Pass()
        {
            // xMax and yMax are exclusive. Every cell in Area must lie on the grid, because
            // Sockets is indexed directly here.
            for (int x = Area.xMin; x < Area.xMax; x++)
            {
                for (int y = Area.yMin; y < Area.yMax; y++)
                {
                    if (!GenerationRules.Instance.Sockets[x, y].HasFlag(Socket.TypeFlags.Lot))
                    {
                        byte newHeight = GetMostCommonNeighborHeight(x, y, (byte)GenerationRules.Instance.Sockets[x, y].Height, 3);
                        // Example: height 10 with a neighborhood mode of 12 becomes 12, while a
                        // mode of 15 (a gap of 5) leaves it at 10. So only small steps are
                        // flattened.
                        if (newHeight != (byte)GenerationRules.Instance.Sockets[x, y].Height && Mathf.Abs((int)((byte)GenerationRules.Instance.Sockets[x, y].Height) - newHeight) < 4)
                        {
                            GenerationRules.Instance.Sockets[x, y].Height = newHeight;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Counts sockets of exactly this height in the square around the center, skipping the
        /// center and off-grid positions.
        /// </summary>
        int GetNeighborCountWithHeight(int _x, int _y, byte height, int radius = 1)
        {
            int count = 0;
            for (int x = _x - radius; x <= _x + radius; x++)
            {
                for (int y = _y - radius; y <= _y + radius; y++)
                {
                    if (_x == x && _y == y)
                        continue;

                    if (GenerationRules.Instance.TryGetSocketByGridPos(x, y, out Socket s) && s.Height == height)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Unlike the biome version, the socket's own height gets no extra count. Radius 3 covers
        /// up to 48 neighbors. Ties go to whichever height the dictionary yields first, 255 is
        /// never chosen, and 0 is returned if no neighbor was counted.
        /// </summary>
        byte GetMostCommonNeighborHeight(int _x, int _y, byte height, int radius = 1)
        {
            Socket neighbor;
            Dictionary<byte, int> heightCounts = new Dictionary<byte, int>();
            for (int x = _x - radius; x <= _x + radius; x++)
            {
                for (int y = _y - radius; y <= _y + radius; y++)
                {
                    if (_x == x && _y == y)
                        continue;

                    if (GenerationRules.Instance.TryGetSocketByGridPos(x, y, out neighbor))
                    {
                        if (heightCounts.ContainsKey((byte)neighbor.Height))
                        {
                            heightCounts[(byte)neighbor.Height]++;
                        }
                        else
                        {
                            heightCounts.Add((byte)neighbor.Height, 1);
                        }
                    }
                }
            }
            byte topHeight = 0;
            int count = 0;

            foreach (byte h in heightCounts.Keys)
            {
                if (heightCounts[h] > count && h != 255)
                {
                    count = heightCounts[h];
                    topHeight = h;
                }
            }

            return topHeight;
        }

        public override void PostProcess()
        {
        }

        public override void PreProcess()
        {
        }
    }
}
