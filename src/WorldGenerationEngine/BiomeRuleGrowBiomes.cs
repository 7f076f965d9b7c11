/*
 * Grows biome regions outward from one random core socket per biome until the socket grid is
 * covered or growth stalls. Init marks every socket's Biome as 255 (unassigned), places the cores,
 * and builds the frontier lists, target shares and counters that PreProcess reads and updates, so
 * Init must run first. PreProcess expands each biome round by round. It claims unassigned
 * neighbors with a random chance and retires a biome once its share of the grid passes its
 * normalized weight. Finally it gives every socket still at 255 to a single leftover biome.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace WorldGenerationEngine
{
    public class BiomeRuleGrowBiomes : SocketRule
    {
        RectInt Bounds;
        int Width;
        int Height;
        /// <summary>
        /// The eight compass steps, clockwise from north. PreProcess tries them in this order, and
        /// its claim chance rises with each step, so later entries are favored.
        /// </summary>
        Vector2i[] Directions =
        {
            new Vector2i(0,1),
            new Vector2i(1,1),
            new Vector2i(1,0),
            new Vector2i(1,-1),
            new Vector2i(0,-1),
            new Vector2i(-1,-1),
            new Vector2i(-1,0),
            new Vector2i(-1,1),
        };

        /// <summary>
        /// Number of sockets in the grid. currentCount tracks how many hold a biome, and growth
        /// stops once the two match.
        /// </summary>
        int TotalCount;
        int currentCount = 0;

        /// <summary>
        /// For each biome, the sockets that may still grow into unassigned neighbors. A null list
        /// marks a biome that reached its share and is retired.
        /// </summary>
        Dictionary<byte, List<Socket>> FilledBiomes;
        Dictionary<byte, Vector2Int> CoreBiomePositions;
        Dictionary<byte, float> BiomeWeights;
        Dictionary<byte, int> BiomeCounts;
        public override void Init()
        {
            // RectInt takes x, y, width and height. For a grid of N=100 this gives a rectangle at
            // (25,25) of size 75, spanning 25 to 100 on each axis. Core positions are drawn from
            // it.
            Bounds = new RectInt(
                GenerationRules.Instance.Sockets.GetLength(0) / 2 - GenerationRules.Instance.Sockets.GetLength(0) / 4,
                GenerationRules.Instance.Sockets.GetLength(0) / 2 - GenerationRules.Instance.Sockets.GetLength(0) / 4,
                GenerationRules.Instance.Sockets.GetLength(0) / 2 + GenerationRules.Instance.Sockets.GetLength(0) / 4,
                GenerationRules.Instance.Sockets.GetLength(0) / 2 + GenerationRules.Instance.Sockets.GetLength(0) / 4
            );

            FilledBiomes = new Dictionary<byte, List<Socket>>();
            TotalCount = GenerationRules.Instance.Sockets.GetLength(0) * GenerationRules.Instance.Sockets.GetLength(1);
            // NextInt excludes its upper bound. Snow's core row lies between the middle row and
            // yMax, and desert's between yMin and the middle row, which keeps the two apart. The
            // other three cores may sit anywhere in Bounds.
            CoreBiomePositions = new Dictionary<byte, Vector2Int> {
                { GenerationManager.SNOW,new Vector2Int(GenerationRules.Instance.Random.NextInt(Bounds.xMin, Bounds.xMax),GenerationRules.Instance.Random.NextInt(GenerationRules.Instance.Sockets.GetLength(1)/2,Bounds.yMax))},
                { GenerationManager.DESERT,new Vector2Int(GenerationRules.Instance.Random.NextInt(Bounds.xMin, Bounds.xMax),GenerationRules.Instance.Random.NextInt(Bounds.yMin,GenerationRules.Instance.Sockets.GetLength(1)/2))},
                { GenerationManager.PINE_FOREST,new Vector2Int(GenerationRules.Instance.Random.NextInt(Bounds.xMin, Bounds.xMax),GenerationRules.Instance.Random.NextInt(Bounds.yMin, Bounds.yMax))},
                { GenerationManager.WASTELAND, new Vector2Int(GenerationRules.Instance.Random.NextInt(Bounds.xMin, Bounds.xMax),GenerationRules.Instance.Random.NextInt(Bounds.yMin, Bounds.yMax))},
                { GenerationManager.BURNT_FOREST, new Vector2Int(GenerationRules.Instance.Random.NextInt(Bounds.xMin, Bounds.xMax),GenerationRules.Instance.Random.NextInt(Bounds.yMin, Bounds.yMax))}
            };


            BiomeWeights = new Dictionary<byte, float> {
                { GenerationManager.SNOW, .9f},
                { GenerationManager.DESERT, .9f},
                { GenerationManager.PINE_FOREST, 1.1f},
                { GenerationManager.WASTELAND, 0.25f},
                { GenerationManager.BURNT_FOREST, 0.5f}
            };

            // Weights are normalized over only the biomes listed in Biomes, so they sum to 1 and
            // can be compared with a biome's fraction of the grid. With all five listed the sum is
            // 3.65, giving snow about 0.247 and wasteland about 0.068.
            float sum = 0;
            Socket socket;

            for (int i = 0; i < RuleBasedSocketDataGenerator.Biomes.Count; i++)
            {
                sum += BiomeWeights[RuleBasedSocketDataGenerator.Biomes[i]];
            }

            for (int i = 0; i < RuleBasedSocketDataGenerator.Biomes.Count; i++)
            {
                BiomeWeights[RuleBasedSocketDataGenerator.Biomes[i]] = BiomeWeights[RuleBasedSocketDataGenerator.Biomes[i]] / sum;
            }

            BiomeCounts = new Dictionary<byte, int> {
                { GenerationManager.SNOW, 0},
                { GenerationManager.DESERT, 0},
                { GenerationManager.PINE_FOREST, 0},
                { GenerationManager.WASTELAND, 0},
                { GenerationManager.BURNT_FOREST, 0}
            };


            for (int x = 0; x < GenerationRules.Instance.Sockets.GetLength(0); x++)
            {
                for (int y = 0; y < GenerationRules.Instance.Sockets.GetLength(1); y++)
                {
                    if (GenerationRules.Instance.TryGetSocketByGridPos(x, y, out socket))
                        socket.Biome = 255;
                }
            }


            // Each core socket starts its biome's frontier list and counts toward both its biome
            // and the assigned total.
            for (int i = 0; i < RuleBasedSocketDataGenerator.Biomes.Count; i++)
            {
                if (GenerationRules.Instance.TryGetSocketByGridPos(CoreBiomePositions[RuleBasedSocketDataGenerator.Biomes[i]].x, CoreBiomePositions[RuleBasedSocketDataGenerator.Biomes[i]].y, out socket))
                {
                    socket.Biome = RuleBasedSocketDataGenerator.Biomes[i];
                    if (!FilledBiomes.ContainsKey(socket.Biome) || FilledBiomes[socket.Biome] == null)
                    {
                        FilledBiomes[socket.Biome] = new List<Socket>();
                    }
                    FilledBiomes[socket.Biome].Add(socket);
                    BiomeCounts[socket.Biome]++;
                    currentCount++;
                }
            }
        }

        public override void PreProcess()
        {
            int maxIterations = 50;
            int iterationCount = 0;
            byte currentBiome = 0;
            bool loop = true;


            // The loop ends when every socket is assigned, or after 50 rounds in a row in which no
            // socket was claimed.
            while (currentCount < TotalCount && iterationCount < maxIterations)
            {
                loop = true;
                for (int i = 0; i < RuleBasedSocketDataGenerator.Biomes.Count; i++)
                {
                    if (FilledBiomes[RuleBasedSocketDataGenerator.Biomes[i]] != null)
                    {
                        currentBiome = RuleBasedSocketDataGenerator.Biomes[i];

                        // Keeps only frontier sockets with at least one unassigned socket among
                        // their eight neighbors, since only those can still grow.
                        FilledBiomes[currentBiome] = FilledBiomes[currentBiome].Where(socket => GetNeighborCountWithBiome(socket.IndexX, socket.IndexY, 255) != 0).ToList();

                        if (FilledBiomes[currentBiome].Count == 0)
                        {
                            continue;
                        }

                        // Once a biome's fraction of the grid exceeds its normalized weight, its
                        // list is set to null. The null check above then skips it for the rest of
                        // the loop.
                        if ((float)BiomeCounts[currentBiome] / (float)TotalCount > BiomeWeights[currentBiome])
                        {
                            FilledBiomes[currentBiome] = null;
                            continue;
                        }

                        // Count is re-read on each iteration, so sockets claimed during this round
                        // are appended and grown from in the same round.
                        for (int s = 0; s < FilledBiomes[currentBiome].Count; s++)
                        {
                            Socket socket = FilledBiomes[currentBiome][s];
                            // offset rises by one eighth for each in-grid neighbor visited. An
                            // unassigned neighbor is claimed when the draw in [0,1) is not above
                            // offset, so the first in-grid step succeeds with chance 0.125 and the
                            // eighth always succeeds. At grid edges fewer steps exist, so offset
                            // never reaches 1.
                            float chance = (1.0f / Directions.Length);
                            float offset = 0;
                            for (int d = 0; d < Directions.Length; d++)
                            {
                                if (GenerationRules.Instance.TryGetSocketByGridPos(socket.IndexX + Directions[d].x, socket.IndexY + Directions[d].y, out Socket foundSocket))
                                {
                                    offset += chance;
                                    if (foundSocket.Biome == 255)
                                    {
                                        if (GenerationRules.Instance.Random.NextFloat(0.0f, 1.0f) > offset)
                                        {
                                            continue;
                                        }

                                        // Each frontier socket claims at most one neighbor per
                                        // round.
                                        foundSocket.Biome = currentBiome;
                                        BiomeCounts[foundSocket.Biome]++;
                                        FilledBiomes[foundSocket.Biome].Add(foundSocket);
                                        currentCount++;
                                        loop = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Any claim resets the stall counter; a round without one adds to it.
                iterationCount = loop ? iterationCount + 1 : 0;
            }


            // Picks the first biome, in Biomes order, that is still below its share. If none is,
            // currentBiome stays at the last biome in the list.
            int missed = 0;

            for (int i = 0; i < RuleBasedSocketDataGenerator.Biomes.Count; i++)
            {
                currentBiome = RuleBasedSocketDataGenerator.Biomes[i];
                if ((float)BiomeCounts[currentBiome] / (float)TotalCount < BiomeWeights[currentBiome])
                    break;
            }

            // Every socket still at 255 takes that biome. BiomeCounts is not updated here.
            for (int x = 0; x < GenerationRules.Instance.Sockets.GetLength(0); x++)
            {
                for (int y = 0; y < GenerationRules.Instance.Sockets.GetLength(1); y++)
                {
                    if (GenerationRules.Instance.Sockets[x, y].Biome == 255)
                    {
                        GenerationRules.Instance.Sockets[x, y].Biome = currentBiome;
                        missed++;
                    }
                }
            }

            Debug.Log($"Biome Generator Missed {missed} Sockets");
        }



        public override void Pass()
        {

        }


        /// <summary>
        /// Counts sockets whose Biome equals biome within the square of the given radius, excluding
        /// the center. Off-grid positions are skipped because TryGetSocketByGridPos fails for them.
        /// </summary>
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

        public override void PostProcess()
        {
        }
    }
}
