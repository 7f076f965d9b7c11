/*
 * Smooths the biome map in place, one scan per Pass call. A socket still at 255 takes the first
 * biome, in Biomes order, found among its eight neighbors. A snow socket with desert anywhere
 * within 30 steps becomes pine forest. Every other socket takes the most common biome in its 5x5
 * neighborhood. Because sockets are rewritten during the scan, earlier changes affect later cells,
 * and Init must run before Pass to create the shared count dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WorldGenerationEngine
{
    public class CeullularAutomataBiomeRule : SocketRule
    {

        /// <summary>
        /// Scratch counts reused by GetMostCommonNeighborBiome; each call clears them instead of
        /// allocating a new dictionary.
        /// </summary>
        Dictionary<byte, int> biomeCounts;

        public override void Init()
        {
            biomeCounts = new Dictionary<byte, int>();
        }

        public override void Pass()
        {

            for (int x = 0; x < GenerationRules.Instance.Sockets.GetLength(0); x++)
            {
                for (int y = 0; y < GenerationRules.Instance.Sockets.GetLength(1); y++)
                {
                    if (GenerationRules.Instance.Sockets[x, y].Biome == 255)
                    {
                        for (int s = 0; s < RuleBasedSocketDataGenerator.Biomes.Count; s++)
                        {
                            if (GetNeighborCountWithBiome(x, y, RuleBasedSocketDataGenerator.Biomes[s], 1) > 0)
                            {
                                GenerationRules.Instance.Sockets[x, y].Biome = RuleBasedSocketDataGenerator.Biomes[s];
                                break;
                            }
                        }
                    }
                    else if (GenerationRules.Instance.Sockets[x, y].Biome == GenerationManager.SNOW && GetNeighborCountWithBiome(x, y, GenerationManager.DESERT, 30) > 0)
                    {
                        // A radius of 30 scans a 61 by 61 square around the snow socket.
                        GenerationRules.Instance.Sockets[x, y].Biome = GenerationManager.PINE_FOREST;
                    }
                    else
                    {
                        // The socket's own biome is seeded with a count of 1. With radius 2 (24
                        // neighbors), 12 neighbors of its own biome give it 13 against 12, so it
                        // keeps its biome on a tie.
                        GenerationRules.Instance.Sockets[x, y].Biome = GetMostCommonNeighborBiome(x, y, GenerationRules.Instance.Sockets[x, y].Biome, 2);
                    }


                }
            }
        }

        public override void PreProcess()
        {
        }


        int GetNeighborCountWithBiome(int _x, int _y, byte biome, int radius = 1)
        {
            int count = 0;
            for (int x = _x - radius; x <= _x + radius; x++)
            {
                for (int y = _y - radius; y <= _y + radius; y++)
                {
                    if (_x == x && _y == y)
                        continue;

                    if (GenerationRules.Instance.TryGetSocketByGridPos(x, y, out Socket s) && s.Biome == biome)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        byte GetMostCommonNeighborBiome(int _x, int _y, byte biome, int radius = 1)
        {
            biomeCounts.Clear();
            biomeCounts[biome] = 1;

            for (int x = _x - radius; x <= _x + radius; x++)
            {
                for (int y = _y - radius; y <= _y + radius; y++)
                {
                    if (_x == x && _y == y)
                        continue;

                    if (GenerationRules.Instance.TryGetSocketByGridPos(x, y, out Socket s))
                    {
                        if (biomeCounts.ContainsKey(s.Biome))
                        {
                            biomeCounts[s.Biome]++;
                        }
                        else
                        {
                            biomeCounts.Add(s.Biome, 1);
                        }
                    }
                }
            }
            // Only a strictly larger count replaces the leader, so ties go to whichever biome the
            // dictionary yields first. 255 is never chosen, and 0 is returned if nothing else was
            // counted.
            byte topBiome = 0;
            int count = 0;

            foreach (byte b in biomeCounts.Keys)
            {
                if (biomeCounts[b] > count && b != 255)
                {
                    count = biomeCounts[b];
                    topBiome = b;
                }
            }

            return topBiome;
        }

        public override void PostProcess()
        {
        }
    }
}
